// The game's part and no more: creates the mod and runs its start-up as the game does, holds the defs
// its data would, then plays each line of standard input (commands in README).
using System.Runtime.CompilerServices;
using AnomalyStudyReveal;
using RimWorld;
using UnityEngine;
using Verse;

public static class Program
{
    /// <summary>
    /// All types of the assembly that holds HarmonyPatchLoader; Start searches it for the start-up
    /// classes and "restart" searches it for the one Mod subclass it creates.
    /// </summary>
    private static readonly Type[] modTypes = typeof(HarmonyPatchLoader).Assembly.GetTypes();

    public static void Main()
    {
        // Start runs before any input is read, so every command finds the mod, its patches and the
        // defs in place; the loop ends when ReadLine returns null at the end of input.
        Start();
        for (string line; (line = Console.ReadLine()) != null;)
            Run(line);
    }

    public static void Start()
    {
        // The mod is created first, so its constructor has registered it in LoadedModManager
        // before any start-up class constructor runs.
        Run("restart");
        // The runtime runs a type's static constructor at most once, so calling Start a second
        // time would not run these again.
        foreach (Type type in modTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        // Only Revenant gets the CompStudiable properties, so studying it records; Chair has no
        // comps and its "study" commands do nothing.
        ThingDef revenant = Add(new ThingDef { defName = "Revenant", comps = Studiable() }), chair = Add(new ThingDef { defName = "Chair" });
        // Revenant appears in the first two entries and Chair in the first and third;
        // RevenantResearch is discovered by both the first and the second entry.
        Add(new EntityCodexEntryDef { linkedThings = [revenant, chair], discoveredResearchProjects = Projects("RevenantResearch") });
        // Only this entry links a mutant, Ghoul, which "study Ghoul" finds through
        // DefDatabase<MutantDef>.
        Add(new EntityCodexEntryDef { linkedThings = [revenant], discoveredResearchProjects = Projects("GhoulResearch", "RevenantResearch"),
            modExtensions = [new LinkedMutants { mutant = Add(new MutantDef { defName = "Ghoul" }) }] });
        Add(new EntityCodexEntryDef { linkedThings = [chair], discoveredResearchProjects = Projects("ChairResearch", "FinishedResearch") });
        // Projects reuses a def by name, so index 1 is the same FinishedResearch def the chair
        // entry discovers; OtherResearch belongs to no entry.
        Projects("OtherResearch", "FinishedResearch")[1].IsFinished = true;
    }

    public static void Run(string line)
    {
        // Arguments sit at fixed places: words[1] is a number, name or file and words[2] a study
        // amount.
        string[] words = line.Split(' ');
        switch (words[0])
        {
            case "settings":
                var mod = LoadedModManager.GetMod<AnomalyStudyReveal.AnomalyStudyReveal>();
                Console.WriteLine(mod.SettingsCategory());
                // The next Slider call in the settings window takes this value and then clears
                // dragTo.
                Listing_Standard.dragTo = float.Parse(words[1]);
                mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
                // Saved into the config folder, so a later "restart" reads the value back.
                mod.WriteSettings();
                Console.WriteLine("setting " + mod.settings.studyRequired);
                break;
            // The new instance replaces the old one in runningMods and reads its settings file
            // again.
            case "restart": Activator.CreateInstance(modTypes.First(t => t.IsSubclassOf(typeof(Mod))), new ModContentPack()); break;
            case "newgame": Current.Game = new Game(); break;
            case "save": Scribe.SaveFile(words[1], Current.Game); break;
            // The new Game is assigned to Current.Game before LoadFile runs, so its components
            // exist when the saved values are read into them.
            case "load": Scribe.LoadFile(words[1], Current.Game = new Game()); break;
            case "study":
                // A name that is no ThingDef becomes a Pawn with a studiable, nameless def whose
                // mutant tracker holds the MutantDef of that name; "study Ghoul 5" gives IsMutant
                // true and mutant.Def Ghoul.
                ThingWithComps thing = DefDatabase<ThingDef>.GetNamed(words[1]) is ThingDef def ? new() { def = def }
                    : new Pawn { def = new() { comps = Studiable() }, mutant = new() { Def = DefDatabase<MutantDef>.GetNamed(words[1]) } };
                if (thing.def.HasComp<CompStudiable>())
                    new CompStudiable { parent = thing }.Study(null, float.Parse(words[2]));
                break;
            case "codex":
                // Prints the new game's threshold, then each project in the order Start added
                // them.
                Console.WriteLine("threshold " + Current.Game.GetComponent<StudyTrackerComponent>().studyRequired);
                foreach (ResearchProjectDef project in DefDatabase<ResearchProjectDef>.AllDefs)
                    Console.WriteLine(project.defName + (new EntityCodex().Hidden(project) ? " hidden" : " shown"));
                break;
        }
    }

    /// <summary>
    /// A name already in the database gives the existing def; otherwise a new one is added, so
    /// names shared between calls share one def.
    /// </summary>
    private static List<ResearchProjectDef> Projects(params string[] names) =>
        names.Select(n => DefDatabase<ResearchProjectDef>.GetNamed(n) ?? Add(new ResearchProjectDef { defName = n })).ToList();

    private static List<CompProperties> Studiable() => [new() { compClass = typeof(CompStudiable) }];

    /// <summary>
    /// Returns its argument so a def can be added and bound in one expression.
    /// </summary>
    private static T Add<T>(T def) where T : Def
    {
        DefDatabase<T>.Add(def);
        return def;
    }
}
