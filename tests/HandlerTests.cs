/*
 * Tests the lot handler that each new map makes as a component: picking the most needed category
 * from town quotas, category percentages, finding lots by name, placing and removing a lot,
 * building towns from TownDefs, and unforbidding items after generation. Most tests start from
 * Handler, which gives a fresh 130 by 130 map's handler. Defs load once through Game, and
 * DefDatabase lists are static, so a def a test adds, like City, stays for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace MapLotsFramework.Tests
{
    public class HandlerTests
    {
        /// <summary>
        /// getMapLot is read once, so PlacedMapLots gets the same lot object houses times, and
        /// townDef is replaced by one holding only these quotas.
        /// </summary>
        static Mapcomp_MapLotHandler Handler(int houses, params (string cat, int percent)[] quotas)
        {
            var handler = Game.NewMap().GetComponent<Mapcomp_MapLotHandler>();
            handler.townDef = new TownDef { MapLotTagCategories = quotas.Select(q => new LotTagData { LotCatDef = q.cat, percent = q.percent }).ToList() };
            handler.PlacedMapLots.AddRange(Enumerable.Repeat(Game.Def<MapLotDef>("House").getMapLot, houses));
            return handler;
        }

        /// <summary>
        /// One placed House already fills Housing's 50 percent, so Workshop, with nothing placed,
        /// is the category still short.
        /// </summary>
        [Fact]
        public void MostNeededCatTurnsAwayFromACategoryWhoseShareIsMet() =>
            Assert.Equal("Workshop", Handler(1, ("Workshop", 50), ("Housing", 50)).getMostNeededCat());

        [Fact]
        public void MostNeededCatTieGoesToTheLaterAndAllOverQuotaGivesDefault()
        {
            // Nothing of either category is placed, so both are equally short and the later entry
            // is expected.
            Assert.Equal("TownCenter", Handler(1, ("Workshop", 50), ("TownCenter", 50)).getMostNeededCat());
            // The single House meets the only quota, so the answer falls back to Default, and
            // ChooseLot still returns the one lot in AllMapLots.
            var handler = Handler(1, ("Housing", 50));
            Assert.Equal("Default", handler.getMostNeededCat());
            MapLot house = Game.Def<MapLotDef>("House").getMapLot;
            handler.AllMapLots.Add(house);
            Assert.Same(house, handler.ChooseLot());
        }

        /// <summary>
        /// Three placed Housing lots are expected to give 30, not the 100 percent they make of the
        /// placed lots.
        /// </summary>
        [Fact]
        public void PercentOfCatTotalIsAPercentOfNumberOfLots() =>
            Assert.Equal(30, Handler(3).getPercentofCatTotal("Housing"));

        [Fact]
        public void MapLotNamedSkipsUnnamedLotsAndLogsAMissingName()
        {
            var handler = Handler(0);
            var mill = new MapLot { LotName = "Mill" };
            handler.AllMapLots.AddRange(new[] { new MapLot(), mill });
            // Log.Error ends in Console.Error here, so swapping that writer catches the message
            // for the missing name; the old writer goes back before the log is checked.
            TextWriter stderr = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);

            Assert.Same(mill, handler.getMapLotNamed("Mill"));
            Assert.Null(handler.getMapLotNamed("Barn"));
            Console.SetError(stderr);
            Assert.Contains("Barn", log.ToString());
        }

        [Fact]
        public void ConstructOutPlacesACopyAndDestructInTakesItBack()
        {
            var handler = Handler(0);
            MapLot house = Game.Def<MapLotDef>("House").getMapLot;
            // The def's own lot is handed in, but the placed lot must be a different object.
            handler.LotConstructOut(house);

            MapLot copy = Assert.Single(handler.PlacedMapLots);
            Assert.NotSame(house, copy);
            Assert.Equal(1, handler.getNumberofCatPlaced("Housing"));
            Assert.NotEmpty(handler.map.thingGrid.ThingsListAt(house.LotCorner));
            // Removing the copy, not the def's lot, must empty the placed list.
            handler.LotDestructIn(copy);
            Assert.Empty(handler.PlacedMapLots);
        }

        [Fact]
        public void BuildTownXChainsLotsThatDoNotOverlap()
        {
            Map map = Game.NewMap();
            var handler = map.GetComponent<Mapcomp_MapLotHandler>();
            handler.BuildTownX(map, "AutoTown");

            var lots = handler.PlacedMapLots;
            Assert.Equal(11, lots.Count);
            Assert.All(lots, l => Assert.True(Math.Abs(l.LotCorner.x - map.Center.x) <= 32 && Math.Abs(l.LotCorner.z - map.Center.z) <= 32));
            // A cell shared by two lots would make the distinct count smaller than the sum of the
            // lot sizes.
            Assert.Equal(lots.Sum(l => l.AllCells().Count()), lots.SelectMany(l => l.AllCells()).Distinct().Count());
            var path = handler.CellDatabase.getSetNamed("pathCells");
            for (int i = 1; i < lots.Count; i++) Assert.True(Joined(path, lots[i - 1].Center, lots[i].Center));
        }

        /// <summary>
        /// Breadth-first search over four-way neighbours that are in cells; from is seeded without
        /// a check, so it need not be a path cell, but every other cell reached, to included, must
        /// be.
        /// </summary>
        static bool Joined(HashSet<IntVec3> cells, IntVec3 from, IntVec3 to)
        {
            var seen = new HashSet<IntVec3> { from };
            var queue = new Queue<IntVec3>(seen);
            while (queue.Count > 0 && !seen.Contains(to))
            {
                IntVec3 c = queue.Dequeue();
                foreach (var n in new[] { new IntVec3(c.x + 1, 0, c.z), new IntVec3(c.x - 1, 0, c.z), new IntVec3(c.x, 0, c.z + 1), new IntVec3(c.x, 0, c.z - 1) })
                    if (cells.Contains(n) && seen.Add(n)) queue.Enqueue(n);
            }
            return seen.Contains(to);
        }

        /// <summary>
        /// Declared here so its defs live in DefDatabase&lt;CityDef&gt;, apart from
        /// DefDatabase&lt;TownDef&gt;.
        /// </summary>
        public class CityDef : TownDef { }

        [Fact]
        public void BuildTownCTakesTheTownFromItsTypesDatabase()
        {
            // City reuses AutoTown's categories and is added only to DefDatabase<CityDef>, where
            // BuildTownC<CityDef> must find it.
            var city = new CityDef { defName = "City", PathDefName = "Gravel", MapLotTagCategories = Game.Def<TownDef>("AutoTown").MapLotTagCategories };
            DefDatabase<CityDef>.Add(city);
            Map map = Game.NewMap();
            var handler = map.GetComponent<Mapcomp_MapLotHandler>();
            handler.BuildTownC<CityDef>(map, "City");

            Assert.Same(city, handler.townDef);
            Assert.Equal(5, handler.PlacedMapLots.Count);
        }

        [Fact]
        public void BuildTownBuildsATownDefOncePerMapAndAnotherTownOnItsOwn()
        {
            Map map = Game.NewMap();
            var handler = map.GetComponent<Mapcomp_MapLotHandler>();
            handler.BuildTown(map, "ListedTown");
            // The second build of the same TownDef on this map adds nothing, so the count stays at
            // 3.
            handler.BuildTown(map, "ListedTown");
            Assert.Equal(3, handler.PlacedMapLots.Count);
            handler.BuildTown(map, "AutoTown");
            Assert.Equal(5, handler.PlacedMapLots.Count);
            handler.BuildTownC<TownDef>(map, "AutoTown");
            Assert.Equal(3, handler.AllMapLots.Count);
        }

        [Fact]
        public void MapGeneratedUnforbidsForbiddenItems()
        {
            Map map = Game.NewMap();
            // The test needs exactly one CompForbiddable on WoodLog, which GenSpawn.Spawn builds
            // from the def's comps.
            var log = (ThingWithComps)GenSpawn.Spawn(Game.Def<ThingDef>("WoodLog"), null, new IntVec3(5, 0, 5), map, default);
            CompForbiddable forbiddable = log.AllComps.OfType<CompForbiddable>().Single();
            forbiddable.Forbidden = true;
            // Components get MapGenerated the way Program calls it, with no scenario part run
            // first.
            map.components.ForEach(c => c.MapGenerated());
            Assert.False(forbiddable.Forbidden);
        }

        [Fact]
        public void GetTypesGivesSubclassesInTheAssemblyOfT()
        {
            var types = Handler(0).GetTypes<Def>().ToList();
            Assert.Contains(typeof(ThingDef), types);
            Assert.DoesNotContain(typeof(Def), types);
            Assert.DoesNotContain(typeof(TownDef), types);
        }
    }
}
