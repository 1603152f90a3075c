// The start: does the game's part. Loads the defs, makes a map, runs the scenario part named on the
// command line on it, prints the map and the placed lots, then saves the map and loads it back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapLotsFramework;
using RimWorld;
using Verse;

GenTypes.Assemblies.Add(typeof(MapLot).Assembly);
DefLoader.LoadDefs("stubs/Verse/Defs", "Defs");
ScenPart part = ScenarioMaker.MakeScenPart(DefDatabase<ScenPartDef>.GetNamed(args.Length > 0 ? args[0] : "TownMap_Auto"));
var size = new IntVec3(130, 1, 130);
var map = new Map(size);
part.GenerateIntoMap(map);
map.components.ForEach(c => c.MapGenerated());
part.PostMapGenerate(map);

var legend = new Dictionary<string, char> { ["Soil"] = '.', ["Gravel"] = ':', ["WoodPlankFloor"] = '_', ["Wall"] = '#', ["Door"] = '+', ["WoodLog"] = 'o' };
var grid = map.AllCells.ToDictionary(c => c, c => legend.GetValueOrDefault(map.terrainGrid.TerrainAt(c).defName, '?'));
foreach (Thing thing in map.listerThings.AllThings) grid[thing.Position] = legend.GetValueOrDefault(thing.def.defName, '?');
grid[MapGenerator.PlayerStartSpot] = '@';
for (int z = size.z - 1; z >= 0; z--)
    Console.WriteLine(new string(Enumerable.Range(0, size.x).Select(x => grid[new IntVec3(x, 0, z)]).ToArray()));
Console.WriteLine("Legend: " + string.Join(", ", legend.Select(p => p.Value + " " + p.Key)) + ", @ start spot, ? other");
Console.WriteLine("Start spot: " + MapGenerator.PlayerStartSpot);
PrintLots("Placed lots:", map);

string save = Path.Combine(AppContext.BaseDirectory, "map-save.xml");
Scribe.Save(map, save);
var loaded = new Map(size);
Scribe.Load(loaded, save);
PrintLots("Placed lots loaded back from " + save + ":", loaded);

static void PrintLots(string title, Map map)
{
    Console.WriteLine(title);
    foreach (MapLot lot in map.GetComponent<Mapcomp_MapLotHandler>().PlacedMapLots)
        Console.WriteLine($"  {lot.LotName} at {lot.LotCorner}");
}
