// Stand-in for the game's API (Verse): defs, their databases and the loader that reads Defs XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public List<DefModExtension> modExtensions;
        public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
    }

    public class DefModExtension
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        static readonly List<T> defs = new List<T>();
        public static IEnumerable<T> AllDefs => defs;
        /// <summary>
        /// A second def with the same defName is simply appended and GetNamed returns the first,
        /// while RimWorld's DefDatabase reports the duplicate name as an error.
        /// </summary>
        public static void Add(T def) => defs.Add(def);

        public static T GetNamed(string defName)
        {
            T def = defs.Find(d => d.defName == defName);
            if (def == null) Log.Error("No " + typeof(T).Name + " named " + defName);
            return def;
        }
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(Thing);
        public bool useHitPoints = true;
        public int hitPoints = 100;
        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class TerrainDef : Def
    {
    }

    public class CompProperties
    {
        public Type compClass;
    }

    /// <summary>
    /// Reads each Defs XML file: an element's name is its def's class, child elements fill public
    /// fields; a field of a def type is linked by defName once every file is read.
    /// </summary>
    public static class DefLoader
    {
        public static void LoadDefs(params string[] folders)
        {
            var links = new List<Action>();
            foreach (string file in folders.SelectMany(f => Directory.GetFiles(f, "*.xml", SearchOption.AllDirectories)).OrderBy(f => f))
            {
                foreach (XElement e in XDocument.Load(file).Root.Elements())
                {
                    Type type = GenTypes.GetTypeInAnyAssembly(e.Name.LocalName);
                    Database(type, "Add", Read(e, type, links));
                }
            }
            links.ForEach(link => link());
        }

        static object Database(Type type, string method, object arg) =>
            typeof(DefDatabase<>).MakeGenericType(type).GetMethod(method).Invoke(null, new[] { arg });

        static object Read(XElement e, Type type, List<Action> links)
        {
            // Only the Class attribute is read; ParentName and Abstract are ignored, so def
            // inheritance in XML, which RimWorld's loader supports, has no effect here.
            if (e.Attribute("Class") != null) type = GenTypes.GetTypeInAnyAssembly(e.Attribute("Class").Value);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (XElement li in e.Elements("li")) list.Add(Read(li, type.GetGenericArguments()[0], links));
                return list;
            }
            if (type == typeof(string) || type == typeof(Type) || type.IsValueType) return ParseHelper.FromString(e.Value, type);
            object obj = Activator.CreateInstance(type);
            foreach (XElement child in e.Elements())
            {
                FieldInfo field = type.GetField(child.Name.LocalName);
                if (field == null) Log.Error(type.Name + " has no field " + child.Name.LocalName);
                else if (typeof(Def).IsAssignableFrom(field.FieldType)) links.Add(() => field.SetValue(obj, Database(field.FieldType, "GetNamed", child.Value.Trim())));
                else field.SetValue(obj, Read(child, field.FieldType, links));
            }
            return obj;
        }
    }
}
