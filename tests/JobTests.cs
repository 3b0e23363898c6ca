// One test a job of ../shared/JOBS.md, then the rules they rest on, played as the example plays the game.
using AnomalyStudyReveal;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// A static constructor runs once, so the defs and the start-up patches are set up once for all
    /// tests.
    /// </summary>
    static JobTests() => Program.Start();

    // Each test starts with nothing saved, the mod created afresh and a new game.
    public JobTests()
    {
        // The assignment moves the config folder into a test-only path before the check;
        // SettingsFile reads ConfigFolderPath on each use, so the mod saves and loads there from
        // now on.
        if (Directory.Exists(GenFilePaths.ConfigFolderPath = Path.GetTempPath() + "JobTests"))
            Directory.Delete(GenFilePaths.ConfigFolderPath, true);
        // With the folder gone, the recreated mod starts from default settings, and the new game
        // has an empty tracker.
        Run("restart", "newgame");
    }

    private static int Setting => LoadedModManager.GetMod<AnomalyStudyReveal.AnomalyStudyReveal>().settings.studyRequired;
    private static StudyTrackerComponent Tracker => Current.Game.GetComponent<StudyTrackerComponent>();
    private static ThingDef Thing(string name) => DefDatabase<ThingDef>.GetNamed(name);
    private static bool Hidden(string project) => new EntityCodex().Hidden(DefDatabase<ResearchProjectDef>.GetNamed(project));

    /// <summary>
    /// Console output is sent to a fresh StringWriter, so the string holds only what these lines
    /// printed.
    /// </summary>
    private static string Run(params string[] lines)
    {
        var screen = new StringWriter();
        Console.SetOut(screen);
        foreach (string line in lines)
            Program.Run(line);
        return screen.ToString();
    }

    [Fact]
    public void SettingsPageSetsTheThreshold()
    {
        // SettingsCategory is printed before the window is drawn, so the mod's name appears in the
        // output.
        Assert.Contains("Anomaly Study Reveal", Run("settings 30"));
        Assert.Equal(30, Setting);
    }

    [Fact]
    public void SettingsPageTruncatesClampsAndShowsTheThreshold()
    {
        // 42.9 is expected to give 42; the next page still shows 42 before the slider moves the
        // value to 500, which is expected to end at 100.
        Run("settings 42.9");
        Assert.Equal(42, Setting);
        Assert.Contains("(currently 42)", Run("settings 500"));
        Assert.Equal(100, Setting);
    }

    [Fact]
    public void SettingsKeptUntilTheNextStart()
    {
        // With no settings file the threshold is expected to be 1.
        Assert.Equal(1, Setting);
        Run("settings 30", "restart");
        Assert.Equal(30, Setting);
    }

    [Fact]
    public void StartUpAppliesBothPatches() => Assert.Equal(2, Harmony.GetAllPatchedMethods().Count());

    [Fact]
    public void StudyRecordedByThingDefOrMutantDefAndZeroOrLessIgnored()
    {
        // The amounts 0 and -3 are expected to add nothing, and Ghoul's 5 to be kept apart from
        // the ThingDef amounts, so only Revenant's 12 is there.
        Run("study Revenant 12", "study Ghoul 5", "study Revenant 0", "study Revenant -3");
        Assert.Equal(12, Tracker.entityStudyAmounts[Thing("Revenant")]);
        Assert.Single(Tracker.entityStudyAmounts);
        Assert.Equal(5, Tracker.GetMutantStudyAmount(DefDatabase<MutantDef>.GetNamed("Ghoul")));
    }

    [Fact]
    public void ResearchHiddenUntilStudied()
    {
        // The setting comes before "newgame" so the new game takes 30; 12 stays below it and 12 +
        // 18 reaches it.
        Run("settings 30", "newgame", "study Revenant 12");
        Assert.True(Hidden("RevenantResearch"));
        Run("study Revenant 18");
        Assert.False(Hidden("RevenantResearch"));
    }

    [Fact]
    public void CodexCountsOnlyStudiableThingsAndLeavesTheRestToTheGame()
    {
        Run("settings 30", "newgame");
        // RecordStudy is called directly because "study Chair" does nothing; the 30 for Chair is
        // expected to reveal neither the chair's project nor the first entry's.
        Tracker.RecordStudy(Thing("Chair"), 30);
        Assert.True(Hidden("RevenantResearch"));
        Assert.True(Hidden("ChairResearch"));
        Assert.False(Hidden("OtherResearch"));
        Assert.False(Hidden("FinishedResearch"));
    }

    [Fact]
    public void CodexCountsOnlyTheMutantOfTheFirstEntry()
    {
        // Revenant's 30 is expected to leave GhoulResearch hidden, and Ghoul's 30 in a fresh game
        // to reveal it while RevenantResearch stays hidden.
        Run("settings 30", "newgame", "study Revenant 30");
        Assert.True(Hidden("GhoulResearch"));
        Run("newgame", "study Ghoul 30");
        Assert.False(Hidden("GhoulResearch"));
        Assert.True(Hidden("RevenantResearch"));
    }

    [Fact]
    public void SavedWithTheGameUnderTheCurrentSetting()
    {
        string file = Path.Combine(GenFilePaths.ConfigFolderPath, "save.xml");
        // The study is saved under a threshold of 10 and loaded after the setting became 30, so
        // the amount comes from the file and the threshold from the setting.
        Run("settings 10", "newgame", "study Revenant 12", "save " + file, "settings 30", "newgame", "load " + file);
        Assert.Equal(12, Tracker.GetStudyAmount(Thing("Revenant")));
        Assert.Equal(30, Tracker.studyRequired);
    }
}
