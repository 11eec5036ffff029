/*
 * Keeps each perk in HideUntilLearnedConfig.PerkNames hidden while the player's level in it is 0,
 * and shows it once the level reaches 1. It does this by setting ProgressionClass.Hidden. The
 * skill-window patches call Apply and, when it reports a change, call TryRefresh to redraw. A
 * shared next-poll time limits how often the Update patch does this work.
 */
using System;
using System.Reflection;
using UnityEngine;

internal static class HideUntilLearnedCore
{
    private static float s_nextPoll;

    /// <summary>
    /// Requests below 0.05 s are raised to 0.05 s. For example, ScheduleNextPoll(0.5f) at 100 s
    /// makes ShouldPoll true from 100.5 s.
    /// </summary>
    public static void ScheduleNextPoll(float seconds) => s_nextPoll = Time.realtimeSinceStartup + Mathf.Max(0.05f, seconds);
    public static bool ShouldPoll() => Time.realtimeSinceStartup >= s_nextPoll;

    public static bool Apply(EntityPlayerLocal player)
    {
        // A player or progression that is not yet available counts as no change.
        if (player == null || player.Progression == null) return false;

        bool changed = false;
        foreach (var name in HideUntilLearnedConfig.PerkNames)
        {
            // ProgressionValue wrapper
            ProgressionValue pv = player.Progression.GetProgressionValue(name);
            if (pv == null) continue;

            // PC holds the Hidden flag
            ProgressionClass pc = pv.ProgressionClass; // property on ProgressionValue
            if (pc == null) continue;

            // An exception while reading Level counts as level 0, so the perk is hidden.
            int level = GetLevelSafe(pv);

            // Hide when 0, show when >= 1
            bool desiredHidden = (level <= 0);

            // Hidden is written only when it differs, which lets the return value report whether
            // anything changed.
            if (pc.Hidden != desiredHidden)
            {
                pc.Hidden = desiredHidden;
                changed = true;
            }
        }
        return changed;
    }

    // guard for safety
    private static int GetLevelSafe(ProgressionValue pv)
    {
        try { return pv.Level; } catch { return 0; }
    }

    public static void TryRefresh(XUiC_SkillWindowGroup g)
    {
        if (g == null) return;
        var t = g.GetType();
        string[] names = { "Refresh", "RefreshSkills", "RefreshDisplayedSkills", "BuildSkills", "InitSkills" };
        // Every listed parameterless method that exists is invoked, not just the first. A failure
        // in one is swallowed so the rest still run.
        foreach (var n in names)
        {
            var m = t.GetMethod(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (m != null) { try { m.Invoke(g, null); } catch { } }
        }
    }
}
