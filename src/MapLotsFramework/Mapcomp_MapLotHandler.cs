/*
 * Builds towns on one map from lot templates. loadLotDefs gathers the templates for the current
 * TownDef, and checkOutMapLot copies the chosen ones into PlacedMapLots. Each build method then
 * gives the copies corners and records their footprints in the "pathCells" set of CellDatabase.
 * buildPaths adds paths from the center and lays the path def over that set, and buildLots builds
 * every placed lot. Templates are picked by category quota: getMostNeededCat finds the category
 * furthest below its target percent, and ChooseLot draws from it. Since townDef, Center and both
 * lot lists are shared, loadLotDefs must run before any placement.
 */
using MapToolBag;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace MapLotsFramework
{
    public class Mapcomp_MapLotHandler : MapComponent
    {
        /// <summary>
        /// Town definition being built; every build method sets it before loadLotDefs reads it.
        /// </summary>
        public TownDef townDef;
        public TownDef Def;
        /// <summary>
        /// "pathCells" collects lot footprints and path cells, "spaceCells" holds the cells lots
        /// may take as corners, and "edgeCells" is filled only by BuildTownC and BuildTown.
        /// </summary>
        public CellSets CellDatabase = new CellSets();
        public HashSet<IntVec3> pathCells = new HashSet<IntVec3>();
        /// <summary>
        /// Lot templates for the current town; a template is repeated when it matches several quota
        /// categories.
        /// </summary>
        public List<MapLot> AllMapLots = new List<MapLot>();
        public List<MapLot> PlacedMapLots = new List<MapLot>();
        public MapLot Center = new MapLot();
        public List<TownDef> builtTowns = new List<TownDef>();
        public Mapcomp_MapLotHandler(Map map) : base(map)
        {
            this.map = map;
        }
        /// <summary>
        /// Compiles the lot's cells and builds them at its current corner, so the corner must be
        /// set first.
        /// </summary>
        public void placeLot(MapLot mapLot)
        {
            mapLot.CompileCells();
            mapLot.BuildCells(map);
        }
        public void deplaceLot(MapLot mapLot)
        {
            mapLot.CompileCells();
            mapLot.BuildCells(map);
        }
        /// <summary>
        /// Fills AllMapLots with templates under auto-gen, or fills PlacedMapLots directly from the
        /// TownDef's lot list otherwise. It then registers "pathCells" with the town's path def and
        /// no stuff.
        /// </summary>
        public void loadLotDefs()
        {
            // Each town starts from its own templates and placed lots.
            AllMapLots.Clear();
            PlacedMapLots.Clear();
            if (townDef.getUseAutoGen)
            {
                foreach (LotTagData data in townDef.getMapLotTagCategories)
                {
                    // These are the defs' own MapLot instances, not copies, so setting map on them
                    // below sets it on the defs' lots.
                    AllMapLots.AddRange(DefDatabase<MapLotDef>.AllDefs.ToList().FindAll((MapLotDef l) => getCatsOfLot(l).Contains(data.LotCatDef)).Select((MapLotDef s) => s.mapLotDef));
                }
                AllMapLots.ForEach((MapLot lot) => lot.map = map);
                // The center is a placed copy of the first TownCenter template, and it carries the
                // map just assigned.
                Center = checkOutMapLot(AllMapLots.Find((MapLot c) => getCatsOfLot(c).Contains("TownCenter")));
            }
            else
            {
                // Without auto-gen, the defs' own instances are placed with no copy.
                townDef.getMapLots.ForEach((string name) => { PlacedMapLots.Add(DefDatabase<MapLotDef>.GetNamed(name).getMapLot); });
                Center = PlacedMapLots.Find((MapLot c) => getCatsOfLot(c).Contains("TownCenter"));
                PlacedMapLots.ForEach((MapLot lot) => lot.map = map);
            }
            CellDatabase.AddSet("pathCells", townDef.getPathDefName, (string)null);
        }
        public MapLot getMapLotNamed(string name)
        {
            // A lot with a null name is no match.
            if (AllMapLots.Select((MapLot s) => s.LotName).Contains(name))
            {
                return AllMapLots.Find((MapLot s) => s.LotName == name);
            }
            else
            {
                Log.Error("Error: No MapLot found named " + name.ToString());
                return null;
            }
        }
        /// <summary>
        /// Callers then position and build the copy, not the template.
        /// </summary>
        public MapLot checkOutMapLot(MapLot TargetLot)
        {
            // The copy shares the Tags by reference; Shapes and CellDatabase are new per copy.
            MapLot copyLot = new MapLot(TargetLot);
            PlacedMapLots.Add(copyLot);
            return copyLot;
        }
        public MapLot checkInMapLot(MapLot TargetLot)
        {
            // List.Remove compares by reference here, since MapLot does not override Equals, so
            // only the exact checked-out instance is removed.
            PlacedMapLots.Remove(TargetLot);
            return TargetLot;
        }
        public void LotConstructOut(MapLot mapLot, bool Deregister = true)
        {
            // Places a fresh copy at the template's corner.
            placeLot(checkOutMapLot(mapLot));
        }
        public void LotDestructIn(MapLot mapLot, bool Register = true)
        {
            deplaceLot(checkInMapLot(mapLot));
        }
        /// <summary>
        /// Chain layout: the center goes at the map center, and each following lot goes at a random
        /// free corner within a quarter of the smaller map side. Each lot is joined by a path from
        /// the lot placed before it.
        /// </summary>
        public void BuildTownX(Map map, string TownDefName)
        {
            MapLot mapLot = new MapLot();
            MapLot targetLot = new MapLot();
            townDef = DefDatabase<TownDef>.GetNamed(TownDefName);
            loadLotDefs();
            #region Setup Lots
            Center.LotCorner = getLotLocation(Center);
            // On a 250 by 250 map the radius is 62.5 cells around the center lot's corner.
            CellDatabase.AddSet("spaceCells", null, Center.LotCorner.RadialCellsAround(Math.Min(map.Size.x, map.Size.z) * 0.25f, false).ToHashSet());
            CellDatabase.setUnion("pathCells", Center.AllCells().ToHashSet());
            targetLot = Center;
            placeLot(targetLot);

            for (int i = 0; i < townDef.getNumberOfLots; i++)
            {
                // Each lot's footprint enters pathCells before the next lot is located, so
                // checkCell keeps later lots off it.
                mapLot = checkOutMapLot(ChooseLot());
                mapLot.LotCorner = getLotLocation(mapLot);
                CellDatabase.setUnion("pathCells", mapLot.AllCells().ToHashSet());
                CellDatabase.setUnion("pathCells", targetLot.Center.drunkenPath(mapLot.Center, 3, 4, 4).ToHashSet());
                placeLot(mapLot);
                targetLot = mapLot;
            }
            #endregion
            // Lot footprints are in pathCells, so path terrain goes down on them first and the
            // lots are generated after it.
            buildPaths();
            buildLots();
        }
        public virtual IEnumerable<Type> GetTypes<T>()
        {
            foreach (Type itype in typeof(T).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(T))))
            {
                yield return itype;
            }
        }
        /// <summary>
        /// Same quadrant layout as BuildTown, but looks the town def up as the given TownDef
        /// subtype T.
        /// </summary>
        public void BuildTownC<T>(Map map, string TownDefName) where T : TownDef
        {
            MapLot mapLot = new MapLot();
            int StepsAway = 50;

            T TownDefT = DefDatabase<T>.GetNamed(TownDefName);
            townDef = TownDefT;
            loadLotDefs();
            if (townDef.getUseAutoGen)
            {
                #region Setup Lots
                Center.LotCorner = getLotLocation(Center);
                CellDatabase.setUnion("pathCells", Center.AllCells().ToHashSet());
                CellDatabase.AddSet("edgeCells", null, MapHandlerUtility.rectArea(new IntVec3(Center.Center.x - StepsAway, 0, Center.Center.z - StepsAway), new IntVec3(StepsAway * 2, 0, StepsAway * 2), true).ToHashSet());
                CellDatabase.AddSet("spaceCells", null, MapHandlerUtility.rectArea(new IntVec3(Center.Center.x - StepsAway, 0, Center.Center.z - StepsAway), new IntVec3(StepsAway * 2, 0, StepsAway * 2)).ToHashSet());
                HashSet<IntVec3> quads = MapHandlerUtility.RandomPointsInQuads(new IntVec3(Center.Center.x - StepsAway, 0, Center.Center.z - StepsAway), new IntVec3(StepsAway * 2, 0, StepsAway * 2));


                foreach (IntVec3 x in quads)
                {
                    mapLot = checkOutMapLot(ChooseLot());
                    mapLot.LotCorner = x;
                    CellDatabase.setUnion("pathCells", mapLot.AllCells().ToHashSet());
                    CellDatabase.setUnion("edgeCells", mapLot.AllCells().ToHashSet());
                }
                buildPaths();
            }
            #endregion
            buildLots();
        }
        /// <summary>
        /// Quadrant layout: each point from RandomPointsInQuads over a 100 by 100 square centred on
        /// the center lot becomes a lot corner directly, without checkCell. builtTowns is not
        /// saved, so the once-per-town guard covers only builds since the component was created or
        /// loaded.
        /// </summary>
        public void BuildTown(Map map, string TownDefName)
        {
            if (!builtTowns.Contains(DefDatabase<TownDef>.GetNamed(TownDefName)))
            {
                townDef = DefDatabase<TownDef>.GetNamed(TownDefName);
                MapLot tMapLot = new MapLot();
                int RangeAway = 50;

                loadLotDefs();
                if (townDef.getUseAutoGen)
                {
                    #region Setup Lots
                    Center.LotCorner = getLotLocation(Center);
                    CellDatabase.setUnion("pathCells", Center.AllCells().ToHashSet());
                    // A Center.Center of (125,0,125) gives the square corner (75,0,75) and size
                    // (100,0,100).
                    CellDatabase.AddSet("edgeCells", null, MapHandlerUtility.rectArea(new IntVec3(Center.Center.x - RangeAway, 0, Center.Center.z - RangeAway), new IntVec3(RangeAway * 2, 0, RangeAway * 2), true).ToHashSet());
                    CellDatabase.AddSet("spaceCells", null, MapHandlerUtility.rectArea(new IntVec3(Center.Center.x - RangeAway, 0, Center.Center.z - RangeAway), new IntVec3(RangeAway * 2, 0, RangeAway * 2)).ToHashSet());
                    HashSet<IntVec3> quads = MapHandlerUtility.RandomPointsInQuads(new IntVec3(Center.Center.x - RangeAway, 0, Center.Center.z - RangeAway), new IntVec3(RangeAway * 2, 0, RangeAway * 2));


                    foreach (IntVec3 x in quads)
                    {
                        tMapLot = checkOutMapLot(ChooseLot());
                        tMapLot.LotCorner = x;
                        CellDatabase.setUnion("pathCells", tMapLot.AllCells().ToHashSet());
                        CellDatabase.setUnion("edgeCells", tMapLot.AllCells().ToHashSet());
                    }
                    // Without auto-gen no paths are drawn, and only the def-listed lots are built.
                    buildPaths();
                }
                #endregion
                buildLots();
                builtTowns.Add(townDef);
            }
        }
        /// <summary>
        /// Adds a path from the center lot's middle to every other placed lot. It then lays the
        /// path def on each collected cell, lot footprints included, with rotation 0 and fixed
        /// flags.
        /// </summary>
        public void buildPaths()
        {
            // Equals is reference equality here, so only the Center instance itself is skipped.
            foreach (MapLot lot in PlacedMapLots.Where(c => !c.Equals(Center)))
            {
                CellDatabase.setUnion("pathCells", Center.Center.drunkenPath(lot.Center, 3, 10, 5).ToHashSet());
            }
            string setName = "pathCells";
            foreach (IntVec3 x in CellDatabase.getSetNamed(setName))
            {
                MapWorkerUtility.AdaptiveGen(map,
                    new IntVec3(x.x, 0, x.z),
                    CellDatabase.getSetDefName(setName),
                    CellDatabase.getSetStuffName(setName),
                    0, false, false, true);
            }
        }
        public void buildLots()
        {
            foreach (MapLot mapLot in PlacedMapLots)
            {
                placeLot(mapLot);
            }
        }
        /// <summary>
        /// The center lot's corner is the map center itself; any other lot gets a random space cell
        /// whose footprint there passes checkCell.
        /// </summary>
        public IntVec3 getLotLocation(MapLot mapLot)
        {
            IntVec3 value = default(IntVec3);
            if (mapLot.Equals(Center))
            {
                value = map.Center;
            }
            else
            {
                value = CellDatabase.getSetNamed("spaceCells").ToList().FindAll(c => checkCell(c, mapLot.LotSize)).RandomElement();
            }
            return value;
        }
        /// <summary>
        /// True when no cell of the footprint at this corner is in pathCells.
        /// </summary>
        public bool checkCell(IntVec3 corner, IntVec3 LotSize)
        {
            return !MapHandlerUtility.rectArea(corner, LotSize).Any(c => CellDatabase.getSetNamed("pathCells").Contains(c));
        }
        public MapLot ChooseLot()
        {
            var MostNeededCat = getMostNeededCat();
            // Picks at random among the templates in the most needed category; an empty match,
            // such as the "Default" fallback, picks among all templates.
            List<MapLot> choices = AllMapLots.FindAll((MapLot x) => getCatsOfLot(x).Contains(MostNeededCat));
            return (choices.Any() ? choices : AllMapLots).RandomElement();
        }
        public int getNumberofCatPlaced(string LotCategory)
        {
            // Counts the placed lots whose categories hold this one.
            return PlacedMapLots.FindAll((MapLot s) => getCatsOfLot(s).Contains(LotCategory)).Count();
        }
        /// <summary>
        /// Integer percent, rounded down: 1 of 3 placed gives 33.
        /// </summary>
        public int getPercentofCatPlaced(string LotCategory)
        {
            return 100 * this.getNumberofCatPlaced(LotCategory) / PlacedMapLots.Count();
        }
        /// <summary>
        /// A tag may sit in several categories; every category whose tag group contains it is
        /// returned by defName.
        /// </summary>
        public List<string> getCatsOfTag(string LotTag)
        {
            return DefDatabase<LotCategoryDef>.AllDefs.ToList().FindAll(s => s.getLotTagsInGroup.Contains(LotTag)).Select(c => c.defName).ToList();
        }
        public int getPercentofCatTotal(string LotCategory)
        {
            // Integer percent of NumberOfLots, rounded down.
            return 100 * this.getNumberofCatPlaced(LotCategory) / townDef.getNumberOfLots;
        }
        /// <summary>
        /// Union of the categories of all the lot's tags, so a category shared by several tags
        /// counts once; a lot with no tags has no categories.
        /// </summary>
        public HashSet<string> getCatsOfLot(MapLot mapLot)
        {
            HashSet<string> RvalHash = new HashSet<string>();
            foreach (string x in mapLot.LotTags)
            {
                RvalHash.AddRange(getCatsOfTag(x));
            }
            return RvalHash;
        }
        /// <summary>
        /// Same as above for a def, read through its template lot.
        /// </summary>
        public HashSet<string> getCatsOfLot(MapLotDef mapLot)
        {
            HashSet<string> RvalHash = new HashSet<string>();
            foreach (string x in mapLot.mapLotDef.LotTags)
            {
                RvalHash.AddRange(getCatsOfTag(x));
            }
            return RvalHash;
        }
        /// <summary>
        /// Shortfall of a category below its target percent: a target of 20 with 1 of 10 placed
        /// gives 20 - 10 = 10. The result is negative once a category exceeds its target.
        /// </summary>
        public int getPercentofCatTotal(LotTagData data)
        {
            return data.percent - this.getPercentofCatPlaced(data.LotCatDef);
        }
        /// <summary>
        /// Starts at 0 and compares with &gt;=, so a category with no shortfall can still win and
        /// ties go to the later entry. "Default" stays only when every shortfall is negative or the
        /// list is empty.
        /// </summary>
        public string getMostNeededCat()
        {
            int largestShortfall = 0;
            string result = "Default";
            foreach (LotTagData data in townDef.getMapLotTagCategories)
            {
                int shortfall = this.getPercentofCatTotal(data);
                if (shortfall >= largestShortfall)
                {
                    largestShortfall = shortfall;
                    result = data.LotCatDef;
                }
            }
            return result;
        }

        public override void MapComponentTick()
        {
            base.MapComponentTick();
        }
        /// <summary>
        /// Clears the forbidden flag on each ThingWithComps that has a CompForbiddable, using the
        /// first such comp found.
        /// </summary>
        public void unforbidAllItems(Map map)
        {
            var things = map.listerThings.AllThings.FindAll((t) => t is ThingWithComps);
            foreach (Thing thing in things)
            {
                ThingWithComps twc = (ThingWithComps)thing;
                ThingComp thingComp = twc.AllComps.Find((c) => c is CompForbiddable);
                if (thingComp != null)
                {
                    (thingComp as CompForbiddable).Forbidden = false;
                }
            }
        }
        public override void MapComponentOnGUI()
        {
            
        }
        public override void MapGenerated()
        {
            base.MapGenerated();
            unforbidAllItems(map);
        }
        public override void ExposeData()
        {
            base.ExposeData();
            // Only the placed lots of the last town built are saved; town def, cell sets and path
            // cells start empty after loading.
            Scribe_Collections.Look(ref this.PlacedMapLots, "PlacedMapLots", LookMode.Deep);
        }
    }
}
