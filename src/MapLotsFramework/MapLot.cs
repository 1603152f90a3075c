/*
 * Describes one rectangular town lot (its corner, size, tags and contents) and turns those
 * contents into generated map cells. Contents come from a BlueprintDef's Fluffprint when
 * useBlueprintDef is set, and from Shapes otherwise. CompileCells converts either source into
 * named cell sets in CellDatabase with lot-relative cells. BuildCells then shifts each cell by
 * LotCorner and generates it through MapWorkerUtility.AdaptiveGen, so CompileCells must run first
 * and LotCorner must already hold its final value. RebuildCells later scales the hit points of
 * things standing on the lot.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using MapToolBag;
using MapLotsFramework.Fluffyprints;
using System.Linq;

namespace MapLotsFramework
{
    public class MapLot : IExposable
    {
        public string LotName;
        public List<string> LotTags = new List<string>();
        public IntVec3 LotSize = new IntVec3(); //Optimal Lot Footprint
        public IntVec3 LotCorner = new IntVec3(); //Location 

        public List<IntVecShape> Shapes = new List<IntVecShape>();

        public string BiomeDefName; //Biome the MapLot Is Associated With, Either Exclusively or Just Makes it More lively
        public bool useBiome;

        public string WorldObjectDefName; //Core WorldObject Tied to the lot
        public bool useWorldObject;

        public bool useBlueprintDef;
        public string BlueprintDefName;

        public bool IsSpecial;


        /// <summary>
        /// BuildCells fills this when it is null; RebuildCells needs it set, since it reads the
        /// map's thing grid.
        /// </summary>
        public Map map;

        /// <summary>
        /// Cell sets compiled from the lot's contents; a new lot starts with an empty one, and each
        /// CompileCells call adds to it.
        /// </summary>
        public CellSets CellDatabase = new CellSets();

        /// <summary>
        /// Saves what the copy constructor copies but the map and the shapes.
        /// </summary>
        void IExposable.ExposeData()
        {
            Scribe_Values.Look(ref LotName, "LotName");
            Scribe_Collections.Look(ref LotTags, "LotTags", LookMode.Value);
            Scribe_Values.Look(ref LotSize, "LotSize");
            Scribe_Values.Look(ref LotCorner, "LotCorner");
            Scribe_Values.Look(ref BiomeDefName, "BiomeDefName");
            Scribe_Values.Look(ref useBiome, "useBiome");
            Scribe_Values.Look(ref WorldObjectDefName, "WorldObjectDefName");
            Scribe_Values.Look(ref useWorldObject, "useWorldObject");
            Scribe_Values.Look(ref useBlueprintDef, "useBlueprintDef");
            Scribe_Values.Look(ref BlueprintDefName, "BlueprintDefName");
            Scribe_Values.Look(ref IsSpecial, "IsSpecial");
        }

        public MapLot()
        {

        }
        /// <summary>
        /// LotCorner and map come from the source, so a copy sits where its template sits until its
        /// corner is reassigned.
        /// </summary>
        public MapLot(MapLot Clone)
        {
            this.map = Clone.map;
            this.LotCorner = Clone.LotCorner;
            this.LotName = Clone.LotName;
            this.LotSize = Clone.LotSize;
            this.LotTags = Clone.LotTags;
            this.Shapes = new List<IntVecShape>(Clone.Shapes);
            this.BiomeDefName = Clone.BiomeDefName;
            this.useBiome = Clone.useBiome;
            this.WorldObjectDefName = Clone.WorldObjectDefName;
            this.useWorldObject = Clone.useWorldObject;
            this.useBlueprintDef = Clone.useBlueprintDef;
            this.BlueprintDefName = Clone.BlueprintDefName;
            this.IsSpecial = Clone.IsSpecial;
        }
        public MapLot(Map map, string LotName, IntVec3 LotCorner, IntVec3 LotSize)
        {
            this.map = map;
            this.LotCorner = LotCorner;
            this.LotName = LotName;
            this.LotSize = LotSize;
        }
        /// <summary>
        /// Takes the lot size from the blueprint, mapping its x and z onto x and z and leaving y at
        /// 0.
        /// </summary>
        public MapLot(string BlueprintDefName)
        {
            this.useBlueprintDef = true;
            this.BlueprintDefName = BlueprintDefName;
            IntVec2 size = DefDatabase<BlueprintDef>.GetNamed(BlueprintDefName).getBlueprint.Size;
            this.LotSize = new IntVec3(size.x, 0, size.z);
        }

        /// <summary>
        /// Middle of the lot in map cells, rounded down: corner (10,0,20) with size (5,0,4) gives
        /// (12,0,22).
        /// </summary>
        public IntVec3 Center
        {
            get
            {
                return new IntVec3(LotCorner.x + LotSize.x / 2, 0, LotCorner.z + LotSize.z / 2);
            }
        }
        /// <summary>
        /// With MapShift false the footprint is listed from the origin instead of from LotCorner,
        /// giving lot-relative cells.
        /// </summary>
        public virtual IEnumerable<IntVec3> AllCells(bool MapShift = true)
        {
            foreach (IntVec3 point in (!MapShift ? new IntVec3(0, 0, 0) : LotCorner).rectArea(LotSize))
            {
                yield return point;
            }
        }

        public void CompileCells()
        {
            if (useBlueprintDef)
            {
                var myBlueprintDef = DefDatabase<BlueprintDef>.GetNamed(BlueprintDefName);
                var myBP = myBlueprintDef.getBlueprint;

                // Builds the blueprint's things in reverse order, leaving its shared list as is.
                List<fluffyDataHandler> things = Enumerable.Reverse(myBP.BuildableThings).ToList();
                // Needs at least one buildable thing, since Min throws on an empty sequence.
                List<IntVec3> rPositions = things.Select(s => s.Position).ToList();
                // The offset is the smallest x and the smallest z, whether or not a thing stands there.
                IntVec3 offset = new IntVec3(rPositions.Min(t => t.x), 0, rPositions.Min(y => y.z));

                foreach (fluffyDataHandler x in things)
                {
                    string DefName = (x.ThingDef != null) ? x.ThingDefName : x.TerrainDefName;

                    // Each thing gets its own set under a random suffix, holding one cell shifted
                    // by minus the offset and minus one more: a thing at (7,0,9) with offset
                    // (5,0,8) lands at (1,0,0). Its rotation and three fixed flags travel in the
                    // tuple to AdaptiveGen.
                    CellDatabase.AddSet(myBP.Name + "_" + Rand.Range(0, int.MaxValue).ToString(), DefName, new HashSet<IntVec3>() { new IntVec3(x.Position.x - offset.x - 1, 0, x.Position.z - offset.z - 1) }, x.StuffDefName, new Tuple<int, bool, bool, bool>(x.Rotation.AsInt, false, true, false));

                }

            }
            else
            {
                foreach (IntVecShape IVS in Shapes)
                {
                    CellDatabase.AddSet(IVS.ShapeNameTag, IVS.ShapeDefTag, IVS, IVS.ShapeStuffTag);
                }
            }
        }
        /// <summary>
        /// Generates every cell of every compiled set at LotCorner plus that cell, using the map
        /// argument rather than the stored map.
        /// </summary>
        public void BuildCells(Map map)
        {
            if (this.map == null) { this.map = map; }
            foreach (string x in CellDatabase.getSetNames())
            {
                foreach (IntVec3 i in CellDatabase.getSetNamed(x))
                {
                    MapWorkerUtility.AdaptiveGen(map, new IntVec3(LotCorner.x + i.x, 0, LotCorner.z + i.z), CellDatabase.getSetDefName(x), CellDatabase.getSetStuffName(x), CellDatabase.getSetData(x).Item1, CellDatabase.getSetData(x).Item2, CellDatabase.getSetData(x).Item3, CellDatabase.getSetData(x).Item4);
                }
            }
        }
        /// <summary>
        /// Each cell draws its own factor around RavagePercent; with the defaults, Rand.Value in
        /// 0..1 gives factors from 0.3 to 0.7.
        /// </summary>
        public virtual void RebuildCells(float RavagePercent = 0.5f, float Varience = 0.4f)
        {
            foreach (IntVec3 x in AllCells())
            {
                LapseThings(map.thingGrid.ThingsListAt(x), RavagePercent + (Rand.Value - 0.5f) * Varience);
            }
        }
        /// <summary>
        /// Scales the hit points of each target that uses hit points and truncates the result: 100
        /// HP at 0.45 becomes 45, and the default factor of 0 drops it to 0.
        /// </summary>
        public void LapseThings(List<Thing> Targets, float RavagePercent = 0)
        {
            foreach (Thing thing in Targets.FindAll((Thing t) => t.def.useHitPoints))
            {
                thing.HitPoints = (int)(thing.HitPoints * RavagePercent);
            }
        }
        /// <summary>
        /// Queues two rectangle shapes over the same corner and size, the floor before the walls,
        /// each under a randomly suffixed name; the walls get the stuff and the floor gets none.
        /// </summary>
        public void AddWalledRoom(IntVec3 corner, IntVec3 size, string WallDefName, string FloorDefName, string StuffDefName)
        {
            Shapes.Add(new IntVecShape("Rectangle", "slab" + Rand.Int.ToString(), FloorDefName, null, corner, size, new IntVec3(0, 1, 0), new IntVec3(0, 1, 0), false, false));
            Shapes.Add(new IntVecShape("Rectangle", "walls1" + Rand.Int.ToString(), WallDefName, StuffDefName, corner, size, new IntVec3(0, 1, 0), new IntVec3(0, 1, 0), false, true));

        }
    }
}
