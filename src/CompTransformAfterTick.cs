/*
 * Counts down Props.tick ticks from the parent's first spawn. At zero it destroys the parent and
 * spawns the ThingDef named defName in its place, on the same cell with the same rotation and
 * faction. Until then it shows the remaining time in the inspect pane and, optionally, in the
 * label.
 */
using RimWorld;
using System.Linq;
using UnityEngine;
using Verse;

namespace ModExtention
{
    public class CompProperties_TransformAfterTick : CompProperties
    {
        public int tick = 60000; // default 1 hari
        public string defName = ""; // ThingDef target for transformation
        public string countdownLabel = "Will transform in"; // displayed label in inspection string
        public bool displayCountdownOnLabel = true; // should be displayed to label (mouse-over)?

        public CompProperties_TransformAfterTick()
        {
            compClass = typeof(CompTransformAfterTick);
        }
    }

    public class CompTransformAfterTick : ThingComp
    {
        private int spawnTick;
        /// <summary>
        /// Saved so a transformation that has already fired is not attempted again after loading.
        /// </summary>
        private bool transformed = false;

        public CompProperties_TransformAfterTick Props => (CompProperties_TransformAfterTick)props;
        /// <summary>
        /// Example: spawned at tick 120000 with the default 60000, the swap fires at tick 180000.
        /// </summary>
        public int DestructionTick => spawnTick + Props.tick;
        /// <summary>
        /// Clamped at 0, so the countdown never shows negative time once the deadline passes.
        /// </summary>
        public int TicksLeft => Mathf.Max(0, DestructionTick - Find.TickManager.TicksGame);

        public override void CompTick()
        {
            base.CompTick();
            if (!transformed && Find.TickManager.TicksGame >= DestructionTick)
            {
                // Set before calling Transform, so a failed def lookup logs its error once rather
                // than on every tick.
                transformed = true;
                Transform();
            }
        }

        private void Transform()
        {
            var targetDef = DefDatabase<ThingDef>.GetNamedSilentFail(Props.defName);
            if (targetDef == null)
            {
                Log.Error("[ModExtention] Cannot find ThingDef with defName = " + Props.defName);
                return;
            }

            // Map, position, rotation and faction are read before Destroy, because the parent no
            // longer has a map once it is destroyed.
            Map map = parent.Map;
            IntVec3 pos = parent.Position;
            Rot4 rot = parent.Rotation;
            Faction fac = this.parent.Faction;

            parent.Destroy(DestroyMode.Vanish);

            Thing newThing = ThingMaker.MakeThing(targetDef);
            newThing.SetFaction(fac, null);
            GenSpawn.Spawn(newThing, pos, map, rot);
        }
        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            // After a load, spawnTick comes from the save, and resetting it here would restart the
            // countdown.
            if (!respawningAfterLoad)
            {
                spawnTick = Find.TickManager.TicksGame;
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref spawnTick, "spawnTick", 0);
            Scribe_Values.Look(ref transformed, "transformed", false);
        }

        public override string CompInspectStringExtra()
        {
            if (!string.IsNullOrEmpty(Props.countdownLabel) && !transformed)
            {
                // ToStringTicksToPeriod renders the remaining ticks as readable game time.
                return $"{Props.countdownLabel}: {TicksLeft.ToStringTicksToPeriod(true)}";
            }
            return null;
        }

        public override string TransformLabel(string label)
        {
            if (Props.displayCountdownOnLabel && !transformed)
            {
                // Example: 2500 ticks left gives 2500/60, about 41.67 seconds, shown as "(42s)".
                return $"{base.TransformLabel(label)} ({TicksLeft.TicksToSeconds():F0}s)";
            }
            return base.TransformLabel(label);
        }
    }
}
