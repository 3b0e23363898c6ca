// Stand-in for the game's Anomaly classes (RimWorld): only what the mod and the example call.
using Verse;

namespace RimWorld;

public class EntityCodexEntryDef : Def
{
    public List<ResearchProjectDef> discoveredResearchProjects;
    public List<ThingDef> linkedThings;
}

public class CompStudiable : ThingComp
{
    /// <summary>The game's knowledge gain is out of this stand-in's scope.</summary>
    public void Study(Pawn studier, float studyAmount, float anomalyKnowledgeAmount = 0f) { }
}

public class EntityCodex
{
    /// <summary>The game's rule: a project that a codex entry discovers stays hidden until that entry
    /// is discovered, and no entry is discovered in this stand-in.</summary>
    public bool Hidden(ResearchProjectDef def) =>
        DefDatabase<EntityCodexEntryDef>.AllDefs.Any(e => e.discoveredResearchProjects.NotNullAndContains(def));
}
