using System;
using System.IO;
using System.Linq;
using Verse;
using Xunit;

namespace MapLotsFramework.Tests
{
    public class HandlerTests
    {
        static Mapcomp_MapLotHandler Handler(int houses, params (string cat, int percent)[] quotas)
        {
            var handler = Game.NewMap().GetComponent<Mapcomp_MapLotHandler>();
            handler.townDef = new TownDef { MapLotTagCategories = quotas.Select(q => new LotTagData { LotCatDef = q.cat, percent = q.percent }).ToList() };
            handler.PlacedMapLots.AddRange(Enumerable.Repeat(Game.Def<MapLotDef>("House").getMapLot, houses));
            return handler;
        }

        [Fact]
        public void MostNeededCatTurnsAwayFromACategoryWhoseShareIsMet() =>
            Assert.Equal("Workshop", Handler(1, ("Workshop", 50), ("Housing", 50)).getMostNeededCat());

        [Fact]
        public void PercentOfCatTotalIsAPercentOfNumberOfLots() =>
            Assert.Equal(30, Handler(3).getPercentofCatTotal("Housing"));

        [Fact]
        public void MapLotNamedSkipsUnnamedLotsAndLogsAMissingName()
        {
            var handler = Handler(0);
            var mill = new MapLot { LotName = "Mill" };
            handler.AllMapLots.AddRange(new[] { new MapLot(), mill });
            TextWriter stderr = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);

            Assert.Same(mill, handler.getMapLotNamed("Mill"));
            Assert.Null(handler.getMapLotNamed("Barn"));
            Console.SetError(stderr);
            Assert.Contains("Barn", log.ToString());
        }
    }
}
