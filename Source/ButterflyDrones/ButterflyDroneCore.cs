/*
 * Gives each drone pawn a lifetime counted from when its controller comp is created, and destroys
 * the pawn once that lifetime has passed. Live drones also check once a second for a nearby pawn
 * of their own faction with something tendable, tend one condition at half quality and then
 * vanish. A Harmony postfix registered at startup runs after damage is applied to any pawn. When
 * the attacker carries the dead or live controller hediff, it adds the matching effect to the
 * damaged pawn. Every def is looked up by name without error, so a missing def just skips its
 * effect.
 */
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace Valnevia.ButterflyDrones
{
    public class HediffComp_ButterflyDroneController : HediffComp
    {
        /// <summary>
        /// Game tick when the comp was made. It is saved, so the lifetime keeps counting across
        /// reloads.
        /// </summary>
        private int spawnTick;
        public HediffCompProperties_ButterflyDroneController Props => (HediffCompProperties_ButterflyDroneController)props;
        public override void CompPostMake()
        {
            base.CompPostMake();
            this.spawnTick = Find.TickManager.TicksGame;
        }
        public override void CompExposeData()
        {
            base.CompExposeData();
            // A save without this key loads 0, so the drone's age becomes the whole game tick
            // count and it is likely destroyed on its first spawned tick.
            Scribe_Values.Look(ref spawnTick, "Valnevia_spawnTick", 0);
        }
        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            Pawn pawn = Pawn;
            // Unspawned pawns neither age out nor heal here.
            if (pawn == null || !pawn.Spawned)
                return;

            // With spawnTick 500 and lifetimeTicks 10000, the pawn is destroyed on the first
            // spawned tick at or after 10500.
            if (Find.TickManager.TicksGame - spawnTick >= Mathf.RoundToInt(Props.lifetimeTicks))
            {
                pawn.Destroy(DestroyMode.Vanish);
                return;
            }

            if (!Props.isLiveDrone)
                return;
            // The gate uses the global tick count, so checks fall every 60 game ticks whatever the
            // spawn time.
            if (Find.TickManager.TicksGame % 60 != 0)
                return;

            Pawn target = FindInjuredAlly(pawn, Props.healSearchRadius);
            if (target == null)
                return;
            // The drone vanishes only after a successful tend; otherwise it keeps searching until
            // its lifetime ends.
            if (TryTendOne(target))
            {
                MoteMaker.ThrowText(pawn.Position.ToVector3(), pawn.Map, "Tend 50%", 1.9f);
                pawn.Destroy(DestroyMode.Vanish);
            }
        }
        /// <summary>
        /// Returns the first matching pawn in the order GenRadial yields them. A drone with no
        /// faction never finds anyone.
        /// </summary>
        private Pawn FindInjuredAlly(Pawn self, float radius)
        {
            Map map = self.Map;
            if (map == null)
                return null;
            foreach (Thing thing in GenRadial.RadialDistinctThingsAround(self.Position, map, radius, true))
            {
                if (!(thing is Pawn pawn) || pawn == self)
                    continue;
                if (pawn.Dead)
                    continue;
                if (self.Faction == null || pawn.Faction != self.Faction)
                    continue;
                // Any tendable hediff counts, not only injuries, which matches the generic
                // fallback in TryTendOne.
                if (pawn.health.hediffSet.hediffs.Any(h => h.TendableNow()))
                    return pawn;
            }
            return null;
        }
        private bool TryTendOne(Pawn patient)
        {
            var hediffs = patient.health.hediffSet.hediffs;
            // Tiers, each picked at random within itself: first a bleeding non-permanent injury,
            // then any non-permanent injury, then any tendable hediff.
            Hediff_Injury tendable = hediffs.OfType<Hediff_Injury>().Where(h => h.TendableNow() && !h.IsPermanent() && h.Bleeding).InRandomOrder().FirstOrDefault();
            if (tendable == null)
                tendable = hediffs.OfType<Hediff_Injury>().Where(h => h.TendableNow() && !h.IsPermanent()).InRandomOrder().FirstOrDefault();
            Hediff generic = null;
            if (tendable == null)
                generic = hediffs.Where(h => h.TendableNow()).InRandomOrder().FirstOrDefault();

            if (tendable != null)
            {
                // Both the tend quality and its cap are 0.5.
                tendable.Tended(0.5f, 0.5f);
                return true;
            }
            if (generic != null)
            {
                generic.Tended(0.5f, 0.5f);
                return true;
            }
            // Reached only when nothing on the patient is tendable now.
            return false;
        }
    }

    public class HediffCompProperties_ButterflyDroneController : HediffCompProperties
    {
        /// <summary>
        /// These defaults apply unless the hediff def's XML overrides them.
        /// </summary>
        public bool isLiveDrone = false;
        public float healSearchRadius = 20f;
        public float lifetimeTicks = 10000f;
        public HediffCompProperties_ButterflyDroneController()
        {
            this.compClass = typeof(HediffComp_ButterflyDroneController);
        }
    }

    [StaticConstructorOnStartup]
    public static class ModInit
    {
        static ModInit()
        {
            var harmony = new Harmony("Valnevia.ButterflyDrones");
            // Applies every HarmonyPatch class in this assembly once, when the game starts.
            harmony.PatchAll();
        }
    }

    [HarmonyPatch(typeof(Pawn_HealthTracker), "PostApplyDamage")]
    public static class Patch_Pawn_HealthTracker_PostApplyDamage
    {
        public static void Postfix(Pawn_HealthTracker __instance, DamageInfo dinfo, float totalDamageDealt)
        {
            Pawn victim = null;
            // Several member names are tried in turn, so the postfix resolves the damaged pawn
            // whichever of them exists.
            var field = AccessTools.Field(typeof(Pawn_HealthTracker), "pawn") ?? AccessTools.Field(typeof(Pawn_HealthTracker), "pawnInt") ?? AccessTools.Field(typeof(Pawn_HealthTracker), "m_Pawn");
            if (field != null)
                victim = (Pawn)field.GetValue(__instance);

            if (victim == null)
            {
                var prop = AccessTools.Property(typeof(Pawn_HealthTracker), "Pawn") ?? AccessTools.Property(typeof(Pawn_HealthTracker), "ParentPawn");
                if (prop != null)
                    victim = (Pawn)prop.GetValue(__instance);
            }
            if (victim == null)
                return;

            // Only damage with a pawn as instigator has an effect.
            Pawn instigator = dinfo.Instigator as Pawn;
            if (instigator == null)
                return;
            if (instigator.health?.hediffSet == null)
                return;

            HediffDef deadDef = DefDatabase<HediffDef>.GetNamedSilentFail("Valnevia_ButterflyDroneController_Dead");
            HediffDef liveDef = DefDatabase<HediffDef>.GetNamedSilentFail("Valnevia_ButterflyDroneController_Live");

            // The dead controller is checked first, so an attacker carrying both hediffs applies
            // only the harmful effect.
            if (deadDef != null && instigator.health.hediffSet.HasHediff(deadDef))
            {
                ApplyDeadButterflyEffect(victim);
                return;
            }

            if (liveDef != null && instigator.health.hediffSet.HasHediff(liveDef))
            {
                ApplyLiveButterflyEffect(victim);
            }
        }

        private static void ApplyDeadButterflyEffect(Pawn victim)
        {
            HediffDef bleedEffect = DefDatabase<HediffDef>.GetNamedSilentFail("Valnevia_DeadButterfly_Effect");
            if (bleedEffect != null)
                victim.health.AddHediff(bleedEffect);
            ThoughtDef terror = DefDatabase<ThoughtDef>.GetNamedSilentFail("Valnevia_DeadButterfly_Terror");
            // The null-conditional chain skips the memory for pawns that lack mood needs.
            victim.needs?.mood?.thoughts?.memories?.TryGainMemory(terror);
        }

        private static void ApplyLiveButterflyEffect(Pawn victim)
        {
            HediffDef regen = DefDatabase<HediffDef>.GetNamedSilentFail("Valnevia_LiveButterfly_Effect");
            if (regen != null)
                victim.health.AddHediff(regen);
        }
    }
}
