/*
 * Checks what happens to the map when a lot is placed through the map's lot handler, and how
 * RebuildCells changes hit points. Each test starts from a fresh map from Game.NewMap, builds a
 * lot from a named blueprint, a registered BlueprintDef or a walled room, and then reads the
 * things and terrain on the map.
 */
using System.Linq;
using MapLotsFramework.Fluffyprints;
using RimWorld;
using Verse;
using Xunit;

namespace MapLotsFramework.Tests
{
    public class LotTests
    {
        [Fact]
        public void LotFromBlueprintNameBuildsTheBlueprint()
        {
            Map map = Game.NewMap();
            var lot = new MapLot("Shed") { LotCorner = new IntVec3(20, 0, 20) };
            map.GetComponent<Mapcomp_MapLotHandler>().placeLot(lot);

            // The "Shed" blueprint should give a 3 by 3 lot and exactly eight things, one of them
            // a WoodLog door with rotation 2.
            Assert.Equal(new IntVec3(3, 0, 3), lot.LotSize);
            Assert.Equal(8, map.listerThings.AllThings.Count);
            Assert.Contains(map.listerThings.AllThings, t => t.def.defName == "Door" && t.Rotation.AsInt == 2 && t.Stuff.defName == "WoodLog");
        }

        [Fact]
        public void BlueprintWithNoThingAtItsCornerBuildsNextToTheLotCorner()
        {
            Map map = Game.NewMap();
            // The four walls form an L around (10, 10) and leave that cell itself empty.
            var things = new[] { (10, 11), (10, 12), (11, 10), (12, 10) }
                .Select(p => new fluffyDataHandler { ThingDef = Game.Def<ThingDef>("Wall"), Position = new IntVec3(p.Item1, 0, p.Item2) }).ToList();
            DefDatabase<BlueprintDef>.Add(new BlueprintDef { defName = "LShape", Blueprint = new Fluffprint { Name = "LShape", BuildableThings = things } });
            var lot = new MapLot { useBlueprintDef = true, BlueprintDefName = "LShape", LotCorner = new IntVec3(40, 0, 40) };
            map.GetComponent<Mapcomp_MapLotHandler>().placeLot(lot);

            // Each expected cell is the blueprint cell plus 29 on both axes, so (10, 11) becomes
            // (39, 40). The lowest blueprint coordinate, 10, lands one cell before corner 40, not
            // on it. Positions are compared as sorted strings.
            Assert.Equal(new[] { "(39, 0, 40)", "(39, 0, 41)", "(40, 0, 39)", "(41, 0, 39)" }, map.listerThings.AllThings.Select(t => t.Position.ToString()).OrderBy(s => s));
        }

        [Fact]
        public void WalledRoomHasWallsOnItsOutlineOnlyAndFloorOnEveryCell()
        {
            Map map = Game.NewMap();
            // A corner of (30, 30) with size 5 by 4 covers x 30 to 34 and z 30 to 33.
            var lot = new MapLot(map, "Hut", new IntVec3(30, 0, 30), new IntVec3(5, 0, 4));
            lot.AddWalledRoom(new IntVec3(0, 0, 0), lot.LotSize, "Wall", "WoodPlankFloor", "WoodLog");
            map.GetComponent<Mapcomp_MapLotHandler>().placeLot(lot);

            Assert.All(lot.AllCells(), c => Assert.Equal("WoodPlankFloor", map.terrainGrid.TerrainAt(c).defName));
            // Set equality means every outline cell holds a thing and no inner cell does.
            Assert.True(lot.AllCells().Where(c => c.x == 30 || c.x == 34 || c.z == 30 || c.z == 33).ToHashSet().SetEquals(map.listerThings.AllThings.Select(t => t.Position)));
            // The outline of a 5 by 4 room has 5 + 5 + 2 + 2 = 14 cells, and each gets one WoodLog
            // wall.
            Assert.Equal(14, map.listerThings.AllThings.Count(t => t.Stuff.defName == "WoodLog"));
        }

        [Fact]
        public void RebuildCellsKeepsThirtyToSeventyPercentOfHitPoints()
        {
            Map map = Game.NewMap();
            var lot = new MapLot(map, "Ruin", new IntVec3(0, 0, 0), new IntVec3(10, 0, 10));
            // This def turns hit points off, which gives a control case for RebuildCells.
            var spark = new ThingDef { defName = "Spark", useHitPoints = false };
            var walls = lot.AllCells().Select(c => GenSpawn.Spawn(Game.Def<ThingDef>("Wall"), null, c, map, default)).ToList();
            var sparks = lot.AllCells().Select(c => GenSpawn.Spawn(spark, null, c, map, default)).ToList();
            lot.RebuildCells();

            // The bounds 90 and 210 are 30% and 70% of 300.
            Assert.All(walls, w => Assert.InRange(w.HitPoints, 90, 210));
            // Things that don't use hit points should keep 100.
            Assert.All(sparks, s => Assert.Equal(100, s.HitPoints));
        }
    }
}
