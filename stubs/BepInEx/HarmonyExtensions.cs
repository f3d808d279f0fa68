// Stand-in for the Harmony extension that BepInEx's own Harmony build offers: removes every patch
// made under this instance's id.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
