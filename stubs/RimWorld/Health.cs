// Stands in for the game: pawns' health, hediffs with their comps, and damage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace Verse
{
    public struct DamageInfo
    {
        public DamageInfo(float amount, Thing instigator = null)
        {
            Amount = amount;
            Instigator = instigator;
        }

        public float Amount { get; }

        public Thing Instigator { get; }
    }

    public class Pawn_HealthTracker
    {
        // The mod's damage patch reads this private field by name.
        private readonly Pawn pawn;
        public readonly HediffSet hediffSet = new HediffSet();

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        // Makes the def's hediff class, lets it make its comps, then adds it.
        public Hediff AddHediff(HediffDef def)
        {
            // No body part, severity or PostAdd step is involved here, unlike RimWorld, where the
            // hediff and its comps are told once it is added.
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.PostMake();
            hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        /// <summary>
        /// The hediff and its comps get no removal notice here, unlike RimWorld.
        /// </summary>
        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);

        // Never inlined, so that a Harmony patch on it is always reached.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
        }
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();

        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);

        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);

        public List<HediffComp> GetAllComps() => hediffs.OfType<HediffWithComps>().SelectMany(h => h.comps).ToList();
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;

        // Below zero while untended.
        public float tendQuality = -1f;

        public bool TendableNow() => def.tendable && tendQuality < 0f;

        public void Tended(float quality, float maxQuality) => tendQuality = Math.Min(quality, maxQuality);

        public virtual void PostMake()
        {
        }

        public virtual void ExposeData()
        {
        }
    }

    public class HediffWithComps : Hediff
    {
        public readonly List<HediffComp> comps = new List<HediffComp>();

        public override void PostMake()
        {
            foreach (HediffCompProperties props in def.comps)
            {
                var comp = (HediffComp)Activator.CreateInstance(props.compClass);
                comp.props = props;
                comp.parent = this;
                comps.Add(comp);
            }
            comps.ForEach(c => c.CompPostMake());
        }

        public override void ExposeData() => comps.ForEach(c => c.CompExposeData());
    }

    public class Hediff_Injury : HediffWithComps
    {
        public bool permanent;

        public bool Bleeding => def.bleedRate > 0f && tendQuality < 0f;
    }

    public static class HediffUtility
    {
        public static bool IsPermanent(this Hediff hd) => (hd as Hediff_Injury)?.permanent == true;
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;

        public Pawn Pawn => parent.pawn;

        public virtual void CompPostMake()
        {
        }

        public virtual void CompExposeData()
        {
        }

        public virtual void CompPostTick(ref float severityAdjustment)
        {
        }

        public virtual void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit)
        {
        }

        public virtual void Notify_KilledPawn(Pawn victim, DamageInfo? dinfo)
        {
        }
    }
}

namespace RimWorld
{
    public static class HediffDefOf
    {
        public static HediffDef Cut = new HediffDef { defName = "Cut", hediffClass = typeof(Hediff_Injury), tendable = true, bleedRate = 1f };
    }
}
