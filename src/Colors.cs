/*
 * Holds shared static UI colors built from RGB components in the 0–1 range; the three-argument
 * Unity constructor leaves alpha at 1.
 */
using UnityEngine;

public static class COLORS {
  public static Color RED = new Color(
    0.8584906f,
    0.3199092f,
    0.3199092f
  );

  public static Color GREEN = new Color(
    0.1759078f,
    0.5566038f,
    0.3151868f
  );

  public static Color VERSION_BLUE = new Color(
    0.24644f,
    0.5523255f,
    0.735849f
  );

  public static Color VERSION_RED = new Color(
    188.0f / 255.0f,
    0.3238419f,
    63.0f / 255.0f
  );

}
