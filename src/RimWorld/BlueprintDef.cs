/*
 * Def wrapping one Fluffprint, which MapLot reads for its size and buildable things.
 */
using MapLotsFramework.Fluffyprints;
using Verse;

namespace RimWorld
{
    public class BlueprintDef : Def
    {
        public Fluffprint Blueprint;
        public Fluffprint getBlueprint => Blueprint;
    }
}
