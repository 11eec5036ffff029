/*
 * After each skill window group Update, reapplies the hide state at most every 0.5 s. The next
 * poll is scheduled before the work is done, so a failure still waits out the interval.
 */
using HarmonyLib;
using UnityEngine;

[HarmonyPatch(typeof(XUiC_SkillWindowGroup), "Update")]
public static class Patch_HideUntilLearned_Update
{
    [HarmonyPostfix]
    static void Postfix(XUiC_SkillWindowGroup __instance, float _dt)
    {
        try
        {
            if (!HideUntilLearnedCore.ShouldPoll()) return;
            HideUntilLearnedCore.ScheduleNextPoll(0.50f); // poll twice per second

            var player = GameManager.Instance?.World?.GetPrimaryPlayer();
            if (HideUntilLearnedCore.Apply(player))
                HideUntilLearnedCore.TryRefresh(__instance);
        }
        catch { /* no-op */ }
    }
}
