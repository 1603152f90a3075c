/*
 * Stores a building layout as a named, sized list of entries. Each entry has a position, a
 * rotation and optional thing, stuff and terrain defs. Fluffprint saves its entries as deep
 * children, and each entry saves its defs by name plus its position and rotation.
 */
using UnityEngine;
using Verse;
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;

namespace MapLotsFramework.Fluffyprints
{
    public class Fluffprint : IExposable
    {
        public string Name;
        public IntVec2 Size;
        public List<fluffyDataHandler> BuildableThings;
        public Fluffprint()
        {

        }
        public void ExposeData()
        {
            // On load the Fluffprint itself is passed as the constructor argument, so each entry
            // is built through the fluffyDataHandler(Fluffprint) constructor.
            Scribe_Collections.Look(ref BuildableThings, "BuildableThings", LookMode.Deep, new object[] { this });
            Scribe_Values.Look(ref Name, "Name");
            Scribe_Values.Look(ref Size, "Size");
        }
    }
    public class fluffyDataHandler : IExposable
    {
        public IntVec3 Position = new IntVec3();
        public Rot4 Rotation = new Rot4();

        /// <summary>
        /// Each name property gives null when its def is unset; CompileCells takes ThingDefName
        /// first and falls back to TerrainDefName.
        /// </summary>
        public string TerrainDefName { get { return (TerrainDef != null) ? TerrainDef.defName : null; } }
        public string ThingDefName { get { return (ThingDef != null) ? ThingDef.defName : null; } }
        public string StuffDefName { get { return (Stuff != null) ? Stuff.defName : null; } }

        public TerrainDef TerrainDef = null;
        public ThingDef ThingDef = null;
        public ThingDef Stuff = null;
        public bool triggered = false;
        public fluffyDataHandler()
        {

        }
        public fluffyDataHandler(Fluffprint blueprint)
        {

        }
        public void ExposeData()
        {
            Scribe_Defs.Look(ref ThingDef, "ThingDef");
            Scribe_Defs.Look(ref Stuff, "Stuff");
            Scribe_Defs.Look(ref TerrainDef, "TerrainDef");
            Scribe_Values.Look(ref Position, "Position");
            Scribe_Values.Look(ref Rotation, "Rotation");
        }
    }
}
