// Stand-in for the game's API (Verse, RimWorld, RimWorld.Planet): maps, their grids and components,
// things and spawning, program state and scenario parts.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld.Planet;

namespace RimWorld.Planet
{
    /// <summary>The world tile a map lies on.</summary>
    public struct PlanetTile
    {
        public int tileId;
    }
}

namespace Verse
{
    public class Map : IExposable
    {
        public IntVec3 Size;
        public PlanetTile Tile;
        public ThingGrid thingGrid = new ThingGrid();
        public ThingGrid listerThings => thingGrid;
        public TerrainGrid terrainGrid = new TerrainGrid();
        public RegionAndRoomUpdater regionAndRoomUpdater = new RegionAndRoomUpdater();
        public List<MapComponent> components;

        /// <summary>Makes every MapComponent class of the scanned assemblies for the new map.</summary>
        public Map(IntVec3 size)
        {
            Size = size;
            components = GenTypes.AllTypes.Where(t => t.IsSubclassOf(typeof(MapComponent)) && !t.IsAbstract)
                .Select(t => (MapComponent)Activator.CreateInstance(t, this)).ToList();
        }

        public IntVec3 Center => new IntVec3(Size.x / 2, 0, Size.z / 2);
        public IEnumerable<IntVec3> AllCells => Enumerable.Range(0, Size.x * Size.z).Select(i => new IntVec3(i % Size.x, 0, i / Size.x));
        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();

        public void ExposeData()
        {
            foreach (MapComponent c in components) Scribe.Look(c, c.GetType().Name);
        }
    }

    public class ThingGrid
    {
        public List<Thing> AllThings = new List<Thing>();
        public List<Thing> ThingsListAt(IntVec3 cell) => AllThings.FindAll(t => t.Position.Equals(cell));
    }

    /// <summary>A new map is covered with Soil.</summary>
    public class TerrainGrid
    {
        readonly Dictionary<IntVec3, TerrainDef> cells = new Dictionary<IntVec3, TerrainDef>();
        public TerrainDef TerrainAt(IntVec3 c) => cells.TryGetValue(c, out TerrainDef t) ? t : DefDatabase<TerrainDef>.GetNamed("Soil");
        public void SetTerrain(IntVec3 c, TerrainDef def) => cells[c] = def;
    }

    /// <summary>There are no regions here: rebuilding them does nothing.</summary>
    public class RegionAndRoomUpdater
    {
        public void RebuildAllRegionsAndRooms() { }
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;
        public MapComponent(Map map) { this.map = map; }
        public virtual void MapComponentTick() { }
        public virtual void MapComponentOnGUI() { }
        public virtual void MapGenerated() { }
        public virtual void ExposeData() { }
    }

    public class Thing
    {
        public ThingDef def;
        public ThingDef Stuff;
        public IntVec3 Position;
        public Rot4 Rotation;
        public int HitPoints;
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> AllComps = new List<ThingComp>();
    }

    public class ThingComp
    {
    }

    public static class GenSpawn
    {
        /// <summary>Makes a thing of def (with its comps) from stuff and puts it on the map.</summary>
        public static Thing Spawn(ThingDef def, ThingDef stuff, IntVec3 cell, Map map, Rot4 rot)
        {
            // The thing is only added to the list: nothing already on the cell is removed or moved
            // and no spawn setup runs, as RimWorld's GenSpawn.Spawn does, and stuff does not
            // change HitPoints here.
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.Stuff = stuff;
            thing.HitPoints = def.hitPoints;
            thing.Position = cell;
            thing.Rotation = rot;
            (thing as ThingWithComps)?.AllComps.AddRange(def.comps.Select(c => (ThingComp)Activator.CreateInstance(c.compClass)));
            map.thingGrid.AllThings.Add(thing);
            return thing;
        }
    }

    public enum ProgramState { Entry, MapInitializing, Playing }

    public static class Current
    {
        public static ProgramState ProgramState = ProgramState.Entry;
    }

    /// <summary>Measures nothing here.</summary>
    public static class DeepProfiler
    {
        public static void Start(string label) { }
        public static void End() { }
    }

    public static class MapGenerator
    {
        public static IntVec3 PlayerStartSpot;
    }
}

namespace RimWorld
{
    using Verse;

    public class CompForbiddable : ThingComp
    {
        public bool Forbidden;
    }

    public static class CellFinderLoose
    {
        /// <summary>A random cell among the minCells cells nearest the map center that pass the validator; tightness is not used here.</summary>
        public static IntVec3 TryFindCentralCell(Map map, int tightness, int minCells, Predicate<IntVec3> validator) =>
            map.AllCells.Where(c => validator(c)).OrderBy(c => Math.Pow(c.x - map.Center.x, 2) + Math.Pow(c.z - map.Center.z, 2)).Take(minCells).RandomElement();
    }

    public class ScenPartDef : Def
    {
        public Type scenPartClass;
    }

    public abstract class ScenPart
    {
        public ScenPartDef def;
        public virtual void GenerateIntoMap(Map map) { }
        public virtual void PostMapGenerate(Map map) { }
        public virtual void PostGameStart() { }
        public virtual void PostWorldGenerate() { }
    }

    public static class ScenarioMaker
    {
        public static ScenPart MakeScenPart(ScenPartDef def)
        {
            var part = (ScenPart)Activator.CreateInstance(def.scenPartClass);
            part.def = def;
            return part;
        }
    }
}
