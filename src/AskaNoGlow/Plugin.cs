/*
 * Entry point of the mod. It binds the on/off setting, re-applies that setting to the running game
 * whenever it changes, and installs the outline patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace AskaNoGlow;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Plugin : BasePlugin
{
    public const string PluginGuid = "ixretro.noglow";
    public const string PluginName = "No Glow";
    public const string PluginVersion = "1.0.0";

    /// <summary>
    /// Assigned in Load and null until then.
    /// </summary>
    internal static ManualLogSource Log = null!;
    internal static ConfigEntry<bool> ConfigEnabled = null!;

    public override void Load()
    {
        Log = base.Log;

        // Defaults to true, so a fresh install hides the outline.
        ConfigEnabled = Config.Bind(
            "NoGlow",
            "Enabled",
            true,
            "Removes the glow from whatever you aim at. Set to false to get the game's glow back.");

        // Changes made while the game runs go through the config entry, so the
        // open world has to be updated rather than only the saved file.
        ConfigEnabled.SettingChanged += delegate { OutlinePatch.ApplyConfig(); };

        // Patching comes after the bind because the setter prefix reads ConfigEnabled.Value on
        // every write.
        new Harmony(PluginGuid).PatchAll(typeof(OutlinePatch));

        Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
    }
}
