/*
 * Makes any pawn with CompDisableFeral unable to go feral. A Harmony postfix on
 * CompOverseerSubject.CanGoFeral forces its result to false for such pawns.
 */
using RimWorld;
using Verse;

namespace ModExtention
{
    public class CompProperties_DisableFeral : CompProperties
    {
        public CompProperties_DisableFeral()
        {
            compClass = typeof(CompDisableFeral);
        }
    }

    public class CompDisableFeral : ThingComp
    {
        /// <summary>
        /// Constant true, so having the comp alone decides the outcome.
        /// </summary>
        public bool IsDisableFeral => true;
    }
    [HarmonyLib.HarmonyPatch(typeof(CompOverseerSubject), "CanGoFeral")]
    public static class Patch_CanGoFeral
    {
        public static void Postfix(Pawn pawn, ref bool __result)
        {
            CompDisableFeral comp = pawn.TryGetComp<CompDisableFeral>();
            if (comp != null && comp.IsDisableFeral)
            {
                // The result is overridden whatever the original method returned.
                __result = false;
            }
        }
    }
}
