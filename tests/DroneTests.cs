using System.Linq;
using Verse;
using Xunit;
using static World;

public class DroneTests
{

    /// <summary>
    /// Calls DoSingleTick once per tick, so anything that acts on a tick boundary sees every tick;
    /// zero or a negative count does nothing.
    /// </summary>
    private static void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++)
            Find.TickManager.DoSingleTick();
    }

    /// <summary>
    /// Looks the def up by name on each call, so the name must be a shipped def for the check to
    /// mean anything.
    /// </summary>
    private static bool Has(Pawn pawn, string hediff) => pawn.health.hediffSet.HasHediff(World.Def<HediffDef>(hediff));

    [Fact]
    public void LiveDroneTendsAHurtAllyAtHalfQualityAndVanishes()
    {
        // The ally at (5,0,5) and the drone at (8,0,5) stand three cells apart.
        Map map = World.NewMap();
        Pawn ally = World.Pawn(map, World.Colony, 5);
        ally.TakeDamage(new DamageInfo(5f));
        Pawn drone = World.Pawn(map, World.Colony, 8, Live);
        Tick(60);
        // Single also checks that the 5 damage made exactly one hediff on the ally.
        Assert.Equal(0.5f, ally.health.hediffSet.hediffs.Single().tendQuality);
        Assert.False(drone.Spawned);
        // The text is logged at the drone's cell, not the ally's, and MoteMaker prints the Vector3
        // it is given, hence the decimals.
        Assert.Contains("Text \"Tend 50%\" at (8.0, 0.0, 5.0)", Log.lines);
    }

    [Fact]
    public void DroneIsDestroyedWhenItsLifetimeEnds()
    {
        Pawn drone = World.Pawn(World.NewMap(), World.Colony, 8, Live);
        // 9999 ticks leave the drone spawned and the 10000th removes it, which pins the lifetime
        // to the exact tick.
        Tick(9999);
        Assert.True(drone.Spawned);
        Tick(1);
        Assert.False(drone.Spawned);
    }

    [Fact]
    public void BleedingInjuryIsTendedFirst()
    {
        Map map = World.NewMap();
        Pawn ally = World.Pawn(map, World.Colony, 5);
        // Among many bruises a random pick would seldom be the one cut.
        var bruise = new HediffDef { hediffClass = typeof(Hediff_Injury), tendable = true };
        for (int i = 0; i < 20; i++)
            ally.health.AddHediff(bruise);
        ally.TakeDamage(new DamageInfo(5f));
        World.Pawn(map, World.Colony, 8, Live);
        Tick(60);
        // Only hediffs no longer tendable were tended; a list holding just the cut shows that none
        // of the twenty bruises was chosen first.
        Assert.Equal(new[] { "Cut" }, ally.health.hediffSet.hediffs.Where(h => !h.TendableNow()).Select(h => h.def.defName));
    }

    [Fact]
    public void NoTendForAnotherFactionOrBeyondTheRadius()
    {
        // Size 40 lets the far ally stand at x=29, 21 cells from the drone at x=8, while the
        // raider at x=9 is adjacent but of another faction.
        Map map = World.NewMap(40);
        Pawn raider = World.Pawn(map, World.Raiders, 9);
        Pawn farAlly = World.Pawn(map, World.Colony, 29);
        raider.TakeDamage(new DamageInfo(5f));
        farAlly.TakeDamage(new DamageInfo(5f));
        Pawn drone = World.Pawn(map, World.Colony, 8, Live);
        Tick(60);
        // The first test shows a tend unspawns the drone, so a still spawned drone means no tend
        // happened.
        Assert.True(drone.Spawned && raider.health.hediffSet.hediffs[0].TendableNow() && farAlly.health.hediffSet.hediffs[0].TendableNow());
    }

    [Fact]
    public void LifetimeCountsFromTheSavedSpawnTick()
    {
        Map map = World.NewMap();
        Find.TickManager.TicksGame = 500;
        // The saved controller records tick 500 as its start.
        Hediff saved = World.Pawn(map, World.Colony, 2, Dead).health.hediffSet.hediffs[0];
        Scribe.mode = LoadSaveMode.Saving;
        saved.ExposeData();
        Find.TickManager.TicksGame = 5000;
        Pawn drone = World.Pawn(map, World.Colony, 8, Dead);
        Scribe.mode = LoadSaveMode.LoadingVars;
        // Loading it into a drone spawned at 5000 brings its start back to 500.
        drone.health.hediffSet.hediffs[0].ExposeData();
        Scribe.mode = LoadSaveMode.Inactive;
        // The next tick reaches 10500, 10000 ticks after 500, so the drone goes; counted from 5000
        // it would still stand.
        Find.TickManager.TicksGame = 10499;
        Tick(1);
        Assert.False(drone.Spawned);
    }

    [Fact]
    public void DroneHitsGiveTheirEffects()
    {
        Map map = World.NewMap();
        Pawn victim = World.Pawn(map, World.Raiders, 5);
        // A hit whose instigator carries the dead controller gives the effect hediff and the
        // terror memory.
        victim.TakeDamage(new DamageInfo(3f, World.Pawn(map, World.Colony, 6, Dead)));
        Assert.True(Has(victim, "Valnevia_DeadButterfly_Effect"));
        Assert.Equal("Valnevia_DeadButterfly_Terror", victim.needs.mood.thoughts.memories.Memories.Single().defName);
        Pawn healed = World.Pawn(map, World.Raiders, 7);
        healed.TakeDamage(new DamageInfo(3f, World.Pawn(map, World.Colony, 8, Live)));
        Assert.True(Has(healed, "Valnevia_LiveButterfly_Effect"));
    }

    [Fact]
    public void BothControllersGiveOnlyTheDeadEffectAndNoneWithoutAPawnOrAMood()
    {
        Map map = World.NewMap();
        Pawn victim = World.Pawn(map, World.Raiders, 5);
        // With no needs the victim has no mood, yet the effect hediff is still expected.
        victim.needs = null;
        victim.TakeDamage(new DamageInfo(3f, World.Pawn(map, World.Colony, 6, Live, Dead)));
        Assert.True(Has(victim, "Valnevia_DeadButterfly_Effect") && !Has(victim, "Valnevia_LiveButterfly_Effect"));
        Pawn other = World.Pawn(map, World.Raiders, 7);
        other.TakeDamage(new DamageInfo(3f, World.Bow()));
        other.TakeDamage(new DamageInfo(3f));
        // Each hit adds one injury, so two hediffs mean neither the bow as instigator nor a
        // missing one added an effect.
        Assert.Equal(2, other.health.hediffSet.hediffs.Count);
    }
}
