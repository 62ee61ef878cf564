/*
 * A plain boolean rule, free of game types, that the outline setter prefix calls to choose the
 * value of each write.
 */
namespace AskaNoGlow;

public static class GlowRules
{
    /// <returns>The value to write - unchanged when the mod is off.</returns>
    /// <remarks>
    /// While the mod is enabled the flag is always set, so the outline is
    /// never drawn; otherwise the requested value passes through.
    /// </remarks>
    public static bool OutlineSwitch(bool enabled, bool requested)
    {
        return enabled || requested;
    }
}
