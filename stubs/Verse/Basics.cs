// Stand-in for the game's API (Verse, UnityEngine): cell and rotation values, randomness, logging,
// collection helpers and the list of assemblies scanned for classes. Only what the mod calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Errors go only to standard error here, while Unity's Debug.LogError writes to its own
        /// console and log.
        /// </summary>
        public static void LogError(string text) => Console.Error.WriteLine(text);
    }
}

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
        // Nothing puts roofs on a map here.
        public bool Roofed(Map map) => false;
        public override bool Equals(object o) => o is IntVec3 v && v.x == x && v.y == y && v.z == z;
        public override int GetHashCode() => (x * 7919 + y) * 7919 + z;
        public override string ToString() => $"({x}, {y}, {z})";
        public static IntVec3 FromString(string s) { int[] n = ParseHelper.Ints(s); return new IntVec3(n[0], n[1], n[2]); }
    }

    public struct IntVec2
    {
        public int x, z;
        public IntVec2(int x, int z) { this.x = x; this.z = z; }
        public override string ToString() => $"({x}, {z})";
        public static IntVec2 FromString(string s) { int[] n = ParseHelper.Ints(s); return new IntVec2(n[0], n[1]); }
    }

    public struct Rot4
    {
        static readonly string[] names = { "North", "East", "South", "West" };
        readonly int rot;
        public Rot4(int rot) { this.rot = rot & 3; }
        public int AsInt => rot;
        public override string ToString() => names[rot];
        public static Rot4 FromString(string s) => new Rot4(int.TryParse(s, out int i) ? i : Array.IndexOf(names, s.Trim()));
    }

    public static class ParseHelper
    {
        public static int[] Ints(string s) => s.Trim(' ', '(', ')').Split(',').Select(int.Parse).ToArray();

        public static object FromString(string s, Type type)
        {
            if (type == typeof(string)) return s;
            if (type == typeof(Type)) return GenTypes.GetTypeInAnyAssembly(s.Trim());
            if (type.IsEnum) return Enum.Parse(type, s.Trim());
            MethodInfo parse = type.GetMethod("FromString", new[] { typeof(string) });
            return parse != null ? parse.Invoke(null, new object[] { s }) : Convert.ChangeType(s.Trim(), type, CultureInfo.InvariantCulture);
        }
    }

    public static class Log
    {
        public static void Error(string text) => UnityEngine.Debug.LogError(text);
    }

    public static class Rand
    {
        static readonly Random random = new Random();
        /// <summary>
        /// Random.Next throws when max is below min, and this Rand has no seed to set, unlike
        /// RimWorld's Rand, whose Range returns min when max is not above it.
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Value => (float)random.NextDouble();
        public static int Int => random.Next();
    }

    public static class GenCollection
    {
        // An empty sequence gives the default value.
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            List<T> list = source.ToList();
            return list.ElementAtOrDefault(Rand.Range(0, list.Count));
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items) => set.UnionWith(items);
    }

    /// <summary>The assemblies whose classes the def loader and new maps look through; the mod's is added by its caller.</summary>
    public static class GenTypes
    {
        public static List<Assembly> Assemblies = new List<Assembly> { typeof(Def).Assembly };
        public static IEnumerable<Type> AllTypes => Assemblies.Distinct().SelectMany(a => a.GetTypes());
        public static Type GetTypeInAnyAssembly(string name) => AllTypes.FirstOrDefault(t => t.FullName == name || t.Name == name);
    }
}
