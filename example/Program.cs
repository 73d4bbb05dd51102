/*
 * Builds one map from defs that carry this mod's comps and extension, then drives it by ticking
 * the stub game and printing what it shows. Scene's constructor has to run its setup in order. It
 * resets the shared tick manager and map, marks Combat Extended active, loads keyed strings from
 * the mod folder and runs the mod assembly's startup static constructors. Only after that does it
 * register defs and spawn things. Def puts each def in the shared DefDatabase by name, and later
 * lookups by name in the tests rely on that. Main builds a scene in the current folder, prints
 * which turrets can be forced, listens for transforms and ticks twice by 1250.
 */
using CombatExtended;
using RimWorld;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Verse;
using static ModExtention.Example.Scene;

namespace ModExtention.Example
{
    // The game's part: defs another mod would declare with this mod's comps and extension, and
    // things spawned from them on one map. The tests play it too.
    public class Scene
    {
        /// <summary>
        /// A new Faction object: the stub compares factions by reference, so anything spawned with
        /// it is not the player's.
        /// </summary>
        public readonly Faction enemy = new Faction();
        public readonly Building_TurretGun turret, plainTurret, enemyTurret;
        public readonly Building_TurretGunCE turretCE;
        public readonly Pawn guardMech, plainMech, persona, overseer;
        public readonly HediffComp_Invisibility hiddenEnemy, hiddenPlayer;
        public readonly Thing beacon, cocoon;

        // A new game that loads the mod as the game does, then spawns the things.
        public Scene(string modFolder)
        {
            Find.TickManager = new TickManager();
            Find.CurrentMap = new Map { Size = new IntVec3 { x = 100, z = 100 } };
            // This is set before the static constructors run below, so any startup code that asks
            // ModsConfig.IsActive already sees Combat Extended.
            ModsConfig.activeIds.Add("CETeam.CombatExtended");
            Translator.LoadKeyed(Path.Combine(modFolder, "Languages/English/Keyed"));
            StaticConstructorOnStartupUtility.CallAll(typeof(HarmonyInit).Assembly);

            Faction player = Faction.OfPlayer;
            ThingDef turretDef = Def("Turret", typeof(Building_TurretGun));
            ThingDef turretDefCE = Def("TurretCE", typeof(Building_TurretGunCE));
            // enemyTurret below is spawned from this same def, so it carries the extension too and
            // differs from turret only by faction.
            turretDef.modExtensions.Add(new AllowForcedTargetExtension());
            turretDefCE.modExtensions.Add(new AllowForcedTargetExtension());
            turret = Spawn<Building_TurretGun>(turretDef, 10, 10, player);
            plainTurret = Spawn<Building_TurretGun>(Def("PlainTurret", typeof(Building_TurretGun)), 11, 10, player);
            enemyTurret = Spawn<Building_TurretGun>(turretDef, 12, 10, enemy);
            turretCE = Spawn<Building_TurretGunCE>(turretDefCE, 13, 10, player);

            // Both mech defs share this one properties object, but ThingMaker makes a separate
            // comp for each spawned pawn.
            var subject = new CompProperties { compClass = typeof(CompOverseerSubject) };
            // Only guardMech also gets CompProperties_DisableFeral. Neither mech has an overseer,
            // so the stub's CanGoFeral returns true for both.
            guardMech = Spawn<Pawn>(Def("GuardMech", typeof(Pawn), subject, new CompProperties_DisableFeral()), 20, 10, player);
            plainMech = Spawn<Pawn>(Def("PlainMech", typeof(Pawn), subject), 21, 10, player);

            ThingDef hero = Def("HeroMech", typeof(Pawn));
            // The kind points back to hero, so the stub's PawnGenerator makes a HeroMech pawn from
            // it.
            hero.race = new RaceProperties { AnyPawnKind = new PawnKindDef { race = hero } };
            // "Beacon" and "HeroMech" match the names of defs registered here, so name lookups
            // find them.
            var transform = new CompProperties_AutoTransform { DetectList = new List<string> { "Beacon" }, targetDef = "HeroMech" };
            persona = Spawn<Pawn>(Def("Persona", typeof(Pawn), transform), 30, 10, player);
            overseer = Spawn<Pawn>(Def("Mechanitor", typeof(Pawn)), 31, 10, player);
            // GetOverseer reads this relation; the test expects the transformed pawn to get the
            // same overseer.
            persona.relations.AddDirectRelation(PawnRelationDefOf.Overseer, overseer);
            beacon = Spawn<Thing>(Def("Beacon", typeof(ThingWithComps)), 32, 10);

            // The watchtower at (50, 50) is 5 cells from hiddenEnemy at (55, 50) and 2 from
            // hiddenPlayer at (52, 50).
            Spawn<Thing>(Def("Watchtower", typeof(ThingWithComps), new CompProperties_RevealCloaked()), 50, 50);
            hiddenEnemy = Hidden(55, 50, enemy);
            hiddenPlayer = Hidden(52, 50, player);

            // Registered but never spawned: it only exists to be looked up by name as the
            // countdown's target.
            Def("Moth", typeof(ThingWithComps));
            var countdown = new CompProperties_TransformAfterTick { tick = 2500, defName = "Moth" };
            // The enemy faction and the rotation with AsInt 1 are set so the tests can check that
            // the replacement keeps both.
            cocoon = Spawn<Thing>(Def("Cocoon", typeof(ThingWithComps), countdown), 70, 70, enemy, new Rot4 { AsInt = 1 });
        }

        /// <summary>
        /// The params array is copied into a new list. A second def with the same name replaces the
        /// first in the database, though things already made keep the old def.
        /// </summary>
        public static ThingDef Def(string defName, Type thingClass, params CompProperties[] comps)
        {
            var def = new ThingDef { defName = defName, label = defName, thingClass = thingClass, comps = comps.ToList() };
            DefDatabase<ThingDef>.Add(def);
            return def;
        }

        /// <summary>
        /// The faction is set before spawning, so PostSpawnSetup already sees it. T must match the
        /// def's thingClass, or the cast throws.
        /// </summary>
        public static T Spawn<T>(ThingDef def, int x, int z, Faction faction = null, Rot4 rot = default(Rot4)) where T : Thing
        {
            Thing thing = ThingMaker.MakeThing(def);
            thing.SetFaction(faction);
            return (T)GenSpawn.Spawn(thing, new IntVec3 { x = x, z = z }, Find.CurrentMap, rot);
        }

        public static void Tick(int ticks)
        {
            // Ticks one at a time, so interval checks see every tick number.
            for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
        }

        public static HediffComp_Invisibility Hidden(int x, int z, Faction faction)
        {
            var invisibility = new HediffComp_Invisibility();
            // Each call registers a new "Ghost" def that replaces the last one in the database.
            // The hediff holds only the invisibility comp, which the caller gets back to read its
            // visibility.
            Spawn<Pawn>(Def("Ghost", typeof(Pawn)), x, z, faction).health.hediffSet.hediffs.Add(new Hediff { comps = { invisibility } });
            return invisibility;
        }
    }

    // The start, run from the repository root: prints what the game would show.
    internal static class Program
    {
        private static void Main()
        {
            // "." means Languages/English/Keyed must be found under the working folder.
            var scene = new Scene(".");
            Console.WriteLine($"Can be forced: player turret with the extension {scene.turret.CanSetForcedTarget}, without it "
                + $"{scene.plainTurret.CanSetForcedTarget}, enemy's {scene.enemyTurret.CanSetForcedTarget}, Combat Extended's {scene.turretCE.CanSetForcedTarget}");
            // The static event is subscribed before any tick, so transforms during the ticks below
            // are printed.
            CompAutoTransform.OnPawnTransformed += p => Console.WriteLine($"{p.Label} spawned at ({p.Position.x}, {p.Position.z}), overseen by {p.GetOverseer().Label}");
            // Half of the cocoon's 2500-tick countdown; the 1250 ticks left are about 20.8 seconds
            // at 60 ticks a second.
            Tick(1250);
            Console.WriteLine(scene.cocoon.Label + ": " + scene.cocoon.GetInspectString());
            Tick(1250);
            // Single throws unless exactly one thing sits in column 70, either the cocoon or what
            // replaced it.
            Console.WriteLine("On the cocoon's cell: " + Find.CurrentMap.listerThings.AllThings.Single(t => t.Position.x == 70).Label);
            // The stub's CompOverseerSubject makes a mech feral by clearing its faction to null.
            Console.WriteLine("Gone feral: " + string.Join(", ", new[] { scene.guardMech, scene.plainMech }.Where(p => p.Faction == null).Select(p => p.Label)));
        }
    }
}
