// The start: plays the game's part and no more. It loads the mod from the repo's root through the
// stand-in (manifest, assembly, defs, startup), makes a small map with pawns of two factions, and
// runs each of the mod's jobs there, printing what happens.
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

// The four ".." steps climb from the program's output folder to the folder where LoadMod reads
// About/About.xml, Assemblies and Defs, and the mod's startup classes run at the end of that call.
LoadedModManager.LoadMod(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
var map = new Map(30);
// DoSingleTick ticks only the pawns on maps in Find.Maps, so without this the pawns on this map
// would never tick.
Find.Maps.Add(map);
var colony = new Faction { name = "Colony" };
var raiders = new Faction { name = "Raiders" };
var human = new PawnKindDef { defName = "Human" };
// Every pawn stands on row z = 15 of the 30-by-30 map, so x alone sets how far apart they are.
Pawn Add(Faction faction, int x) => (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(human, faction), new IntVec3(x, 0, 15), map);
// Kill leaves a dead drone in map.things, so this returns dead drones too, and counts of living
// ones must filter on Dead.
Pawn[] Drones() => map.things.OfType<Pawn>().Where(p => p.kindDef.defName == "Valnevia_ButterflyDrone").ToArray();
void Show(string what, Pawn pawn) => Console.WriteLine($"{what}: {pawn}, hediffs: {string.Join(", ", pawn.health.hediffSet.hediffs.Select(h => h.def))}");

Pawn colonist = Add(colony, 5);
Pawn ally = Add(colony, 8);
Pawn raider = Add(raiders, 20);
Pawn enemy = Add(raiders, 25);
Console.WriteLine($"Map {map.Size.x}x{map.Size.z}: {string.Join("; ", map.things)}");

Console.WriteLine("\n1. The alternating weapon");
var bow = (ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamedSilentFail("Valnevia_ButterflyBow"));
colonist.equipment.AddEquipment(bow);
for (int shot = 1; shot <= 3; shot++)
{
    bool fired = colonist.equipment.PrimaryVerb.TryStartCastOn(enemy);
    Console.WriteLine($"Shot {shot}: fired {fired}, projectile {map.things.Last().def}");
}
Console.WriteLine($"Shot with no target: fired {colonist.equipment.PrimaryVerb.TryStartCastOn(LocalTargetInfo.Invalid)}");

Console.WriteLine("\n2. The equipped item's hediff");
Show("The colonist holding the bow", colonist);

Console.WriteLine("\n3. Spawn on kill");
// The colonist is the instigator, so after the enemy's own hediff comps hear of its death, the
// colonist's comps get Notify_KilledPawn with the enemy at (25, 0, 15) as victim.
enemy.Kill(new DamageInfo(10f, colonist));
foreach (Pawn drone in Drones())
    Show("Drone near the body", drone);

Console.WriteLine("\n4. Spawn on death");
// Step 3 must have made at least two drones, or drones[1] below throws.
Pawn[] drones = Drones();
drones[0].Kill(new DamageInfo(10f, raider));
Pawn deadDrone = Drones().Last();
Show("The raider's kill left", deadDrone);
// Drones() counts dead drones as well, so the difference below is only the drones that the next
// kill adds.
int before = Drones().Length;
drones[1].Kill(new DamageInfo(10f, colonist));
Console.WriteLine($"The bearer's kill of a drone: {Drones().Length - before} new drones");

Console.WriteLine("\n5. Damage effects");
raider.TakeDamage(new DamageInfo(3f, deadDrone));
Show("The raider hit by the dead drone", raider);
Console.WriteLine($"Its memories: {string.Join(", ", raider.needs.mood.thoughts.memories.Memories)}");
// A fresh raider killed by the colonist gives a new kill, so that Drones().Last() can pick up a
// drone added afterwards that nothing has killed.
Add(raiders, 25).Kill(new DamageInfo(10f, colonist));
Pawn liveDrone = Drones().Last();
Pawn hit = Add(raiders, 26);
hit.TakeDamage(new DamageInfo(3f, liveDrone));
Show("A raider hit by a live drone", hit);

Console.WriteLine("\n6. Drones tend and age out");
ally.TakeDamage(new DamageInfo(5f));
Show("The hurt ally", ally);
for (int tick = 0; tick < 60; tick++)
    Find.TickManager.DoSingleTick();
// The ally had no hediffs before its hit, so hediffs[0] is that cut, and a tendQuality of -1 means
// it was never tended.
Console.WriteLine($"The ally's cut tended at {ally.health.hediffSet.hediffs[0].tendQuality}; living drones left: {Drones().Count(d => !d.Dead)}");
// This loop ends only once every drone is dead, so it never ends if some drone stays alive.
while (Drones().Any(d => !d.Dead))
    Find.TickManager.DoSingleTick();
Console.WriteLine($"At tick {Find.TickManager.TicksGame} the last drone's lifetime ended");

Console.WriteLine("\n7. The bow comes off");
colonist.equipment.Remove(bow);
Show("The colonist without the bow", colonist);
