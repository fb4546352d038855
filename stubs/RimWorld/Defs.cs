// Stands in for the game: its defs, the def database, and the host's loading of a mod folder
// (About/About.xml, the assemblies in Assemblies/, the XML in Defs/) and its startup classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Verse
{
    public class Def
    {
        public string defName;

        public override string ToString() => defName;
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new List<CompProperties>();
        public List<VerbProperties> verbs = new List<VerbProperties>();
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(HediffWithComps);
        public List<HediffCompProperties> comps = new List<HediffCompProperties>();
        public bool tendable;
        public float bleedRate;
    }

    public class PawnKindDef : Def
    {
    }

    public class SoundDef : Def
    {
    }

    public class EffecterDef : Def
    {
        public Effecter Spawn() => new Effecter(this);
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class HediffCompProperties
    {
        public Type compClass;
    }

    public class VerbProperties
    {
        public Type verbClass;
        public ThingDef defaultProjectile;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static void Add(T def) => defs.Add(def);

        public static T GetNamedSilentFail(string defName) => defs.FirstOrDefault(d => d.defName == defName);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public static class LoadedModManager
    {
        private static readonly List<Assembly> assemblies = new List<Assembly> { typeof(Def).Assembly };
        private static readonly List<Action> crossRefs = new List<Action>();

        // Loads the mod whose folder is root as the game does: its manifest, its assemblies, every
        // def in Defs/ (def references resolved once all files are read), then its startup classes.
        public static void LoadMod(string root)
        {
            var about = new XmlDocument();
            about.Load(Path.Combine(root, "About", "About.xml"));
            List<Assembly> mod = Directory.GetFiles(Path.Combine(root, "Assemblies"), "*.dll").Select(Assembly.LoadFrom).ToList();
            assemblies.AddRange(mod);
            int count = 0;
            foreach (string file in Directory.GetFiles(Path.Combine(root, "Defs"), "*.xml", SearchOption.AllDirectories))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    // Attributes such as Name, ParentName and Abstract are ignored here, so every
                    // element becomes its own def, while RimWorld's loader resolves inheritance
                    // and registers no abstract def.
                    Type type = FindType(element.Name);
                    object def = Activator.CreateInstance(type);
                    Fill(def, element);
                    typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new[] { def });
                    count++;
                }
            }
            crossRefs.ForEach(resolve => resolve());
            crossRefs.Clear();
            Log.Message($"Loaded {about.SelectSingleNode("ModMetaData/name").InnerText}: {count} defs, {string.Join(", ", mod.Select(a => a.GetName().Name))}");
            foreach (Type type in mod.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        private static Type FindType(string name) => assemblies.SelectMany(a => a.GetTypes()).First(t => t.FullName == name || t.Name == name);

        private static void Fill(object obj, XmlElement element)
        {
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                // An element that names no field leaves field null, and reading FieldType then
                // throws, while RimWorld logs an XML error and goes on.
                FieldInfo field = obj.GetType().GetField(child.Name);
                Read(child, field.FieldType, value => field.SetValue(obj, value));
            }
        }

        // Reads one element as a value of type: a def by its defName, a list from its <li> items,
        // a plain value from its text, or an object (of the Class attribute's type if given).
        private static void Read(XmlElement element, Type type, Action<object> set)
        {
            string text = element.InnerText.Trim();
            if (typeof(Def).IsAssignableFrom(type))
            {
                // A defName that matches no def sets null without any message, while RimWorld logs
                // a failed cross-reference.
                crossRefs.Add(() => set(typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { text })));
            }
            else if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (XmlElement item in element.ChildNodes.OfType<XmlElement>())
                {
                    int index = list.Add(null);
                    Read(item, type.GetGenericArguments()[0], value => list[index] = value);
                }
                set(list);
            }
            else if (type == typeof(string))
            {
                set(text);
            }
            else if (type == typeof(Type))
            {
                set(FindType(text));
            }
            else if (type == typeof(IntRange))
            {
                string[] parts = text.Split('~');
                set(new IntRange(int.Parse(parts[0]), int.Parse(parts[parts.Length - 1])));
            }
            else if (type.IsPrimitive)
            {
                set(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            }
            else
            {
                string className = element.GetAttribute("Class");
                object obj = Activator.CreateInstance(className.Length > 0 ? FindType(className) : type);
                Fill(obj, element);
                set(obj);
            }
        }
    }
}
