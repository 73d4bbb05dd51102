/*
 * At game startup, applies every Harmony patch class in this assembly under the id "ModExtention".
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace ModExtention
{
    [StaticConstructorOnStartup]
    public static class HarmonyInit
    {
        static HarmonyInit()
        {
            var harmony = new Harmony("ModExtention");
            harmony.PatchAll();
        }
    }
}
