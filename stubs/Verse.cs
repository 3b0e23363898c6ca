// Stand-in for the game (Verse), only as far as the mod and the example call it. The screen is the
// console: a label prints its text.
using UnityEngine;

namespace Verse;

public abstract class Mod
{
    private ModSettings modSettings;
    public Mod(ModContentPack content) => LoadedModManager.runningMods[GetType()] = this;
    private string SettingsFile => Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + GetType().Name + ".xml");

    public T GetSettings<T>() where T : ModSettings, new()
    {
        // Each call builds new settings and rereads the file, whereas the game's GetSettings keeps
        // and returns the instance it loaded the first time.
        modSettings = new T();
        if (File.Exists(SettingsFile))
            Scribe.LoadFile(SettingsFile, modSettings);
        return (T)modSettings;
    }

    public void WriteSettings()
    {
        Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
        Scribe.SaveFile(SettingsFile, modSettings);
    }

    public virtual void DoSettingsWindowContents(Rect inRect) { }
    public virtual string SettingsCategory() => "";
}

public abstract class ModSettings : IExposable { public virtual void ExposeData() { } }

public class ModContentPack { }

public static class LoadedModManager
{
    internal static Dictionary<Type, Mod> runningMods = new();
    public static T GetMod<T>() where T : Mod => (T)runningMods[typeof(T)];
}

public static class GenFilePaths { public static string ConfigFolderPath = Path.Combine(Path.GetTempPath(), "GameConfig"); }

public enum GameFont { Tiny, Small }

public static class Text { public static GameFont Font; }

public static class Widgets
{
    public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect) { }
    public static void EndScrollView() { }
}

public class Listing_Standard
{
    /// <summary>Where the user drags the next slider; null leaves it at its value.</summary>
    public static float? dragTo;
    public void Begin(Rect rect) { }
    public void End() { }
    public void Label(string label) => Console.WriteLine(label);
    public void Gap(float gapHeight = 12f) { }

    public float Slider(float val, float min, float max)
    {
        val = dragTo ?? val;
        dragTo = null;
        return Math.Max(min, Math.Min(max, val));
    }
}

public class Def
{
    public string defName;
    public List<DefModExtension> modExtensions;
    public bool HasModExtension<T>() where T : DefModExtension => GetModExtension<T>() != null;
    public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
}

public class DefModExtension { }

public static class DefDatabase<T> where T : Def
{
    private static List<T> defs = new();
    public static IEnumerable<T> AllDefs => defs;
    public static void Add(T def) => defs.Add(def);
    /// <summary>
    /// A missing name gives null quietly here, where the game's GetNamed also logs an error;
    /// Program relies on this null to tell a thing from a mutant and to add new projects.
    /// </summary>
    public static T GetNamed(string defName) => defs.Find(d => d.defName == defName);
}

public class CompProperties { public Type compClass; }

public class ThingDef : Def
{
    public List<CompProperties> comps = new();
    public bool HasComp<T>() where T : ThingComp => comps.Any(c => typeof(T).IsAssignableFrom(c.compClass));
}

public class MutantDef : Def { }

public class ResearchProjectDef : Def { public bool IsFinished { get; set; } }

public static class GenCollection { public static bool NotNullAndContains<T>(this IEnumerable<T> list, T element) => list != null && list.Contains(element); }

[AttributeUsage(AttributeTargets.Class)]
public class StaticConstructorOnStartup : Attribute { }

public static class Current { public static Game Game; }

public abstract class GameComponent : IExposable { public virtual void ExposeData() { } }

/// <summary>Holds one of every GameComponent class of the running mods, new or loaded.</summary>
public class Game : IExposable
{
    public List<GameComponent> components;

    public Game() => components = LoadedModManager.runningMods.Values.Select(m => m.GetType().Assembly).Distinct()
        .SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(GameComponent)))
        .Select(t => (GameComponent)Activator.CreateInstance(t, this)).ToList();

    public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

    public void ExposeData()
    {
        foreach (GameComponent component in components)
            if (Scribe.EnterNode(component.GetType().Name))
            {
                component.ExposeData();
                Scribe.ExitNode();
            }
    }
}

public class ThingWithComps { public ThingDef def; }

public class ThingComp { public ThingWithComps parent; }

public class Pawn : ThingWithComps
{
    public Pawn_MutantTracker mutant;
    public bool IsMutant => mutant != null;
}

public class Pawn_MutantTracker { public MutantDef Def; }
