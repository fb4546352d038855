/*
 * When the bearer of the host hediff kills a pawn, this spawns creatures of each configured kind
 * around the victim's cell on the victim's map. Each entry rolls its own count. For every creature
 * it picks a standable cell within the entry's radius, generates the pawn with either the killer's
 * faction or none, spawns it, and then adds its starting hediffs. The entries come from the nested
 * SpawnEntry list in the properties class.
 */
using System.Linq;
using RimWorld;
using Verse;
using System.Collections.Generic;

namespace Valnevia.ButterflyDrones
{
    public class HediffComp_SpawnPawnsOnKill : HediffComp
    {
        public HediffCompProperties_SpawnPawnsOnKill Props => (HediffCompProperties_SpawnPawnsOnKill)props;

        public override void Notify_KilledPawn(Pawn victim, DamageInfo? dinfo)
        {
            base.Notify_KilledPawn(victim, dinfo);
            if (victim == null) return;
            // Killing a pawn that ValneviaDefs.IsButterflyDrone accepts spawns nothing.
            if (ValneviaDefs.IsButterflyDrone(victim)) return;

            Map map = victim.MapHeld ?? victim.Map;
            if (map == null) return;
            if (Props == null || Props.entries == null || Props.entries.Count == 0) return;

            IntVec3 center = victim.PositionHeld.IsValid ? victim.PositionHeld : victim.Position;
            // Pawn is the bearer of this hediff, which is the killer. If the killer has no
            // faction, this is null.
            Faction killerFaction = Pawn?.Faction;

            foreach (HediffCompProperties_SpawnPawnsOnKill.SpawnEntry entry in Props.entries)
            {
                if (entry == null || entry.pawnKind == null) continue;

                // A rolled count below one is raised to one, so a range of 0~2 still spawns at
                // least one creature.
                int count = UnityEngine.Mathf.Max(1, entry.count.RandomInRange);
                for (int i = 0; i < count; i++)
                {
                    // 1. Find a standable location
                    if (!CellFinder.TryFindRandomCellNear(center, map, UnityEngine.Mathf.CeilToInt(entry.spreadRadius), c =>
                        GenGrid.Standable(c, map), out IntVec3 spawnCell))
                    {
                        // This is the fallback when no standable cell is found. A spreadRadius of
                        // 1.5 is rounded up to 2 in both searches.
                        spawnCell = CellFinder.RandomClosewalkCellNear(center, map, UnityEngine.Mathf.CeilToInt(entry.spreadRadius));
                    }

                    // 2. Create the new pawn, depending on option
                    Faction faction = entry.matchKillerFaction ? killerFaction : null;
                    Pawn newPawn = PawnGenerator.GeneratePawn(entry.pawnKind, faction);

                    // 3. Spawn first, then add hediffs
                    GenSpawn.Spawn(newPawn, spawnCell, map, WipeMode.Vanish);

                    if (entry.initialHediffs != null)
                    {
                        for (int j = 0; j < entry.initialHediffs.Count; j++)
                        {
                            HediffDef hediffDef = entry.initialHediffs[j];
                            if (hediffDef != null) newPawn.health.AddHediff(hediffDef);
                        }
                    }
                }
            }
        }
    }

    public class HediffCompProperties_SpawnPawnsOnKill : HediffCompProperties
    {
        public List<SpawnEntry> entries = new List<SpawnEntry>();

        public HediffCompProperties_SpawnPawnsOnKill()
        {
            compClass = typeof(HediffComp_SpawnPawnsOnKill);
        }

        public class SpawnEntry
        {
            public PawnKindDef pawnKind;
            public IntRange count = new IntRange(1, 1);
            public bool matchKillerFaction = true;
            public float spreadRadius = 2f;
            public List<HediffDef> initialHediffs;
        }
    }
}
