/*
 * Alternates a weapon's shots between two configured projectile types, each with an optional sound
 * and muzzle effect. The comp holds which slot fires next and saves it with the game. The verb
 * asks the comp for the current slot when its projectile is read and stores that slot's sound and
 * muzzle for the shot. After a successful shot it plays them and tells the comp to switch slots.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace Valnevia.Weapons
{
    public class Valnevia_CompProperties_AlternateAmmo : CompProperties
    {
        public ThingDef projectileA;
        public ThingDef projectileB;

        public SoundDef soundA;
        public SoundDef soundB;

        public EffecterDef muzzleA;
        public EffecterDef muzzleB;

        public bool startWithA = true;

        public Valnevia_CompProperties_AlternateAmmo()
        {
            // Setting the comp class here lets a def list only these properties and still get the
            // alternating comp attached.
            compClass = typeof(Valnevia_CompAlternateAmmo);
        }
    }

    public class Valnevia_CompAlternateAmmo : ThingComp
    {
        /// <summary>
        /// True when slot A should fire next; it flips only through Notify_ShotFired or
        /// ResetSequence.
        /// </summary>
        private bool nextIsA;

        public Valnevia_CompProperties_AlternateAmmo Props => (Valnevia_CompProperties_AlternateAmmo)props;

        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            // With no properties this falls back to starting at A.
            nextIsA = Props?.startWithA ?? true;
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            // Saves without this key load as true, so they start at slot A.
            Scribe_Values.Look(ref nextIsA, "Valnevia_nextIsA", true);
        }

        /// <summary>
        /// Reads the current slot without advancing it, so it can be called many times per shot; it
        /// returns false only when neither projectile is set.
        /// </summary>
        public bool TryGetCurrent(out ThingDef projectile, out SoundDef sound, out EffecterDef muzzle)
        {
            projectile = null;
            sound = null;
            muzzle = null;

            var p = Props;
            if (p == null)
                return false;

            bool hasA = p.projectileA != null;
            bool hasB = p.projectileB != null;

            if (!hasA && !hasB)
                return false;

            
            if (nextIsA && hasA)
            {
                projectile = p.projectileA;
                sound = p.soundA;
                muzzle = p.muzzleA;
            }
            else if (!nextIsA && hasB)
            {
                projectile = p.projectileB;
                sound = p.soundB;
                muzzle = p.muzzleB;
            }
            else
            {
                if (hasA)
                {
                    projectile = p.projectileA;
                    sound = p.soundA;
                    muzzle = p.muzzleA;
                }
                else
                {
                    projectile = p.projectileB;
                    sound = p.soundB;
                    muzzle = p.muzzleB;
                }
            }

            return true;
        }

        /// <summary>
        /// Flips even when only one slot is set, which is harmless because of the fallback above.
        /// </summary>
        public void Notify_ShotFired()
        {
            nextIsA = !nextIsA;
        }

        public void ResetSequence(bool startWithA)
        {
            nextIsA = startWithA;
        }
    }

    public class Valnevia_Verb_Shoot_Alternate : Verb_Shoot
    {
        private Valnevia_CompAlternateAmmo _cachedComp;
        private EffecterDef _muzzleThisShot;
        private SoundDef _soundThisShot;

        /// <summary>
        /// A null result is not cached, so the lookup retries until the equipment source exists.
        /// </summary>
        private Valnevia_CompAlternateAmmo Comp =>
            _cachedComp ?? (_cachedComp = EquipmentSource?.GetComp<Valnevia_CompAlternateAmmo>());

        /// <summary>
        /// This getter also records the slot's sound and muzzle for TryCastShot, which uses them
        /// only if this ran during the base shot.
        /// </summary>
        public override ThingDef Projectile
        {
            get
            {
                var comp = Comp;
                if (comp != null &&
                    comp.TryGetCurrent(out ThingDef projectile, out SoundDef sound, out EffecterDef muzzle) &&
                    projectile != null)
                {
                    _soundThisShot = sound;
                    _muzzleThisShot = muzzle;
                    return projectile;
                }
                return base.Projectile;
            }
        }

        protected override bool TryCastShot()
        {
            // The base shot runs first so the getter above can fill the sound and muzzle fields.
            bool success = base.TryCastShot();

            if (success)
            {
                var map = Caster?.Map;
                if (map != null)
                {
                    if (_soundThisShot != null)
                    {
                        _soundThisShot.PlayOneShot(SoundInfo.InMap(new TargetInfo(Caster.Position, map, false)));
                    }

                    if (_muzzleThisShot != null)
                    {
                        try
                        {
                            var effecter = _muzzleThisShot.Spawn();
                            if (effecter != null)
                            {
                                effecter.Trigger(Caster, currentTarget.ToTargetInfo(map));
                                effecter.Cleanup();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Warning("[Valnevia] AlternateAmmo: muzzle effect failed: " + ex);
                        }
                    }
                }

                // Only a successful shot advances the sequence.
                Comp?.Notify_ShotFired();
            }

            // Clearing after every attempt keeps a previous shot's sound or muzzle from replaying.
            _soundThisShot = null;
            _muzzleThisShot = null;

            return success;
        }
    }
}
