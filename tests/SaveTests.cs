/*
 * Round-trips data through Scribe.Save and Scribe.Load using a temp file, then compares before and
 * after as strings. Load fills an object that already exists instead of returning a new one, so
 * each test creates an empty target first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapLotsFramework.Fluffyprints;
using Verse;
using Xunit;

namespace MapLotsFramework.Tests
{
    public class SaveTests
    {
        [Fact]
        public void FluffprintSavesAndLoadsItsEntries()
        {
            var saved = new Fluffprint
            {
                Name = "Hut",
                Size = new IntVec2(2, 1),
                BuildableThings = new List<fluffyDataHandler>
                {
                    new fluffyDataHandler { ThingDef = Game.Def<ThingDef>("Wall"), Stuff = Game.Def<ThingDef>("WoodLog"), Rotation = new Rot4(1), Position = new IntVec3(1, 0, 0) },
                    new fluffyDataHandler { TerrainDef = Game.Def<TerrainDef>("WoodPlankFloor") },
                },
            };
            string path = Path.GetTempFileName();
            Scribe.Save(saved, path);
            var loaded = new Fluffprint();
            Scribe.Load(loaded, path);

            Assert.Equal(("Hut", "(2, 1)"), (loaded.Name, loaded.Size.ToString()));
            // The terrain-only entry has no ThingDefName, so ?? falls back to the terrain name.
            // Its missing stuff leaves a double space, and its unset rotation and position come
            // back as North and (0, 0, 0).
            Assert.Equal(new[] { "Wall WoodLog East (1, 0, 0)", "WoodPlankFloor  North (0, 0, 0)" },
                loaded.BuildableThings.Select(t => $"{t.ThingDefName ?? t.TerrainDefName} {t.StuffDefName} {t.Rotation} {t.Position}"));
        }

        [Fact]
        public void MapSaveKeepsPlacedLots()
        {
            Map map = Game.NewMap();
            var handler = map.GetComponent<Mapcomp_MapLotHandler>();
            // BuildTown fills PlacedMapLots, and the second map then loads that state from the
            // file.
            handler.BuildTown(map, "AutoTown");
            string path = Path.GetTempFileName();
            Scribe.Save(map, path);
            Map loaded = Game.NewMap();
            Scribe.Load(loaded, path);

            Assert.Equal(handler.PlacedMapLots.Select(Describe), loaded.GetComponent<Mapcomp_MapLotHandler>().PlacedMapLots.Select(Describe));
        }

        /// <summary>
        /// Folds name, comma-joined tags, corner and size into one string, so that lists of lots
        /// compare by value and in order.
        /// </summary>
        static string Describe(MapLot lot) => $"{lot.LotName} {string.Join(",", lot.LotTags)} {lot.LotCorner} {lot.LotSize}";
    }
}
