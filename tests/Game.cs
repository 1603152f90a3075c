using System.IO;
using System.Runtime.CompilerServices;
using MapLotsFramework;
using Verse;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MapLotsFramework.Tests
{
    /// <summary>Does the game's part once: hands over the mod's assembly and loads the base and mod defs.</summary>
    static class Game
    {
        static Game()
        {
            string root = Path.GetDirectoryName(Here());
            GenTypes.Assemblies.Add(typeof(MapLot).Assembly);
            DefLoader.LoadDefs(Path.Combine(root, "../stubs/Verse/Defs"), Path.Combine(root, "../Defs"));
        }

        static string Here([CallerFilePath] string path = "") => path;

        public static T Def<T>(string defName) where T : Def => DefDatabase<T>.GetNamed(defName);

        public static Map NewMap() => new Map(new IntVec3(130, 1, 130));
    }
}
