/*
 * Each time the skill window group opens, perk visibility is brought up to date before display.
 * The window is refreshed only on change, and the Update poll waits 0.25 s.
 */
using HarmonyLib;
using UnityEngine;

[HarmonyPatch(typeof(XUiC_SkillWindowGroup), "OnOpen")]
public static class Patch_HideUntilLearned_OnOpen
{
    [HarmonyPrefix]
    static void Prefix(XUiC_SkillWindowGroup __instance)
    {
        try
        {
            var player = GameManager.Instance?.World?.GetPrimaryPlayer();
            if (HideUntilLearnedCore.Apply(player))
                HideUntilLearnedCore.TryRefresh(__instance);

            HideUntilLearnedCore.ScheduleNextPoll(0.25f);
        }
        catch { /* no-op */ }
    }
}
