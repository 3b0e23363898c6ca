/*
 * Registers the mod's settings page, whose slider sets the study threshold. The value is stored
 * through ModSettings and copied into the tracker component when a game starts or a save loads.
 */
using UnityEngine;
using Verse;

namespace AnomalyStudyReveal;

public class AnomalyStudyReveal: Mod
{
    /// <summary>
    /// Static so the scroll offset persists between redraws of the window.
    /// </summary>
    private static Vector2 scrollPosition;
    public readonly AnomalyStudyRevealSettings settings;

    public AnomalyStudyReveal(ModContentPack content) : base(content)
    {
        settings = GetSettings<AnomalyStudyRevealSettings>();
    }

    public override void DoSettingsWindowContents(Rect inRect)
    {
        // Subtracting 16 leaves room for the vertical scroll bar.
        Rect viewRect = new Rect(0f, 0f, inRect.width - 16f, inRect.height);
        Listing_Standard list = new Listing_Standard();
        
        Widgets.BeginScrollView(inRect, ref scrollPosition, viewRect);
        list.Begin(viewRect);

        Text.Font = GameFont.Tiny;
        list.Label("Changes only apply after you restart the game.");
        
        list.Gap();

        Text.Font = GameFont.Small;
        list.Label("Study required on related entity before unlocking research (currently " + settings.studyRequired + ")");
        list.Gap(2);
        // The slider returns a float; the cast truncates it to a whole number from 1 to 100.
        settings.studyRequired = (int)list.Slider(settings.studyRequired, 1, 100);

        
        list.End();
        Widgets.EndScrollView();

        base.DoSettingsWindowContents(inRect);
    }

    public override string SettingsCategory() => "Anomaly Study Reveal";
}

public class AnomalyStudyRevealSettings: ModSettings
{
    /// <summary>
    /// Stays 1 until a value has been chosen and saved.
    /// </summary>
    public int studyRequired = 1;
    public override void ExposeData()
    {
        Scribe_Values.Look(ref studyRequired, "studyRequired", 1);
        base.ExposeData();
    }
}
