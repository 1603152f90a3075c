/*
 * Runs the town scenario parts on a fresh map and checks the lots the handler records and what
 * they build. The auto part is also run a second time to show that a repeat run adds neither lots
 * nor things.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace MapLotsFramework.Tests
{
    public class ScenarioTests
    {
        [Fact]
        public void AutoTownPartBuildsCenterAndOneLotPerQuarterOnce()
        {
            Map map = Game.NewMap();
            ScenPart part = ScenarioMaker.MakeScenPart(Game.Def<ScenPartDef>("TownMap_Auto"));
            part.GenerateIntoMap(map);

            var handler = map.GetComponent<Mapcomp_MapLotHandler>();
            // Five means the centre lot plus one lot per quarter. The centre is the first entry,
            // which is why later checks use Skip(1).
            Assert.Equal(5, handler.PlacedMapLots.Count);
            Assert.Equal(map.Center, handler.Center.LotCorner);
            IntVec3 mid = handler.Center.Center;
            // Each other lot is keyed by which side of the centre lot's middle its corner falls
            // on, along x and z. Four distinct keys means one lot per quarter.
            Assert.Equal(4, handler.PlacedMapLots.Skip(1).Select(l => (l.LotCorner.x < mid.x, l.LotCorner.z < mid.z)).Distinct().Count());
            // At least one gravel cell must lie outside every lot.
            Assert.Contains(map.AllCells, c => map.terrainGrid.TerrainAt(c).defName == "Gravel" && !handler.PlacedMapLots.Any(l => l.AllCells().Contains(c)));
            Assert.All(handler.PlacedMapLots.Skip(1), l => Assert.NotEmpty(l.AllCells().SelectMany(map.thingGrid.ThingsListAt)));
            Assert.Equal(ProgramState.Entry, Current.ProgramState);
            Assert.InRange(MapGenerator.PlayerStartSpot.x - map.Center.x, -3, 3);

            // The counts from the first run are kept so the second run can be checked as a no-op.
            int things = map.listerThings.AllThings.Count;
            part.GenerateIntoMap(map);
            Assert.Equal(5, handler.PlacedMapLots.Count);
            Assert.Equal(things, map.listerThings.AllThings.Count);
        }

        [Fact]
        public void ListedTownPartPlacesItsLotsAtTheirCornersInOrderAndBuildsThem()
        {
            Map map = Game.NewMap();
            ScenarioMaker.MakeScenPart(Game.Def<ScenPartDef>("TownMap_Listed")).GenerateIntoMap(map);

            var lots = map.GetComponent<Mapcomp_MapLotHandler>().PlacedMapLots;
            // Lots must appear in the listed order, each at its given corner.
            Assert.Equal(new[] { "TownSquare (50, 0, 60)", "House (62, 0, 60)", "ShedLot (73, 0, 60)" }, lots.Select(l => l.LotName + " " + l.LotCorner));
            // A lot counts as built if any of its cells is not Soil or holds a thing.
            Assert.All(lots, l => Assert.Contains(l.AllCells(), c => map.terrainGrid.TerrainAt(c).defName != "Soil" || map.thingGrid.ThingsListAt(c).Any()));
        }
    }
}
