// Stand-in for the one member that BepInEx's own Harmony build (HarmonyX) adds to the served
// Lib.Harmony package and the plugin calls; it hands the work on to Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes every patch that this Harmony instance applied.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
