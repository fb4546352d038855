/*
 * Fires alternate-ammo weapons through TryStartCastOn and reads the order of projectiles back as
 * the last letters of their def names. Arm equips a weapon to a pawn and takes its primary verb;
 * the second overload builds a bare ThingDef carrying the given ammo props and the alternate shoot
 * verb, so props can be tested apart from the shipped bow. Switching Scribe.mode around ExposeData
 * checks that the next slot is saved and loaded.
 */
using System.Linq;
using Valnevia.Weapons;
using Verse;
using Xunit;

public class WeaponTests
{
    // Fires at each target in turn: the slot letter of each projectile spawned, '-' for a failed shot.
    private static string Fire(Verb verb, params LocalTargetInfo[] targets) =>
        string.Concat(targets.Select(t => verb.TryStartCastOn(t) ? verb.Caster.Map.things.Last().def.defName.Last() : '-'));

    private static Verb Arm(Pawn shooter, ThingWithComps weapon)
    {
        shooter.equipment.AddEquipment(weapon);
        // The verb comes from the pawn's equipment, so its caster is that pawn and it fires from
        // the pawn's cell.
        return shooter.equipment.PrimaryVerb;
    }

    private static Verb Arm(Pawn shooter, Valnevia_CompProperties_AlternateAmmo props)
    {
        // No default projectile is set here; the tests expect the ammo props alone to choose each
        // shot's projectile.
        var def = new ThingDef { comps = { props }, verbs = { new VerbProperties { verbClass = typeof(Valnevia_Verb_Shoot_Alternate) } } };
        return Arm(shooter, (ThingWithComps)ThingMaker.MakeThing(def));
    }

    [Fact]
    public void ShippedBowAlternatesProjectilesSoundsAndMuzzles()
    {
        Map map = World.NewMap();
        Verb verb = Arm(World.Pawn(map, World.Colony, 2), World.Bow());
        Pawn target = World.Pawn(map, World.Raiders, 9);
        Assert.Equal("ABA", Fire(verb, target, target, target));
        // Log is cleared by NewMap, so the whole log must be exactly a sound then a muzzle
        // effecter per shot, both at the shooter's cell (2,0,5).
        Assert.Equal(new[] { "A", "B", "A" }.SelectMany(s => new[] { $"Sound Valnevia_Shot_Butterfly{s} at (2, 0, 5)", $"Effecter Valnevia_Muzzle_Butterfly{s} at (2, 0, 5)" }), Log.lines);
    }

    [Fact]
    public void FailedShotDoesNotAdvanceAndTheNextSlotSurvivesASave()
    {
        Map map = World.NewMap();
        Pawn shooter = World.Pawn(map, World.Colony, 2);
        Pawn target = World.Pawn(map, World.Raiders, 9);
        ThingWithComps bow = World.Bow();
        // The invalid target fails with '-' and the shot after it is still B.
        Assert.Equal("A-BA", Fire(Arm(shooter, bow), target, LocalTargetInfo.Invalid, target, target));
        Scribe.mode = LoadSaveMode.Saving;
        bow.ExposeData();
        ThingWithComps loaded = World.Bow();
        Scribe.mode = LoadSaveMode.LoadingVars;
        loaded.ExposeData();
        Scribe.mode = LoadSaveMode.Inactive;
        // A fresh bow that loaded the saved state resumes with B, not with A.
        Assert.Equal("BA", Fire(Arm(shooter, loaded), target, target));
    }

    [Fact]
    public void StartWithAFalseResetSequenceAndASingleProjectile()
    {
        Map map = World.NewMap();
        Pawn shooter = World.Pawn(map, World.Colony, 2);
        Pawn target = World.Pawn(map, World.Raiders, 9);
        ThingDef a = World.Def<ThingDef>("Valnevia_Bullet_ButterflyA");
        ThingDef b = World.Def<ThingDef>("Valnevia_Bullet_ButterflyB");
        Verb verb = Arm(shooter, new Valnevia_CompProperties_AlternateAmmo { projectileA = a, projectileB = b, startWithA = false });
        // With startWithA false the first shot is B.
        Assert.Equal("BA", Fire(verb, target, target));
        verb.EquipmentSource.GetComp<Valnevia_CompAlternateAmmo>().ResetSequence(true);
        // ResetSequence(true) makes the next shot A again.
        Assert.Equal("AB", Fire(verb, target, target));
        // With no projectileA every shot, the first included, uses B.
        Assert.Equal("BBB", Fire(Arm(shooter, new Valnevia_CompProperties_AlternateAmmo { projectileB = b }), target, target, target));
    }
}
