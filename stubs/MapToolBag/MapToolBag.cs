// Replacement of the MapToolBag library: named cell sets, cell shapes, cell geometry and laying
// defs onto a map. Only what the mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace MapToolBag
{
    /// <summary>Named cell sets, each with a def name, a stuff name and data (rotation, forbid, rotate, terrain only).</summary>
    public class CellSets
    {
        readonly Dictionary<string, (HashSet<IntVec3> cells, string def, string stuff, Tuple<int, bool, bool, bool> data)> sets =
            new Dictionary<string, (HashSet<IntVec3>, string, string, Tuple<int, bool, bool, bool>)>();

        public void AddSet(string name, string def, string stuff) => AddSet(name, def, new HashSet<IntVec3>(), stuff);
        public void AddSet(string name, string def, IntVecShape shape, string stuff) => AddSet(name, def, shape.Cells.ToHashSet(), stuff);

        /// <summary>Adding a name again replaces its set.</summary>
        public void AddSet(string name, string def, HashSet<IntVec3> cells, string stuff = null, Tuple<int, bool, bool, bool> data = null) =>
            sets[name] = (cells, def, stuff, data ?? Tuple.Create(0, false, false, false));

        public IEnumerable<string> getSetNames() => sets.Keys;
        public HashSet<IntVec3> getSetNamed(string name) => sets[name].cells;
        public string getSetDefName(string name) => sets[name].def;
        public string getSetStuffName(string name) => sets[name].stuff;
        public Tuple<int, bool, bool, bool> getSetData(string name) => sets[name].data;
        public void setUnion(string name, HashSet<IntVec3> cells) => sets[name].cells.UnionWith(cells);
    }

    /// <summary>
    /// A shape of cells with the names of its set, def and stuff. "Rectangle" gives the cells of Corner
    /// and Size, only its outline when EdgeOnly is set. ExtraVec1, ExtraVec2 and ExtraFlag are kept
    /// as given and have no effect: no caller shows what they mean.
    /// </summary>
    public class IntVecShape
    {
        public string ShapeType, ShapeNameTag, ShapeDefTag, ShapeStuffTag;
        public IntVec3 Corner, Size, ExtraVec1, ExtraVec2;
        public bool ExtraFlag, EdgeOnly;

        public IntVecShape() { }

        public IntVecShape(string ShapeType, string ShapeNameTag, string ShapeDefTag, string ShapeStuffTag, IntVec3 Corner, IntVec3 Size, IntVec3 ExtraVec1, IntVec3 ExtraVec2, bool ExtraFlag, bool EdgeOnly)
        {
            this.ShapeType = ShapeType;
            this.ShapeNameTag = ShapeNameTag;
            this.ShapeDefTag = ShapeDefTag;
            this.ShapeStuffTag = ShapeStuffTag;
            this.Corner = Corner;
            this.Size = Size;
            this.ExtraVec1 = ExtraVec1;
            this.ExtraVec2 = ExtraVec2;
            this.ExtraFlag = ExtraFlag;
            this.EdgeOnly = EdgeOnly;
        }

        public IEnumerable<IntVec3> Cells => ShapeType == "Rectangle" ? Corner.rectArea(Size, EdgeOnly) : Enumerable.Empty<IntVec3>();
    }

    public static class MapHandlerUtility
    {
        public static IEnumerable<IntVec3> rectArea(this IntVec3 corner, IntVec3 size, bool edgeOnly = false)
        {
            for (int x = corner.x; x < corner.x + size.x; x++)
                for (int z = corner.z; z < corner.z + size.z; z++)
                    if (!edgeOnly || x == corner.x || z == corner.z || x == corner.x + size.x - 1 || z == corner.z + size.z - 1)
                        yield return new IntVec3(x, 0, z);
        }

        /// <summary>One random cell in each quarter of the square at corner with size.</summary>
        public static HashSet<IntVec3> RandomPointsInQuads(IntVec3 corner, IntVec3 size)
        {
            int halfX = size.x / 2, halfZ = size.z / 2;
            return new[] { (0, 0), (1, 0), (0, 1), (1, 1) }.Select(q => new IntVec3(corner.x + q.Item1 * halfX + Rand.Range(0, halfX), 0, corner.z + q.Item2 * halfZ + Rand.Range(0, halfZ))).ToHashSet();
        }

        /// <summary>
        /// A connected path, width cells wide, from `from` to `to`: straight runs of up to stepLength
        /// cells toward `to`, with at most `wanders` sideways runs on the way.
        /// </summary>
        public static IEnumerable<IntVec3> drunkenPath(this IntVec3 from, IntVec3 to, int width, int wanders, int stepLength)
        {
            var path = new HashSet<IntVec3>();
            IntVec3 cur = from, side = default;
            int run = 0, sideways = 0;
            bool alongX = false;
            while (true)
            {
                path.UnionWith(new IntVec3(cur.x - width / 2, 0, cur.z - width / 2).rectArea(new IntVec3(width, 0, width)));
                if (cur.Equals(to)) return path;
                if (sideways-- > 0) { cur = new IntVec3(cur.x + side.x, 0, cur.z + side.z); continue; }
                if (run-- <= 0)
                {
                    run = Rand.Range(1, stepLength + 1);
                    alongX = Rand.Value < 0.5f;
                    if (wanders > 0 && Rand.Value < 0.3f)
                    {
                        wanders--;
                        sideways = run;
                        side = alongX ? new IntVec3(0, 0, Rand.Value < 0.5f ? 1 : -1) : new IntVec3(Rand.Value < 0.5f ? 1 : -1, 0, 0);
                        continue;
                    }
                }
                if (cur.x == to.x) alongX = false;
                if (cur.z == to.z) alongX = true;
                cur = alongX ? new IntVec3(cur.x + Math.Sign(to.x - cur.x), 0, cur.z) : new IntVec3(cur.x, 0, cur.z + Math.Sign(to.z - cur.z));
            }
        }

        public static IEnumerable<IntVec3> RadialCellsAround(this IntVec3 center, float radius, bool useCenter)
        {
            int r = (int)radius;
            for (int x = -r; x <= r; x++)
                for (int z = -r; z <= r; z++)
                    if (x * x + z * z <= radius * radius && (useCenter || x != 0 || z != 0))
                        yield return new IntVec3(center.x + x, 0, center.z + z);
        }
    }

    public static class MapWorkerUtility
    {
        /// <summary>
        /// Lays the terrain defName names, or else spawns that thing from stuffDefName, rotated when
        /// `rotate`, forbidden when `forbid`; with `terrainOnly` no thing is spawned.
        /// </summary>
        public static void AdaptiveGen(Map map, IntVec3 cell, string defName, string stuffDefName, int rotation, bool forbid, bool rotate, bool terrainOnly)
        {
            if (defName == null || !cell.InBounds(map)) return;
            TerrainDef terrain = DefDatabase<TerrainDef>.AllDefs.FirstOrDefault(d => d.defName == defName);
            if (terrain != null) map.terrainGrid.SetTerrain(cell, terrain);
            else if (!terrainOnly && DefDatabase<ThingDef>.GetNamed(defName) is ThingDef def)
            {
                ThingDef stuff = stuffDefName == null ? null : DefDatabase<ThingDef>.GetNamed(stuffDefName);
                Thing thing = GenSpawn.Spawn(def, stuff, cell, map, new Rot4(rotate ? rotation : 0));
                if ((thing as ThingWithComps)?.AllComps.OfType<RimWorld.CompForbiddable>().FirstOrDefault() is RimWorld.CompForbiddable comp) comp.Forbidden = forbid;
            }
        }
    }
}
