/*
 * Periodically checks whether the map holds every def listed in DetectList and nothing of
 * targetDef yet; if so, the pawn carrying this comp is swapped out. A new pawn of targetDef's race
 * is generated in the same faction. It inherits the old pawn's overseer relation, is spawned on
 * the same cell, and is announced through OnPawnTransformed. The old pawn then vanishes and a
 * message is posted.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace ModExtention
{
    public class CompProperties_AutoTransform : CompProperties
    {
        public List<string> DetectList;
        public string targetDef;

        // Interval check for Performance Patch
        public int checkInterval = 250;

        public CompProperties_AutoTransform()
        {
            compClass = typeof(CompAutoTransform);
        }
    }

    public class CompAutoTransform : ThingComp
    {
        /// <summary>
        /// The counter is saved, so progress toward the next check survives a reload.
        /// </summary>
        private int tickCounter = 0;

        public CompProperties_AutoTransform Props => (CompProperties_AutoTransform)props;
        
        public static event Action<Pawn> OnPawnTransformed;

        public override void CompTick()
        {
            base.CompTick();
            tickCounter++;
            // With the default of 250, the full map scan below runs once every 250 ticks, and the
            // method returns early on all other ticks.
            if (tickCounter < Props.checkInterval) return;
            tickCounter = 0;

            Map map = parent.Map;
            if (map == null || Props.DetectList == null || Props.targetDef == null) return;

            // Each listed defName needs at least one matching thing on the map. An empty
            // DetectList passes this check, because All returns true for no elements.
            bool allDetected = Props.DetectList.All(defName =>
                map.listerThings.AllThings.Any(t => t.def.defName == defName));
            // Any thing of targetDef on the map blocks the swap, including a pawn made by an
            // earlier swap, so it happens once per map while that pawn exists.
            bool alreadyTransformed = map.listerThings.AllThings.Any(t => t.def.defName == Props.targetDef);

            // The comp has no effect on parents that are not pawns.
            if (allDetected && !alreadyTransformed && parent is Pawn persona)
            {
                var personaThingDef = DefDatabase<ThingDef>.GetNamedSilentFail(Props.targetDef);
                // targetDef must name a ThingDef with race data, otherwise no pawn kind can be
                // taken from it and nothing happens.
                if (personaThingDef != null && personaThingDef.race != null)
                {
                    var newPersonaRequest = new PawnGenerationRequest(
                        personaThingDef.race.AnyPawnKind,
                        persona.Faction,
                        PawnGenerationContext.NonPlayer,
                        forceGenerateNewPawn: true
                    );

                    var newPersona = PawnGenerator.GeneratePawn(newPersonaRequest);

                    // Cari Overseer (control group leader) dari persona lama
                    Pawn overseer = persona.GetOverseer(); 
                    if (overseer != null)
                    {
                        // Tambahkan hubungan langsung
                        newPersona.relations?.AddDirectRelation(PawnRelationDefOf.Overseer, overseer);
                    }
                    
                    // Spawn persona baru ke peta dengan posisi yang sama
                    GenSpawn.Spawn(newPersona, persona.Position, map);

                    // Subscribers receive the new pawn after it has spawned and before the old one
                    // is destroyed.
                    OnPawnTransformed?.Invoke(newPersona);

                    // Destroy persona lama
                    persona.Destroy(DestroyMode.Vanish);

                    // Notifikasi di layar
                    Messages.Message("ModExtention.PersonaHeroActive".Translate(personaThingDef.label), MessageTypeDefOf.NeutralEvent);
                }
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            // Saved with a default of 0, so a load restarts the interval only when no value was
            // stored.
            Scribe_Values.Look(ref tickCounter, "tickCounter", 0);
        }
    }
}
