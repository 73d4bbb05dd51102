/*
 * Once a second, the parent exposes non-player pawns within a radius that an invisibility hediff
 * is hiding. It forces them visible and floats "Spotted!" text over them.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ModExtention
{
    public class CompProperties_RevealCloaked : CompProperties
    {
        /// <summary>
        /// Upper bound only, because the radius actually used is also capped by the distance to the
        /// map edge.
        /// </summary>
        public float revealRadius = 15f;

        public CompProperties_RevealCloaked()
        {
            compClass = typeof(CompRevealCloaked); 
        }
    }

    public class CompRevealCloaked : ThingComp
    {
        public CompProperties_RevealCloaked Props => (CompProperties_RevealCloaked)props;

        public override void CompTick()
        {
            base.CompTick();

            if (parent.IsHashIntervalTick(60))  // check every 60 ticks (~1 second)
            {
                RevealInvisiblePawns();
            }
        }

        private void RevealInvisiblePawns()
        {
            Map map = parent.Map;
            if (map == null) return;

            // Distance to the closest map edge. Example: at cell (5,100) on a 250x250 map, min(5,
            // 100, 244, 149) = 5, so the scan is reduced from 15 to 5 cells.
            float maxRadiusToEdge = Mathf.Min(parent.Position.x,
                parent.Position.z,
                map.Size.x - 1 - parent.Position.x,
                map.Size.z - 1 - parent.Position.z);

            float useRadius = Mathf.Min(Props.revealRadius, maxRadiusToEdge);

            // The final true includes the centre cell in the scan.
            foreach (var thing in GenRadial.RadialDistinctThingsAround(parent.Position, map, useRadius, true))
            {
                if (thing is Pawn pawn && pawn.Spawned && pawn.health?.hediffSet != null)
                {
                    // Player pawns are skipped, so the player's own cloaked units stay hidden.
                    if (pawn.Faction == Faction.OfPlayer) { continue; }


                    foreach (var hediff in pawn.health.hediffSet.hediffs)
                    {
                        var comp = hediff.TryGetComp<HediffComp_Invisibility>();
                        // Only hediffs that currently keep the pawn unseen trigger a reveal, so
                        // pawns that are already visible get no repeated text.
                        if (comp != null && !comp.PsychologicallyVisible)
                        {
                            comp.BecomeVisible(true);

                            MoteMaker.ThrowText(pawn.DrawPos, map, "Spotted!", Color.yellow); // show "Spotted!" text above head.
                            // Stops after the first matching hediff, so each pawn gets at most one
                            // "Spotted!" per check.
                            break; // no need to check other comps on this pawn.
                        }
                    }
                }
            }
        }
    }
}
