/*
 * Stand-in for the PatchAll(Type) that BepInEx's build of Harmony has and Lib.Harmony lacks; it
 * hands on to Lib.Harmony, which does the patching.
 */
namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
