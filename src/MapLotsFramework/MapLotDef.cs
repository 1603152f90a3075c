/*
 * Def holding one MapLot template, which the handler reads as a shared instance.
 */
using Verse;

namespace MapLotsFramework
{
    public class MapLotDef : Def
    {
        public MapLot getMapLot => mapLotDef;
        public MapLot mapLotDef = new MapLot();
    }
}
