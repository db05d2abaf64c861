using UnityEngine;

/// <summary>
/// Changes the time scale and keeps the physics step in proportion to it, so slow motion stays as
/// smooth as normal speed.
/// </summary>
public static class TimeUtil
{
    /// <summary>
    /// The fixed step at time scale 1, as Character.Start sets it.
    /// </summary>
    public const float DefaultFixedTimeStep = 0.006f;

    public static void SetTimeScaleAndChangeFixedTimeStep(float scale)
    {
        Time.timeScale = scale;

        // A pause (scale 0) keeps the last step, since a zero step can't be used.
        if (scale > 0)
            Time.fixedDeltaTime = DefaultFixedTimeStep * scale;
    }
}
