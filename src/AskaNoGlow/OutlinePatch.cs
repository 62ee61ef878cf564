/*
 * Keeps the picking manager's selection-outline flag under the mod's control by patching the
 * flag's setter and the manager's Awake. Every write to the flag passes through
 * GlowRules.OutlineSwitch. Awake re-writes the current value so the rule holds from the start.
 * ApplyConfig writes the game's UI-hidden state, and the prefix then forces it on or lets it
 * through.
 */
using HarmonyLib;
using SandSailorStudio;
using SSSGame;
using SSSGame.Render;

namespace AskaNoGlow;

/// <summary>
/// Keeps the picking manager's <c>DisableSelectionDrawVolume</c> flag set
/// while the mod is enabled, so the selection outline is not drawn.
/// </summary>
[HarmonyPatch]
internal static class OutlinePatch
{
    /// <remarks>
    /// Every write to the flag passes through this prefix, which forces it
    /// on while the mod is enabled and leaves it unchanged otherwise.
    /// </remarks>
    [HarmonyPatch(typeof(PickingManager), nameof(PickingManager.DisableSelectionDrawVolume), MethodType.Setter)]
    [HarmonyPrefix]
    private static void HoldSwitch(ref bool value)
    {
        // Example: with the mod on, a requested false becomes true; with it off, false stays
        // false.
        value = GlowRules.OutlineSwitch(Plugin.ConfigEnabled.Value, value);
    }

    /// <remarks>
    /// Writes the flag back to itself once the manager has woken, so the
    /// setter prefix applies the config from the start.
    /// </remarks>
    [HarmonyPatch(typeof(PickingManager), nameof(PickingManager.Awake))]
    [HarmonyPostfix]
    private static void ApplyOnLoad(PickingManager __instance)
    {
        // This is not a no-op, because the assignment runs the patched setter.
        __instance.DisableSelectionDrawVolume = __instance.DisableSelectionDrawVolume;
    }

    internal static void ApplyConfig()
    {
        // With no manager yet there is nothing to update, and the Awake postfix applies the
        // setting once one wakes.
        if (!GameManagers.TryGet(out PickingManager manager) || manager == null)
            return;

        // With the mod off, the flag falls back to whether the game hides
        // its UI.
        bool uiHidden = GameManagers.TryGet(out InputManager input) && input != null && input.HideAllUI;

        // The setter prefix still runs on this write, so while the mod is on, a false uiHidden is
        // stored as true.
        manager.DisableSelectionDrawVolume = uiHidden;
    }
}
