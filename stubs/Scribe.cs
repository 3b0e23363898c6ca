// Stand-in for the game's saving: writes and reads real XML files, a loading pass then a post-load pass.
using System.Globalization;
using System.Xml.Linq;

namespace Verse;

public interface IExposable { void ExposeData(); }

public enum LoadSaveMode { Inactive, Saving, LoadingVars, PostLoadInit }

public enum LookMode { Value, Def }

public static class Scribe
{
    public static LoadSaveMode mode;
    internal static XElement node;

    public static void SaveFile(string file, IExposable root)
    {
        node = new XElement("savegame");
        mode = LoadSaveMode.Saving;
        root.ExposeData();
        node.Save(file);
        mode = LoadSaveMode.Inactive;
    }

    public static void LoadFile(string file, IExposable root)
    {
        node = XElement.Load(file);
        mode = LoadSaveMode.LoadingVars;
        root.ExposeData();
        mode = LoadSaveMode.PostLoadInit;
        root.ExposeData();
        mode = LoadSaveMode.Inactive;
    }

    public static bool EnterNode(string name)
    {
        if (mode == LoadSaveMode.Saving)
            node.Add(new XElement(name));
        XElement child = node.Element(name);
        node = child ?? node;
        return child != null;
    }

    public static void ExitNode() => node = node.Parent;

    internal static string Write(object value, LookMode mode) =>
        mode == LookMode.Def ? ((Def)value).defName : Convert.ToString(value, CultureInfo.InvariantCulture);

    internal static object Read(XElement e, Type type, LookMode mode) => mode == LookMode.Def
        ? typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamed").Invoke(null, [e.Value])
        : Convert.ChangeType(e.Value, type, CultureInfo.InvariantCulture);
}

public static class Scribe_Values
{
    /// <summary>
    /// Unlike the game's Scribe_Values.Look, which skips writing a value equal to its default, this
    /// stub writes every value when saving.
    /// </summary>
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        if (Scribe.mode == LoadSaveMode.Saving)
            Scribe.node.Add(new XElement(label, Scribe.Write(value, LookMode.Value)));
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
            value = Scribe.node.Element(label) is XElement e ? (T)Scribe.Read(e, typeof(T), LookMode.Value) : defaultValue;
    }
}

public static class Scribe_Collections
{
    /// <summary>Dictionaries: one li a pair, with its key and value.</summary>
    public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
    {
        if (Scribe.mode == LoadSaveMode.Saving)
            Scribe.node.Add(new XElement(label, dict.Select(p => new XElement("li",
                new XElement("key", Scribe.Write(p.Key, keyLookMode)), new XElement("value", Scribe.Write(p.Value, valueLookMode))))));
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
            dict = Scribe.node.Element(label)?.Elements().ToDictionary(li => (K)Scribe.Read(li.Element("key"), typeof(K), keyLookMode),
                li => (V)Scribe.Read(li.Element("value"), typeof(V), valueLookMode));
    }
}
