/*
 * Looks up three health-condition definitions by name on first use and keeps them in static
 * fields, so later reads skip the database search. Both checks read these properties and then test
 * a creature's health records; a definition that is not found makes its test false instead of
 * throwing.
 */
using RimWorld;
using Verse;

namespace Valnevia.ButterflyDrones
{
    public static class ValneviaDefs
    {
        // Cache HediffDefs
        private static HediffDef _live;
        private static HediffDef _dead;
        private static HediffDef _onKill;

        public static HediffDef LiveCtrl
        {
            get
            {
                // A failed lookup leaves the field null, so the name is searched again on every
                // read until it resolves.
                if (_live == null)
                    _live = DefDatabase<HediffDef>.GetNamedSilentFail("Valnevia_ButterflyDroneController_Live");
                return _live;
            }
        }

        public static HediffDef DeadCtrl
        {
            get
            {
                if (_dead == null)
                    _dead = DefDatabase<HediffDef>.GetNamedSilentFail("Valnevia_ButterflyDroneController_Dead");
                return _dead;
            }
        }

        public static HediffDef OnKillSpawner
        {
            get
            {
                if (_onKill == null)
                    _onKill = DefDatabase<HediffDef>.GetNamedSilentFail("Valnevia_OnKillButterflySpawner");
                return _onKill;
            }
        }

        public static bool IsButterflyDrone(Pawn p)
        {
            // A null creature, health tracker or condition set returns false.
            if (p?.health?.hediffSet == null) return false;
            var hs = p.health.hediffSet;
            // The live condition is tested first, and the dead one only when it is absent, so a
            // drone counts whether alive or dead.
            if (LiveCtrl != null && hs.HasHediff(LiveCtrl)) return true;
            return DeadCtrl != null && hs.HasHediff(DeadCtrl);
        }

        public static bool KillerHasOnKillSpawner(Pawn killer)
        {
            if (killer?.health?.hediffSet == null) return false;
            // If the spawner definition was not found, this returns false for every killer.
            return OnKillSpawner != null && killer.health.hediffSet.HasHediff(OnKillSpawner);
        }
    }
}
