/*
 * Adds a configured hediff to the pawn who equips the item and removes it when the item is
 * unequipped. The properties class registers this comp as its class, so a def only needs to supply
 * hediffDef. Both hooks return early when the pawn has no health set or no hediff is configured.
 */
using RimWorld;
using Verse;

namespace Valnevia.ButterflyDrones
{
    public class CompGiveHediffWhileEquipped : ThingComp
    {
        public CompProperties_GiveHediffWhileEquipped Props => (CompProperties_GiveHediffWhileEquipped)props;

        public override void Notify_Equipped(Pawn pawn)
        {
            base.Notify_Equipped(pawn);
            if (pawn?.health?.hediffSet == null || Props?.hediffDef == null) return;
            // If any hediff of this def is already present, nothing is added, so repeated equips
            // never stack it.
            if (pawn.health.hediffSet.HasHediff(Props.hediffDef)) return;
            pawn.health.AddHediff(Props.hediffDef);
        }

        public override void Notify_Unequipped(Pawn pawn)
        {
            base.Notify_Unequipped(pawn);
            if (pawn?.health?.hediffSet == null || Props?.hediffDef == null) return;
            var hediff = pawn.health.hediffSet.GetFirstHediffOfDef(Props.hediffDef);
            if (hediff != null) pawn.health.RemoveHediff(hediff);
        }
    }

    public class CompProperties_GiveHediffWhileEquipped : CompProperties
    {
        public HediffDef hediffDef;

        public CompProperties_GiveHediffWhileEquipped()
        {
            compClass = typeof(CompGiveHediffWhileEquipped);
        }
    }
}
