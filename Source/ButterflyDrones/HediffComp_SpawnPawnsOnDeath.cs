/*
 * Spawns new pawns around the body when the pawn holding this hediff dies, following the entries
 * in HediffCompProperties_SpawnPawnsOnDeath. The comp reads its settings through Props, and the
 * properties constructor sets compClass so the game builds this comp from them. Notify_PawnDied
 * checks the skip case and the map. Then, for each entry, it rolls a count and places each pawn on
 * a nearby standable cell. Each pawn gets a faction, is spawned, and receives the entry's starting
 * hediffs.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace Valnevia.ButterflyDrones
{
    public class HediffComp_SpawnPawnsOnDeath : HediffComp
    {
        public HediffCompProperties_SpawnPawnsOnDeath Props
        {
            get { return (HediffCompProperties_SpawnPawnsOnDeath)props; }
        }

        public override void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit)
        {
            base.Notify_PawnDied(dinfo, culprit);

            Pawn victim = Pawn;
            if (victim == null) return;

            if (dinfo.HasValue)
            {
                Pawn killer = dinfo.Value.Instigator as Pawn;
                // Spawning is skipped only when a pawn killer passes KillerHasOnKillSpawner and
                // the victim passes IsButterflyDrone; deaths with no damage info or a non-pawn
                // instigator never skip.
                if (killer != null && ValneviaDefs.KillerHasOnKillSpawner(killer) && ValneviaDefs.IsButterflyDrone(victim))
                    return;
            }

            // MapHeld is tried first, and with no map at all nothing spawns.
            Map map = victim.MapHeld ?? victim.Map;
            if (map == null) return;

            if (Props == null || Props.entries == null || Props.entries.Count == 0) return;

            IntVec3 center = victim.PositionHeld.IsValid ? victim.PositionHeld : victim.Position;
            Faction victimFaction = victim.Faction;

            foreach (HediffCompProperties_SpawnPawnsOnDeath.SpawnEntry entry in Props.entries)
            {
                if (entry == null || entry.pawnKind == null) continue;

                // Every entry spawns at least one pawn, so a count range of 0~0 still yields 1.
                int count = Mathf.Max(1, entry.count.RandomInRange);
                for (int i = 0; i < count; i++)
                {
                    IntVec3 spawnCell;
                    // The radius is rounded up, so 1.5 searches 2 cells; if no standable cell is
                    // found, the closewalk fallback is used instead.
                    if (!CellFinder.TryFindRandomCellNear(center, map, Mathf.CeilToInt(entry.spreadRadius),
                            (IntVec3 c) => c.Standable(map), out spawnCell))
                    {
                        spawnCell = CellFinder.RandomClosewalkCellNear(center, map, Mathf.CeilToInt(entry.spreadRadius));
                    }

                    Faction spawnFaction;
                    // When the entry does not match the victim, the killer pawn's faction is used;
                    // without a pawn instigator it falls back to the victim's faction.
                    if (entry.matchVictimFaction)
                        spawnFaction = victimFaction;
                    else
                        spawnFaction = (dinfo.HasValue && dinfo.Value.Instigator is Pawn)
                            ? ((Pawn)dinfo.Value.Instigator).Faction
                            : victimFaction;

                    Pawn pawn = PawnGenerator.GeneratePawn(entry.pawnKind, spawnFaction);
                    GenSpawn.Spawn(pawn, spawnCell, map);

                    // Hediffs are added after spawning, and null defs in the list are skipped.
                    if (entry.initialHediffs != null)
                    {
                        for (int h = 0; h < entry.initialHediffs.Count; h++)
                        {
                            HediffDef hediffDef = entry.initialHediffs[h];
                            if (hediffDef != null)
                                pawn.health.AddHediff(hediffDef);
                        }
                    }
                }
            }
        }
    }

    public class HediffCompProperties_SpawnPawnsOnDeath : HediffCompProperties
    {
        public class SpawnEntry
        {
            public PawnKindDef pawnKind;
            public IntRange count = new IntRange(1, 1);
            public List<HediffDef> initialHediffs;
            public bool matchVictimFaction = false;
            public float spreadRadius = 1f;
        }

        public List<SpawnEntry> entries = new List<SpawnEntry>();

        public HediffCompProperties_SpawnPawnsOnDeath()
        {
            compClass = typeof(HediffComp_SpawnPawnsOnDeath);
        }
    }
}
