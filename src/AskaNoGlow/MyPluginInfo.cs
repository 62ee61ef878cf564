/*
 * Constant name, GUID and version strings for the plugin.
 */
namespace AskaNoGlow;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "NoGlow";
    public const string PLUGIN_NAME = "No Glow";
    public const string PLUGIN_VERSION = "1.0.0";
}
