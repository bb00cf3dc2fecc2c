/// <summary>
/// Shared string constants naming the idle, busy and dead statuses.
/// </summary>
public static class STATES {
  public static string IDLE = "idle";
  public static string BUSY = "busy";
  public static string DEAD = "dead";
}
