/*
 * Replaces XUiC_SubtitlesDisplay.DisplaySubtitle outright. The prefix opens the subtitles window
 * if it is closed, sets the text for a duration with a small floor, and clears the primary
 * player's current tooltip. The game's own method never runs.
 */
using HarmonyLib;
using UnityEngine;

[HarmonyPatch(typeof(XUiC_SubtitlesDisplay))]
public static class Patch_Subtitles_MinDuration
{
    [HarmonyPrefix]
    [HarmonyPatch(nameof(XUiC_SubtitlesDisplay.DisplaySubtitle))]
    public static bool DisplaySubtitle_Prefix(
        LocalPlayerUI ui,
        string speakerText,
        string contentText,
        float duration,
        bool centerAlign)
    {
        var subtitleDisplay = XUiC_SubtitlesDisplay.GetInstance(ui.xui);
        // With no display instance, nothing is shown and the original method is still skipped.
        if (subtitleDisplay != null)
        {
            ui.windowManager.OpenIfNotOpen("SubtitlesDisplay", false, false, false);

            // A zero or negative duration becomes 0.002 s. A duration of 3 s becomes 3.001 s.
            float shownDuration = Mathf.Max(duration, 0.001f) + 0.001f; // tiny buffer
            subtitleDisplay.SetSubtitle(speakerText, contentText, shownDuration, centerAlign);

            // clear the current tooltip
            if (GameManager.Instance.World != null)
            {
                // The tooltip is cleared only when a world and a primary player exist.
                var player = GameManager.Instance.World.GetPrimaryPlayer();
                var tooltipWindowManager = player != null ? player.PlayerUI.nguiWindowManager : null;
                if (tooltipWindowManager != null)
                    GameManager.Instance.ClearCurrentTooltip(tooltipWindowManager);
            }
        }
        return false; // skip original
    }
}
