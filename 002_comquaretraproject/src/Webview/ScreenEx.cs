using UnityEngine;

/// <summary>
/// The device's screen as it was when the game started, before any lowered rendering resolution, and its
/// scale against the 640 pixel high layout that the screens are made for.
/// </summary>
public static class ScreenEx
{
    private const float LAYOUT_HEIGHT = 640f;

    public static readonly Vector2 Real = new Vector2(Screen.width, Screen.height);

    public static float Ratio { get { return Real.y / LAYOUT_HEIGHT; } }
}
