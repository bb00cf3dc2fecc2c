/// <summary>
/// Shared string constants for the game's time-of-day period names.
/// </summary>
public static class PERIODS {
  public static string DAWN = "dawn";
  public static string DAY = "day";
  public static string NIGHT = "night";
}
