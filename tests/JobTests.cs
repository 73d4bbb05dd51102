/*
 * xUnit tests that each build a new Scene and send Console output into a StringWriter, so printed
 * messages, floating texts and errors can be checked. Parallel runs are turned off because Scene
 * and the stubs keep static state: Find, DefDatabase, Translator, Console's writer and the
 * transform event. Each test's constructor overwrites that state. Harmony patches made by the
 * startup static constructors stay from one test to the next, since the runtime runs those
 * constructors only once per process.
 */
using HarmonyLib;
using ModExtention.Example;
using RimWorld;
using System;
using System.IO;
using System.Linq;
using Verse;
using Xunit;
using static ModExtention.Example.Scene;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModExtention.Tests
{
    // Each test plays the start's scene in a new game and reads the screen.
    public class JobTests
    {
        private readonly StringWriter screen = new StringWriter();
        private readonly Scene scene;

        public JobTests()
        {
            Console.SetOut(screen);
            // Climbs four folders from the test output folder, which is where
            // Languages/English/Keyed has to be found.
            scene = new Scene(AppContext.BaseDirectory + "../../../..");
        }

        /// <summary>
        /// Trim removes the '\r' that WriteLine leaves on some platforms. The test fails if the
        /// line is missing or shown twice.
        /// </summary>
        private void ShownOnce(string line) => Assert.Single(screen.ToString().Split('\n'), l => l.Trim() == line);

        [Fact]
        public void StartPatchesEachTargetOnce()
        {
            // A second call must not patch again, because static constructors do not rerun, so the
            // count stays 3.
            StaticConstructorOnStartupUtility.CallAll(typeof(HarmonyInit).Assembly);
            Assert.Equal(3, Harmony.GetAllPatchedMethods().Count());
            Assert.All(Harmony.GetAllPatchedMethods(), m => Assert.Single(Harmony.GetPatchInfo(m).Postfixes));
        }

        [Fact]
        public void ForcedTargetOnlyWidensPlayerTurretsWithExtension()
        {
            Assert.True(scene.turret.CanSetForcedTarget && scene.turretCE.CanSetForcedTarget);
            Assert.False(scene.plainTurret.CanSetForcedTarget || scene.enemyTurret.CanSetForcedTarget);
            // Once manned, plainTurret passes through the stub's own rule, with no extension
            // involved.
            scene.plainTurret.manned = true;
            Assert.True(scene.plainTurret.CanSetForcedTarget);
        }

        [Fact]
        public void OnlyPawnWithCompNeverGoesFeral()
        {
            // One tick is enough for the stub's CompOverseerSubject to clear plainMech's faction.
            Tick(1);
            Assert.Same(Faction.OfPlayer, scene.guardMech.Faction);
            Assert.Null(scene.plainMech.Faction);
        }

        [Fact]
        public void PawnTransformsOnceAllAreDetected()
        {
            Pawn heard = null;
            Action<Pawn> listener = p => heard = p;
            CompAutoTransform.OnPawnTransformed += listener;
            Tick(250);
            CompAutoTransform.OnPawnTransformed -= listener;
            Assert.False(scene.persona.Spawned);
            Assert.Equal(("HeroMech", 30, 10), (heard.def.defName, heard.Position.x, heard.Position.z));
            Assert.Same(Faction.OfPlayer, heard.Faction);
            Assert.Same(scene.overseer, heard.GetOverseer());
            ShownOnce("Message: HeroMech is now active.");
        }

        [Fact]
        public void NoTransformWithoutDetectedThingOrWithTargetThere()
        {
            scene.beacon.Destroy();
            Tick(250);
            // The new beacon at (1, 1) and the HeroMech at (2, 2) are spawned after the first 250
            // ticks, and the persona still stays spawned.
            Spawn<Thing>(scene.beacon.def, 1, 1);
            Spawn<Pawn>(DefDatabase<ThingDef>.GetNamedSilentFail("HeroMech"), 2, 2);
            Tick(250);
            Assert.True(scene.persona.Spawned);
        }

        [Fact]
        public void RevealsHiddenEnemiesInClampedRangeOnce()
        {
            // At (50, 70) it is 20 cells from the first watchtower, and the second tower at (3,
            // 80) is farther still.
            var far = Hidden(50, 70, scene.enemy);
            Spawn<Thing>(DefDatabase<ThingDef>.GetNamedSilentFail("Watchtower"), 3, 80);
            // This one is 3 cells from the tower at (3, 80) and the next is 4. The test expects
            // only the first to be revealed.
            var nearEdge = Hidden(3, 83, scene.enemy);
            var beyondEdgeDistance = Hidden(3, 84, scene.enemy);
            Tick(120);
            Assert.True(scene.hiddenEnemy.PsychologicallyVisible && nearEdge.PsychologicallyVisible);
            Assert.False(scene.hiddenPlayer.PsychologicallyVisible || far.PsychologicallyVisible || beyondEdgeDistance.PsychologicallyVisible);
            // This is hiddenEnemy's DrawPos, (55, 50) plus 0.5. It must appear once across 120
            // ticks.
            ShownOnce("Text at (55.5, 50.5): Spotted!");
        }

        [Fact]
        public void ReplacedByTargetAfterItsTime()
        {
            Tick(1250);
            // 1250 ticks remain, and 1250 / 60 = 20.8, which the "0" format rounds to 21.
            Assert.Equal("Cocoon (21s)", scene.cocoon.Label);
            Assert.Equal("Will transform in: 21 seconds", scene.cocoon.GetInspectString());
            Tick(1250);
            Thing moth = Find.CurrentMap.listerThings.AllThings.Single(t => t.Position.x == 70);
            Assert.Equal(("Moth", 70, 1), (moth.def.defName, moth.Position.z, moth.Rotation.AsInt));
            Assert.Same(scene.enemy, moth.Faction);
        }

        [Fact]
        public void MissingTargetDefLogsOneError()
        {
            ((CompProperties_TransformAfterTick)scene.cocoon.comps[0].props).defName = "NoSuchDef";
            // 3000 ticks run past the 2500-tick countdown, yet the error must appear only once and
            // the cocoon stays.
            Tick(3000);
            ShownOnce("Error: [ModExtention] Cannot find ThingDef with defName = NoSuchDef");
            Assert.True(scene.cocoon.Spawned);
        }

        [Fact]
        public void CountersSurviveSaveAndLoad()
        {
            Tick(100);
            Thing cocoon = Spawn<Thing>(scene.cocoon.def, 5, 5);
            // The persona saves after 249 ticks and transforms on the next one, the 250th, so its
            // counter has to survive the load.
            Thing persona = Scribe.SaveAndLoad(scene.persona);
            Tick(149);
            // This cocoon has 149 ticks at its save. Adding 1 and then 2349 more gives 2499 while
            // it is still there, and the 2500th tick replaces it.
            cocoon = Scribe.SaveAndLoad(cocoon);
            Assert.True(persona.Spawned);
            Tick(1);
            Assert.False(persona.Spawned);
            Tick(2349);
            Assert.True(cocoon.Spawned);
            Tick(1);
            Assert.False(cocoon.Spawned);
        }
    }
}
