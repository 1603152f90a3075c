// Stand-in for the game's API (Verse): saving IExposable objects to an XML file and loading them back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public enum LookMode { Value, Deep }

    public static class Scribe
    {
        public static bool saving;
        public static XElement node;

        public static void Save(IExposable obj, string path)
        {
            saving = true;
            node = new XElement("savegame");
            obj.ExposeData();
            node.Save(path);
        }

        public static void Load(IExposable obj, string path)
        {
            saving = false;
            node = XElement.Load(path);
            obj.ExposeData();
        }

        /// <summary>Saves obj into a new child element, or loads it from the child of that name.</summary>
        public static void Look(IExposable obj, string label)
        {
            XElement e = saving ? new XElement(label) : node.Element(label);
            if (saving) node.Add(e);
            if (e != null) Expose(obj, e);
        }

        internal static void Expose(IExposable obj, XElement at)
        {
            XElement outer = node;
            node = at;
            obj.ExposeData();
            node = outer;
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label)
        {
            // A missing element leaves value unchanged on load, where RimWorld's
            // Scribe_Values.Look resets it to its default; on save, only null is skipped.
            if (Scribe.saving) { if (value != null) Scribe.node.Add(new XElement(label, value)); }
            else if (Scribe.node.Element(label) is XElement e) value = (T)ParseHelper.FromString(e.Value, typeof(T));
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            string name = value?.defName;
            Scribe_Values.Look(ref name, label);
            if (!Scribe.saving && name != null) value = DefDatabase<T>.GetNamed(name);
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>Deep entries are made with ctorArgs as their constructor's arguments when loading.</summary>
        public static void Look<T>(ref List<T> list, string label, LookMode mode, params object[] ctorArgs)
        {
            if (Scribe.saving)
            {
                // A null list writes nothing here, while RimWorld writes a null marker and loads
                // the list back as null.
                if (list == null) return;
                var e = new XElement(label);
                Scribe.node.Add(e);
                foreach (T item in list)
                {
                    var li = new XElement("li");
                    e.Add(li);
                    if (mode == LookMode.Deep) Scribe.Expose((IExposable)item, li);
                    else li.Add(item);
                }
            }
            else if (Scribe.node.Element(label) is XElement e)
            {
                list = e.Elements("li").Select(li =>
                {
                    if (mode == LookMode.Value) return (T)ParseHelper.FromString(li.Value, typeof(T));
                    T item = (T)Activator.CreateInstance(typeof(T), ctorArgs);
                    Scribe.Expose((IExposable)item, li);
                    return item;
                }).ToList();
            }
        }
    }
}
