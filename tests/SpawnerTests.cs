/*
 * Checks the hediffs that spawn drone pawns: the on-kill spawner a bearer gains from the bow, the
 * death spawner on live drones, and a death spawner comp built by hand. Each test places its own
 * pawns first and then reads back only the pawns added after them. Killed pawns stay in
 * map.things, so the count skipped is every pawn placed before the kill.
 */
using System;
using System.Linq;
using Valnevia.ButterflyDrones;
using Verse;
using Xunit;
using static World;

public class SpawnerTests
{
    private const string Spawner = "Valnevia_OnKillButterflySpawner";

    /// <summary>
    /// Assumes map.things keeps spawn order, so skipping the first before entries leaves only the
    /// pawns a kill spawned.
    /// </summary>
    private static Pawn[] NewPawns(Map map, int before) => map.things.Skip(before).OfType<Pawn>().ToArray();

    [Fact]
    public void EquippingTheBowGivesTheSpawnerOnceAndUnequippingRemovesIt()
    {
        Pawn colonist = World.Pawn(World.NewMap(), World.Colony, 2);
        ThingWithComps bow = World.Bow();
        colonist.equipment.AddEquipment(bow);
        // Equipping the same bow twice must still leave exactly one spawner hediff.
        colonist.equipment.AddEquipment(bow);
        Assert.Single(colonist.health.hediffSet.hediffs, h => h.def.defName == Spawner);
        colonist.equipment.Remove(bow);
        // Removing the bow clears the spawner, leaving no hediff at all.
        Assert.Empty(colonist.health.hediffSet.hediffs);
    }

    [Fact]
    public void BearersKillSpawnsLiveDronesOfItsFactionNearTheBody()
    {
        Map map = World.NewMap();
        Pawn bearer = World.Pawn(map, World.Colony, 2, Spawner);
        Pawn enemy = World.Pawn(map, World.Raiders, 20);
        enemy.Kill(new DamageInfo(10f, bearer));
        Pawn[] drones = NewPawns(map, 2);
        // A body at (20,0,5) yields two or three drones, each within two cells of it, of the
        // bearer's faction and carrying only the live controller.
        Assert.InRange(drones.Length, 2, 3);
        Assert.All(drones, d => Assert.True(d.Faction == World.Colony && ValneviaDefs.LiveCtrl == d.health.hediffSet.hediffs.Single().def
            && Math.Abs(d.Position.x - 20) <= 2 && Math.Abs(d.Position.z - 5) <= 2));
    }

    [Fact]
    public void LiveDroneKilledByAnotherLeavesADeadDroneOfItsFaction()
    {
        Map map = World.NewMap();
        Pawn drone = World.Pawn(map, World.Colony, 10, Live);
        drone.Kill(new DamageInfo(10f, World.Pawn(map, World.Raiders, 20)));
        Pawn dead = NewPawns(map, 2).Single();
        // The dead drone takes the dying drone's faction, not that of the raider who killed it,
        // and lands within one cell of (10,0,5).
        Assert.True(dead.Faction == World.Colony && ValneviaDefs.DeadCtrl == dead.health.hediffSet.hediffs.Single().def);
        Assert.True(Math.Abs(dead.Position.x - 10) <= 1 && Math.Abs(dead.Position.z - 5) <= 1);
    }

    [Fact]
    public void BearerKillingDronesSpawnsNothing()
    {
        Map map = World.NewMap();
        Pawn bearer = World.Pawn(map, World.Colony, 2, Spawner);
        // A dead drone has no death spawner, so only the on-kill rule is at work; a live drone's
        // own death spawner is skipped because its killer bears the on-kill spawner.
        World.Pawn(map, World.Raiders, 10, Dead).Kill(new DamageInfo(10f, bearer));
        World.Pawn(map, World.Raiders, 20, Live).Kill(new DamageInfo(10f, bearer));
        // Three pawns were placed before the kills, so any pawn past them would be a spawn.
        Assert.Empty(NewPawns(map, 3));
    }

    [Fact]
    public void DeathSpawnerTakesTheKillersFactionSpawnsOneForACountOfZeroAndNothingWithoutAMap()
    {
        Map map = World.NewMap();
        // A count range of 0 to 0 is expected to spawn one pawn, not none.
        var entry = new HediffCompProperties_SpawnPawnsOnDeath.SpawnEntry { pawnKind = World.Def<PawnKindDef>("Valnevia_ButterflyDrone"), count = new IntRange(0, 0) };
        var def = new HediffDef { comps = { new HediffCompProperties_SpawnPawnsOnDeath { entries = { entry } } } };
        Pawn killer = World.Pawn(map, World.Colony, 2);
        Pawn victim = World.Pawn(map, World.Raiders, 20);
        victim.health.AddHediff(def);
        victim.Kill(new DamageInfo(10f, killer));
        // The victim is a raider, yet the spawn is expected to join the killer's faction.
        Assert.Equal(World.Colony, NewPawns(map, 2).Single().Faction);
        Pawn unspawned = World.Pawn(null, World.Raiders, 0);
        unspawned.health.AddHediff(def);
        unspawned.Kill(new DamageInfo(10f, killer));
        // Three things are killer, victim and the one spawn; the unspawned victim has no map, so
        // it adds nothing.
        Assert.Equal(3, map.things.Count);
    }
}
