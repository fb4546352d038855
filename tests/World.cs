// Loads the shipped mod once through the stand-in as the game does (defs, then startup, which
// applies the Harmony patch), and lays a fresh map for each test. The game's state is static, so
// the tests run one at a time.
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Valnevia.ButterflyDrones;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's state is static and shared, so each helper here either resets it or builds on the
/// current map.
/// </summary>
public static class World
{
    public const string Live = "Valnevia_ButterflyDroneController_Live";
    public const string Dead = "Valnevia_ButterflyDroneController_Dead";
    public static readonly Faction Colony = new Faction { name = "Colony" };
    public static readonly Faction Raiders = new Faction { name = "Raiders" };

    /// <summary>
    /// The static constructor runs before any World member is first used, so every test sees the
    /// loaded defs and the applied patch.
    /// </summary>
    static World()
    {
        // The mod's root is taken as four levels up from the test output directory.
        LoadedModManager.LoadMod(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
    }

    /// <summary>
    /// Clears the maps, tick manager and log that an earlier test left, since all of them are
    /// static.
    /// </summary>
    public static Map NewMap(int size = 30)
    {
        Find.Maps.Clear();
        Find.TickManager = new TickManager();
        Log.lines.Clear();
        var map = new Map(size);
        Find.Maps.Add(map);
        return map;
    }

    /// <summary>
    /// Looks the def up by name without throwing when it is missing.
    /// </summary>
    public static T Def<T>(string defName) where T : Def => DefDatabase<T>.GetNamedSilentFail(defName);

    /// <summary>
    /// Every pawn is of the drone kind; ShippedDefsLoadAndMarkDrones shows the hediffs passed
    /// decide whether it counts as a drone. With a null map the pawn stays unspawned but still gets
    /// its hediffs.
    /// </summary>
    public static Pawn Pawn(Map map, Faction faction, int x, params string[] hediffs)
    {
        Pawn pawn = PawnGenerator.GeneratePawn(Def<PawnKindDef>("Valnevia_ButterflyDrone"), faction);
        // The pawn is spawned before its hediffs are added.
        if (map != null)
            GenSpawn.Spawn(pawn, new IntVec3(x, 0, 5), map);
        foreach (string hediff in hediffs)
            pawn.health.AddHediff(Def<HediffDef>(hediff));
        return pawn;
    }

    public static ThingWithComps Bow() => (ThingWithComps)ThingMaker.MakeThing(Def<ThingDef>("Valnevia_ButterflyBow"));
}

public class StartupTests
{
    [Fact]
    public void ShippedDefsLoadAndMarkDrones()
    {
        World.NewMap();
        Assert.Equal("Valnevia_ButterflyDroneController_Live", ValneviaDefs.LiveCtrl?.defName);
        Assert.Equal("Valnevia_ButterflyDroneController_Dead", ValneviaDefs.DeadCtrl?.defName);
        Assert.Equal("Valnevia_OnKillButterflySpawner", ValneviaDefs.OnKillSpawner?.defName);
        // Pawns with no map or faction are enough here, since only the controller hediff is
        // expected to mark a drone.
        Assert.True(ValneviaDefs.IsButterflyDrone(World.Pawn(null, null, 0, "Valnevia_ButterflyDroneController_Live")));
        Assert.True(ValneviaDefs.IsButterflyDrone(World.Pawn(null, null, 0, "Valnevia_ButterflyDroneController_Dead")));
        // An effect hediff alone must not mark a pawn as a drone.
        Assert.False(ValneviaDefs.IsButterflyDrone(World.Pawn(null, null, 0, "Valnevia_LiveButterfly_Effect")));
    }
}
