/*
 * When the skill window group initializes, reapplies the hide state for the primary player and
 * redraws if it changed. It then delays the next Update poll by 0.25 s, swallowing any exception.
 */
using HarmonyLib;
using UnityEngine;

[HarmonyPatch(typeof(XUiC_SkillWindowGroup), "Init")]
public static class Patch_HideUntilLearned_Init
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
