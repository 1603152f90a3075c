/*
 * Scenario part that builds a town into the new map once, taking the town def name from its def's
 * TownMap_Scen_Extension. It builds the town with ProgramState set to MapInitializing and restores
 * the previous state afterwards. It rebuilds regions and rooms after the new structures and sets
 * an unroofed central cell as the player start spot.
 */
using RimWorld;
using System;
using Verse;

namespace MapLotsFramework
{
    class Scenarios_TownMap : ScenPart
    {
        /// <summary>
        /// Not saved here, so it only stops a second run on the same instance.
        /// </summary>
        public bool triggered = false;
        public override void PostMapGenerate(Map map)
        {
            base.PostMapGenerate(map);
        }
        public override void GenerateIntoMap(Map map)
        {
            if (!triggered)
            {
                ProgramState programState = Current.ProgramState;
                Current.ProgramState = ProgramState.MapInitializing;

                map.GetComponent<Mapcomp_MapLotHandler>().BuildTown(map, def.GetModExtension<TownMap_Scen_Extension>().TownDefName);
                DeepProfiler.Start("RebuildAllRegions");
                map.regionAndRoomUpdater.RebuildAllRegionsAndRooms();
                DeepProfiler.End();
                MapGenerator.PlayerStartSpot = CellFinderLoose.TryFindCentralCell(map, 50, 10, (IntVec3 x) => !x.Roofed(map));
                Current.ProgramState = programState;
                triggered = true;
            }
        }
        public T CastObject<T>(object input)
        {
            return (T)input;
        }
        public T ConvertObject<T>(object input)
        {
            return (T)Convert.ChangeType(input, typeof(T));
        }
        public override void PostGameStart()
        {
        }
        public override void PostWorldGenerate()
        {
        }
        void Handler(Exception e)
		{
			Log.Error("Error during landing: " + e.Message);
		}
	}
    public class TownMap_Scen_Extension : DefModExtension
    {
        /// <summary>
        /// Town def name that GenerateIntoMap passes to BuildTown.
        /// </summary>
        public string TownDefName;
        public bool useTargetBiome = false;
    }
}
