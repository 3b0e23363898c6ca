/*
 * Harmony patches, applied once at startup, hook the game's study action and the codex's check for
 * whether a research project is hidden. Each study adds its amount to a per-save component, keyed
 * by the studied thing's def or, for mutant pawns, by the mutant def. When the codex asks whether
 * a project is hidden, the prefix finds the first codex entry that discovers that project. It sums
 * the recorded study for that entry's linked mutant or studiable linked things, and keeps the
 * project hidden while the sum is below the threshold. That threshold is copied from the mod
 * settings when a game starts or a save loads.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace AnomalyStudyReveal
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatchLoader
    {
        static HarmonyPatchLoader()
        {
            // PatchAll applies every HarmonyPatch-attributed class in this assembly, here the
            // study postfix and the codex prefix.
            new Harmony("AnomalyStudyReveal").PatchAll();
        }
    }

    public class StudyTrackerComponent: GameComponent
    {
        /// <summary>
        /// Threshold used by the codex prefix; on load it is replaced with the current mod setting
        /// rather than kept from the save.
        /// </summary>
        public int studyRequired = -1;
        /// <summary>
        /// Running totals summed across all individual things sharing a def.
        /// </summary>
        public Dictionary<ThingDef, float> entityStudyAmounts = new Dictionary<ThingDef, float>();
        public Dictionary<MutantDef, float> mutantStudyAmounts = new Dictionary<MutantDef, float>();

        public StudyTrackerComponent(Game game){
            studyRequired = LoadedModManager.GetMod<AnomalyStudyReveal>().settings.studyRequired;
        }

        public void RecordStudy(ThingDef def, float amount)
        {
            // Non-positive amounts are ignored, so totals can only grow.
            if (def == null || amount <= 0f)
                return;
            
            // Seeding with zero is needed because reading a missing key through the indexer for +=
            // would throw.
            if (!entityStudyAmounts.ContainsKey(def))
                entityStudyAmounts[def] = 0f;
            
            entityStudyAmounts[def] += amount;
        }

        public void RecordMutantStudy(MutantDef def, float amount)
        {
            if (def == null || amount <= 0f)
                return;
            
            if (!mutantStudyAmounts.ContainsKey(def))
                mutantStudyAmounts[def] = 0f;
            
            mutantStudyAmounts[def] += amount;
        }

        public float GetStudyAmount(ThingDef def)
        {
            if (def != null && entityStudyAmounts.TryGetValue(def, out float amount))
                return amount;
            return 0f;
        }

        public float GetMutantStudyAmount(MutantDef def)
        {
            if (def != null && mutantStudyAmounts.TryGetValue(def, out float amount))
                return amount;
            return 0f;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref studyRequired, "studyRequired", -1);
            Scribe_Collections.Look(ref entityStudyAmounts, "entityStudyAmounts", LookMode.Def, LookMode.Value);
            Scribe_Collections.Look(ref mutantStudyAmounts, "mutantStudyAmounts", LookMode.Def, LookMode.Value);
            
            // Loading can leave these dictionaries null; empty ones keep later lookups and records
            // from throwing.
            if (Scribe.mode == LoadSaveMode.PostLoadInit && entityStudyAmounts == null)
                entityStudyAmounts = new Dictionary<ThingDef, float>();
            if (Scribe.mode == LoadSaveMode.PostLoadInit && mutantStudyAmounts == null)
                mutantStudyAmounts = new Dictionary<MutantDef, float>();

            // The saved value is overwritten, so the slider governs every loaded game: saved 10
            // with setting 30 becomes 30.
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
                studyRequired = LoadedModManager.GetMod<AnomalyStudyReveal>().settings.studyRequired;
        }
    }

    /// <summary>
    /// Placed on codex entry defs to tie an entry to a mutant kind, since mutant study is tracked
    /// by MutantDef rather than ThingDef.
    /// </summary>
    public class LinkedMutants: DefModExtension
    {
        public MutantDef mutant;
    }

    [HarmonyPatch(typeof(CompStudiable), "Study")]
    public static class CompStudiable_Study_Patch
    {
        public static void Postfix(CompStudiable __instance, float studyAmount)
        {
            if (__instance.parent is null || __instance.parent.def is null)
                return;
            
            var tracker = Current.Game.GetComponent<StudyTrackerComponent>();

            // Mutant pawns are credited to their mutant def, so each mutant kind accumulates
            // separately from the pawn's thing def.
            if (__instance.parent is Pawn p && p.IsMutant)
            {
                    tracker?.RecordMutantStudy(p.mutant.Def, studyAmount);
            }
            else
            {
                tracker?.RecordStudy(__instance.parent.def, studyAmount);
            }
        }
    }

    [HarmonyPatch(typeof(EntityCodex), nameof(EntityCodex.Hidden))]
    public static class EntityCodex_Hidden_Patch
    {
        /// <summary>
        /// Returning false skips the original method and uses __result; returning true lets the
        /// game decide.
        /// </summary>
        public static bool Prefix(EntityCodex __instance, ResearchProjectDef def, ref bool __result)
        {
            // Finished projects are always shown.
            if (def.IsFinished)
            {
                __result = false;
                return false;
            }
            var tracker = Current.Game.GetComponent<StudyTrackerComponent>();
            
            foreach (EntityCodexEntryDef entry in DefDatabase<EntityCodexEntryDef>.AllDefs)
            {
                // Only the first matching entry counts, because both branches below return.
                if (entry.discoveredResearchProjects.NotNullAndContains(def))
                {
                    bool hasStudiable = false;
                    float totalStudy = 0f;
                    
                    // A mutant link takes precedence; the entry's linkedThings are then ignored.
                    if (entry.HasModExtension<LinkedMutants>())
                    {
                        hasStudiable = true;
                        totalStudy += tracker.GetMutantStudyAmount(entry.GetModExtension<LinkedMutants>().mutant);
                    }
                    else if (entry.linkedThings != null)
                    {
                        foreach (ThingDef thing in entry.linkedThings)
                        {
                            // Only studiable things count: two linked things, one studiable with
                            // 12 recorded, gives a total of 12.
                            if (thing.HasComp<CompStudiable>())
                            {
                                hasStudiable = true;
                                totalStudy += tracker.GetStudyAmount(thing);
                            }
                        }
                    }
                    
                    if (hasStudiable)
                    {
                        // With 12 studied and 30 required the project stays hidden; at 30 it is
                        // shown.
                        __result = totalStudy < tracker.studyRequired;
                        return false;
                    }
                    // Entries with nothing studiable fall back to the game's own rule.
                    return true;   
                }
            }
            
            return true;
        }
    }
}
