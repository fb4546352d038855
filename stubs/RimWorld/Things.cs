// Stands in for the game: things and pawns with their comps, equipment and needs, the map,
// spawning, and the cell and radial searches. Every cell inside the map is standable here.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public enum DestroyMode
    {
        Vanish
    }

    public enum WipeMode
    {
        Vanish
    }

    public struct IntVec3
    {
        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool IsValid => y >= 0;

        public UnityEngine.Vector3 ToVector3() => new UnityEngine.Vector3(x, y, z);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public class Map
    {
        public readonly IntVec3 Size;
        public readonly List<Thing> things = new List<Thing>();

        public Map(int size)
        {
            Size = new IntVec3(size, 1, size);
        }
    }

    public class Thing
    {
        public ThingDef def;
        public Map Map;
        public IntVec3 Position;

        public bool Spawned => Map != null;

        /// <summary>
        /// These give the thing's own map and cell even while it is held, while RimWorld returns
        /// those of its holder, such as a corpse or inventory.
        /// </summary>
        public Map MapHeld => Map;

        public IntVec3 PositionHeld => Position;

        public void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            Map?.things.Remove(this);
            Map = null;
        }
    }

    public class ThingWithComps : Thing
    {
        public readonly List<ThingComp> comps = new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public void ExposeData() => comps.ForEach(c => c.PostExposeData());
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void Initialize(CompProperties props) => this.props = props;

        public virtual void PostExposeData()
        {
        }

        public virtual void Notify_Equipped(Pawn pawn)
        {
        }

        public virtual void Notify_Unequipped(Pawn pawn)
        {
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
                thing.comps.Add(comp);
                comp.Initialize(props);
            }
            return thing;
        }
    }

    public class Pawn : ThingWithComps
    {
        public PawnKindDef kindDef;
        public Faction Faction;
        public bool Dead;
        public Pawn_HealthTracker health;
        public Pawn_EquipmentTracker equipment;
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();

        public Pawn()
        {
            health = new Pawn_HealthTracker(this);
            equipment = new Pawn_EquipmentTracker(this);
        }

        // Every hit leaves a tendable, bleeding cut; then the health tracker reacts to the damage.
        public void TakeDamage(DamageInfo dinfo)
        {
            health.AddHediff(HediffDefOf.Cut);
            health.PostApplyDamage(dinfo, dinfo.Amount);
        }

        // The pawn stays where it fell as its own body; its hediff comps hear of the death first,
        // then those of the pawn that killed it.
        public void Kill(DamageInfo? dinfo)
        {
            // The pawn keeps its place on the map with Dead set and no corpse is made, while
            // RimWorld despawns it and puts a corpse in its place.
            Dead = true;
            foreach (HediffComp comp in health.hediffSet.GetAllComps())
                comp.Notify_PawnDied(dinfo, null);
            if (dinfo?.Instigator is Pawn killer)
            {
                foreach (HediffComp comp in killer.health.hediffSet.GetAllComps())
                    comp.Notify_KilledPawn(this, dinfo);
            }
        }

        public override string ToString() => $"{kindDef} of {Faction?.ToString() ?? "no faction"} at {Position}";
    }

    public class Pawn_EquipmentTracker
    {
        private readonly Pawn pawn;
        public Verb PrimaryVerb;

        public Pawn_EquipmentTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        // Makes the weapon's verb from the first of its def's verbs, then tells its comps.
        public void AddEquipment(ThingWithComps eq)
        {
            VerbProperties props = eq.def.verbs.FirstOrDefault();
            if (props != null)
            {
                PrimaryVerb = (Verb)Activator.CreateInstance(props.verbClass);
                PrimaryVerb.verbProps = props;
                PrimaryVerb.caster = pawn;
                PrimaryVerb.EquipmentSource = eq;
            }
            eq.comps.ForEach(c => c.Notify_Equipped(pawn));
        }

        public void Remove(ThingWithComps eq)
        {
            PrimaryVerb = null;
            eq.comps.ForEach(c => c.Notify_Unequipped(pawn));
        }
    }

    public static class PawnGenerator
    {
        /// <summary>
        /// The pawn comes out with only its kind and faction, no hediffs or other generated state,
        /// and isn't spawned.
        /// </summary>
        public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction = null) => new Pawn { kindDef = kindDef, Faction = faction };
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish)
        {
            // The wipe mode is ignored and whatever already stands on loc stays, while in RimWorld
            // WipeMode.Vanish removes things there that can't share the cell.
            newThing.Map = map;
            newThing.Position = loc;
            map.things.Add(newThing);
            return newThing;
        }
    }

    public static class GenGrid
    {
        public static bool Standable(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
    }

    public static class CellFinder
    {
        // Picks at random among the standable cells of the square around root that pass validator.
        public static bool TryFindRandomCellNear(IntVec3 root, Map map, int squareRadius, Predicate<IntVec3> validator, out IntVec3 result)
        {
            var cells = new List<IntVec3>();
            for (int x = root.x - squareRadius; x <= root.x + squareRadius; x++)
            {
                for (int z = root.z - squareRadius; z <= root.z + squareRadius; z++)
                {
                    var cell = new IntVec3(x, 0, z);
                    if (cell.Standable(map) && (validator == null || validator(cell)))
                        cells.Add(cell);
                }
            }
            result = cells.Count > 0 ? cells[Rand.Range(0, cells.Count)] : root;
            return cells.Count > 0;
        }

        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius)
        {
            TryFindRandomCellNear(root, map, radius, null, out IntVec3 result);
            return result;
        }
    }

    public static class GenRadial
    {
        // The things within radius of center, nearest first.
        public static IEnumerable<Thing> RadialDistinctThingsAround(IntVec3 center, Map map, float radius, bool useCenter)
        {
            return map.things.Where(t => Distance(t.Position, center) <= radius && (useCenter || !t.Position.Equals(center)))
                .OrderBy(t => Distance(t.Position, center)).ToList();
        }

        private static float Distance(IntVec3 a, IntVec3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
    }
}

namespace RimWorld
{
    public class Faction
    {
        public string name;

        public override string ToString() => name;
    }

    public class ThoughtDef : Def
    {
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new Need_Mood();
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class MemoryThoughtHandler
    {
        public readonly List<ThoughtDef> Memories = new List<ThoughtDef>();

        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null) => Memories.Add(def);
    }
}
