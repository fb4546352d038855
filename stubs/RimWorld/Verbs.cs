// Stands in for the game: verbs and their targets, and the sounds, effecters and text motes
// that a shot or a tend shows. Nothing is heard or drawn here: each writes a line through Log.
using UnityEngine;

namespace Verse
{
    public struct TargetInfo
    {
        public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false)
        {
            Cell = cell;
            Map = map;
        }

        public IntVec3 Cell { get; }

        public Map Map { get; }

        public static implicit operator TargetInfo(Thing thing) => new TargetInfo(thing.Position, thing.Map);
    }

    public struct LocalTargetInfo
    {
        public static readonly LocalTargetInfo Invalid = new LocalTargetInfo(IntVec3.Invalid);

        public LocalTargetInfo(IntVec3 cell)
        {
            Cell = cell;
        }

        public IntVec3 Cell { get; }

        public bool IsValid => Cell.IsValid;

        public TargetInfo ToTargetInfo(Map map) => new TargetInfo(Cell, map);

        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing.Position);
    }

    public abstract class Verb
    {
        public VerbProperties verbProps;
        public Thing caster;
        public ThingWithComps EquipmentSource;
        public LocalTargetInfo currentTarget;

        public Thing Caster => caster;

        // Shoots at once: there is no warmup or burst here.
        public bool TryStartCastOn(LocalTargetInfo castTarg)
        {
            currentTarget = castTarg;
            return TryCastShot();
        }

        protected abstract bool TryCastShot();
    }

    public class Verb_Shoot : Verb
    {
        public virtual ThingDef Projectile => verbProps.defaultProjectile;

        // Spawns the projectile at the target's cell; with no target, map or projectile it fails.
        protected override bool TryCastShot()
        {
            Map map = caster.Map;
            if (!currentTarget.IsValid || map == null) return false;
            ThingDef projectile = Projectile;
            if (projectile == null) return false;
            GenSpawn.Spawn(ThingMaker.MakeThing(projectile), currentTarget.Cell, map);
            return true;
        }
    }

    public class Effecter
    {
        private readonly EffecterDef def;

        public Effecter(EffecterDef def)
        {
            this.def = def;
        }

        public void Trigger(TargetInfo A, TargetInfo B) => Log.Message($"Effecter {def} at {A.Cell}");

        public void Cleanup()
        {
        }
    }

    public static class MoteMaker
    {
        public static void ThrowText(Vector3 loc, Map map, string text, float timeBeforeStartFadeout = -1f) => Log.Message($"Text \"{text}\" at {loc}");
    }
}

namespace Verse.Sound
{
    public struct SoundInfo
    {
        public TargetInfo Maker { get; private set; }

        public static SoundInfo InMap(TargetInfo maker) => new SoundInfo { Maker = maker };
    }

    public static class SoundStarter
    {
        public static void PlayOneShot(this SoundDef soundDef, SoundInfo info) => Log.Message($"Sound {soundDef} at {info.Maker.Cell}");
    }
}
