/*
 * Lets the player pick a forced target for turrets whose def carries AllowForcedTargetExtension,
 * even when the game would otherwise refuse. A Harmony postfix flips the CanSetForcedTarget result
 * to true for such turrets.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using System.Reflection;
using Verse;

namespace ModExtention
{
    /// <summary>
    /// Marker only: having this extension on a turret def is what the postfix checks.
    /// </summary>
    public class AllowForcedTargetExtension : DefModExtension
    {
    }

    [HarmonyPatch]
    internal static class Building_TurretGun_CanSetForcedTarget
    {
        [HarmonyTargetMethods]
        private static IEnumerable<MethodBase> Methods()
        {
            yield return AccessTools.Method(typeof(Building_TurretGun), "get_CanSetForcedTarget");
            // The Combat Extended turret getter is patched only when that mod is loaded.
            if (ModsConfig.IsActive("CETeam.CombatExtended"))
            {
                yield return AccessTools.Method("CombatExtended.Building_TurretGunCE:get_CanSetForcedTarget");
            }
        }
        [HarmonyPostfix]
        private static void AllowExtension(ref bool __result, Building __instance)
        {
            // Results that are already true are left alone, and only player-owned turrets get the
            // override.
            if (__result || !__instance.Faction.IsPlayerSafe()) return;
            if (__instance.def.GetModExtension<AllowForcedTargetExtension>() != null) __result = true;
        }
    }
}
