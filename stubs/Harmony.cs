// Stand-in for the one member that the loader's own Harmony build has and Lib.Harmony lacks:
// Harmony.UnpatchSelf, handed on to Lib.Harmony's UnpatchAll for this instance's Id alone.
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        /// <summary>
        /// Removes only the patches made under this instance's Harmony ID.
        /// </summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
