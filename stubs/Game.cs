// Stand-in for the game (Verse, RimWorld, UnityEngine) and Combat Extended's turret, not them:
// only the members that src/ calls, each doing plain real work.
using RimWorld;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;
using Verse;

namespace Verse
{
    public class StaticConstructorOnStartup : Attribute { }

    public static class StaticConstructorOnStartupUtility
    {
        // The runtime runs a static constructor once, however often this is called.
        public static void CallAll(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }
    }

    public static class ModsConfig
    {
        public static HashSet<string> activeIds = new HashSet<string>();
        public static bool IsActive(string id) => activeIds.Contains(id);
    }

    public class DefModExtension { }

    public class Def
    {
        public string defName;
        public string label;
        public List<DefModExtension> modExtensions = new List<DefModExtension>();
        public T GetModExtension<T>() => modExtensions.OfType<T>().FirstOrDefault();
    }

    public class ThingDef : Def
    {
        public Type thingClass;
        public List<CompProperties> comps = new List<CompProperties>();
        public RaceProperties race;
    }

    public class RaceProperties
    {
        public PawnKindDef AnyPawnKind;
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
    }

    public class MessageTypeDef : Def { }

    public static class DefDatabase<T> where T : Def
    {
        private static Dictionary<string, T> defs = new Dictionary<string, T>();
        public static void Add(T def) => defs[def.defName] = def;
        public static T GetNamedSilentFail(string defName) => defs.TryGetValue(defName, out T def) ? def : null;
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public abstract class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public virtual void CompTick() { }
        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void PostExposeData() { }
        public virtual string CompInspectStringExtra() => null;
        public virtual string TransformLabel(string label) => label;
    }

    public enum DestroyMode { Vanish }

    public class Thing
    {
        public ThingDef def;
        public List<ThingComp> comps = new List<ThingComp>();
        public Map Map;
        public IntVec3 Position;
        public Rot4 Rotation;
        public Faction Faction;
        public bool Spawned => Map != null;
        public Vector3 DrawPos => new Vector3 { x = Position.x + 0.5f, z = Position.z + 0.5f };
        public string Label => comps.Aggregate(def.label, (label, comp) => comp.TransformLabel(label));
        public string GetInspectString() => string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => s != null));
        public void SetFaction(Faction newFaction, Pawn recruiter = null) => Faction = newFaction;

        public void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            Map?.listerThings.AllThings.Remove(this);
            Map = null;
        }
    }

    public class ThingWithComps : Thing { }

    public class Pawn : ThingWithComps
    {
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_RelationsTracker relations = new Pawn_RelationsTracker();
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
    }

    public class Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();
    }

    public class HediffComp { }

    public struct IntVec3
    {
        public int x, z;
    }

    public struct Rot4
    {
        public int AsInt;
    }

    public class Map
    {
        public IntVec3 Size;
        public ListerThings listerThings = new ListerThings();
    }

    public class ListerThings
    {
        public List<Thing> AllThings = new List<Thing>();
    }

    public static class Find
    {
        public static TickManager TickManager;
        public static Map CurrentMap;
    }

    public class TickManager
    {
        public int TicksGame;

        // A copy, so things spawned or destroyed meanwhile don't break the loop.
        public void DoSingleTick()
        {
            TicksGame++;
            // In this stub every comp of every spawned thing ticks on every tick, unlike the game,
            // which ticks a thing only on the normal, rare or long schedule its def's ticker type
            // picks.
            foreach (Thing thing in Find.CurrentMap.listerThings.AllThings.ToList())
                foreach (ThingComp comp in thing.comps) if (thing.Spawned) comp.CompTick();
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (ThingWithComps)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            foreach (CompProperties props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = thing;
                comp.props = props;
                thing.comps.Add(comp);
            }
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot = default(Rot4), bool respawningAfterLoad = false)
        {
            newThing.Position = loc;
            newThing.Rotation = rot;
            newThing.Map = map;
            map.listerThings.AllThings.Add(newThing);
            foreach (ThingComp comp in newThing.comps) comp.PostSpawnSetup(respawningAfterLoad);
            return newThing;
        }
    }

    public static class GenRadial
    {
        /// <summary>
        /// This stub accepts any radius, unlike the game, whose radial pattern stops at a fixed
        /// largest radius and logs an error for a bigger one.
        /// </summary>
        public static IEnumerable<Thing> RadialDistinctThingsAround(IntVec3 center, Map map, float radius, bool useCenter)
        {
            return map.listerThings.AllThings.Where(t =>
            {
                int dx = t.Position.x - center.x, dz = t.Position.z - center.z;
                return dx * dx + dz * dz <= radius * radius && (useCenter || dx != 0 || dz != 0);
            });
        }
    }

    // What the game would show on screen goes to standard output.
    public static class Messages
    {
        public static void Message(string text, MessageTypeDef type) => Console.WriteLine("Message: " + text);
    }

    public static class MoteMaker
    {
        public static void ThrowText(Vector3 loc, Map map, string text, Color color) => Console.WriteLine($"Text at ({loc.x}, {loc.z}): {text}");
    }

    public static class Log
    {
        public static void Error(string text) => Console.WriteLine("Error: " + text);
    }

    public static class Translator
    {
        private static Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static void LoadKeyed(string folder)
        {
            foreach (XElement e in Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
                keyed[e.Name.LocalName] = e.Value;
        }

        public static string Translate(this string key, params object[] args) => keyed.TryGetValue(key, out string text) ? string.Format(text, args) : key;
    }

    public static class Scribe
    {
        internal static Dictionary<string, object> values;
        internal static bool loading;

        // The host's save of a spawned thing, then its load into a new thing spawned in its place.
        public static Thing SaveAndLoad(Thing thing)
        {
            values = new Dictionary<string, object>();
            foreach (ThingComp comp in thing.comps) comp.PostExposeData();
            thing.Destroy();
            Thing loaded = ThingMaker.MakeThing(thing.def);
            loading = true;
            foreach (ThingComp comp in loaded.comps) comp.PostExposeData();
            values = null;
            loading = false;
            return GenSpawn.Spawn(loaded, thing.Position, Find.CurrentMap, thing.Rotation, true);
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.values == null) return;
            if (!Scribe.loading) Scribe.values[label] = value;
            else value = Scribe.values.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
        }
    }

    public static class Gen
    {
        /// <summary>
        /// The offset here comes from the object's GetHashCode, whereas the game offsets by the
        /// thing's ID number, so the tick of an interval on which a thing fires differs from the
        /// game.
        /// </summary>
        public static bool IsHashIntervalTick(this Thing thing, int interval) => (Find.TickManager.TicksGame + thing.GetHashCode()) % interval == 0;
        public static T TryGetComp<T>(this Thing thing) => thing.comps.OfType<T>().FirstOrDefault();
        public static T TryGetComp<T>(this Hediff hediff) => hediff.comps.OfType<T>().FirstOrDefault();
        public static float TicksToSeconds(this int ticks) => ticks / 60f;

        // A day is 60000 ticks, an hour 2500.
        public static string ToStringTicksToPeriod(this int ticks, bool allowSeconds = true) =>
            ticks >= 60000 ? (ticks / 60000f).ToString("0.#") + " days"
            : ticks >= 2500 || !allowSeconds ? (ticks / 2500f).ToString("0.#") + " hours"
            : ticks.TicksToSeconds().ToString("0") + " seconds";
    }
}

namespace RimWorld
{
    public class Faction
    {
        public static Faction OfPlayer = new Faction();
    }

    public class Building : ThingWithComps { }

    public class Building_TurretGun : Building
    {
        public bool manned;

        // The stand-in's own rule. Not inlined, so callers reach Harmony's patch.
        public bool CanSetForcedTarget
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => manned && Faction == Faction.OfPlayer;
        }
    }

    public class CompOverseerSubject : ThingComp
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanGoFeral(Pawn pawn) => pawn.GetOverseer() == null;

        public override void CompTick()
        {
            if (parent.Faction != null && CanGoFeral((Pawn)parent)) parent.SetFaction(null);
        }
    }

    public class PawnRelationDef : Def { }

    public static class PawnRelationDefOf
    {
        public static PawnRelationDef Overseer = new PawnRelationDef();
    }

    public class Pawn_RelationsTracker
    {
        public Dictionary<PawnRelationDef, Pawn> direct = new Dictionary<PawnRelationDef, Pawn>();
        public void AddDirectRelation(PawnRelationDef def, Pawn otherPawn) => direct[def] = otherPawn;
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NeutralEvent = new MessageTypeDef();
    }

    public class HediffComp_Invisibility : HediffComp
    {
        public bool PsychologicallyVisible { get; private set; }
        public void BecomeVisible(bool instant = false) => PsychologicallyVisible = true;
    }

    public enum PawnGenerationContext { NonPlayer }

    public struct PawnGenerationRequest
    {
        public PawnKindDef KindDef;
        public Faction Faction;

        public PawnGenerationRequest(PawnKindDef kind, Faction faction, PawnGenerationContext context, bool forceGenerateNewPawn = false)
        {
            KindDef = kind;
            Faction = faction;
        }
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            var pawn = (Pawn)ThingMaker.MakeThing(request.KindDef.race);
            pawn.SetFaction(request.Faction);
            return pawn;
        }
    }

    public static class PawnUtility
    {
        public static bool IsPlayerSafe(this Faction faction) => faction != null && faction == Faction.OfPlayer;
        public static Pawn GetOverseer(this Pawn pawn) => pawn.relations.direct.TryGetValue(PawnRelationDefOf.Overseer, out Pawn overseer) ? overseer : null;
    }
}

namespace UnityEngine
{
    public static class Mathf
    {
        /// <summary>
        /// With no values this throws, as LINQ's Min does on an empty sequence, unlike Unity's
        /// Mathf.Min, which returns 0.
        /// </summary>
        public static float Min(params float[] values) => values.Min();
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Color
    {
        public float r, g, b, a;
        /// <summary>
        /// Green is 1 and blue 0 in this stub, unlike Unity, whose yellow has green 0.92 and blue
        /// 0.016.
        /// </summary>
        public static Color yellow => new Color { r = 1f, g = 1f, a = 1f };
    }
}

namespace CombatExtended
{
    public class Building_TurretGunCE : Building
    {
        public bool manned;

        public bool CanSetForcedTarget
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => manned && Faction == Faction.OfPlayer;
        }
    }
}
