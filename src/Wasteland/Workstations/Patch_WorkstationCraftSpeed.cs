using System;
using System.Linq;
using HarmonyLib;

namespace Wasteland.Workstations
{
    /// <summary>
    /// Adds CraftSpeedMult support to vanilla workstations:
    /// - Reads multiplier from the current block's Properties ("CraftSpeedMult")
    /// - Applies it as a BOOST by shortening the CraftingTimeLeft of the currently running craft
    /// </summary>
    [HarmonyPatch(typeof(TileEntityWorkstation), "UpdateTick")]
    public static class Patch_WorkstationCraftSpeed
    {
        // Capture the last tick time before vanilla updates it (so we can compute delta time).
        private static void Prefix(TileEntityWorkstation __instance, World world, out ulong __state)
        {
            // Holds the tick before the original updates it; the postfix works out the elapsed
            // time from it.
            __state = __instance.lastTickTime; // same private field vanilla reads
        }

        // After the original logic runs, add an EXTRA boost on top of vanilla progress.
        private static void Postfix(TileEntityWorkstation __instance, World world, ulong __state)
        {
            // Look up the block's multiplier
            float mult = GetSpeedMultiplier(__instance);
            // Only boosts; a multiplier of 1 or below, including the 1 returned on any failure,
            // leaves crafting untouched.
            if (mult <= 1f) return;

            if (!__instance.IsCrafting) return;

            // Compute dt ourselves (similar to vanilla: ticks between passes are divided by 20)
            ulong now = GameTimer.Instance.ticks;
            // Game ticks divided by 20 give seconds, e.g. 10 ticks is 0.5 s.
            float dt = (float)(now - __state) / 20f;
            if (dt <= 0f) return;

            // Vanilla already advanced CraftingTimeLeft by dt during this pass.
            // To avoid double-applying the boost, we subtract an "extra" (M-1)*dt.
            float extra = (mult - 1f) * dt; // M-1 portion

            // Example: mult 2 and dt 0.5 gives extra 0.5, so the craft moves 1 s in total this
            // pass.
            if (extra <= 0f) return;

            var q = __instance.queue;
            if (q == null || q.Length == 0) return;

            // The last slot of the queue is taken as the one being crafted.
            var rqi = q[q.Length - 1]; // the in-progress head
            if (rqi != null && rqi.Recipe != null && rqi.Multiplier > 0)
            {
                // Shorten CraftingTimeLeft by 'extra'
                // Can go below zero; the value is not clamped here.
                rqi.CraftingTimeLeft -= extra;
            }
        }

        /// <summary>
        /// Returns 1 when the world, block or a valid positive value is missing, or on any
        /// exception.
        /// </summary>
        private static float GetSpeedMultiplier(TileEntityWorkstation te)
        {
            try
            {
                var world = GameManager.Instance != null ? GameManager.Instance.World : null;
                if (world == null) return 1f;

                var pos = te.ToWorldPos();
                var bv = world.GetBlock(pos);
                var block = bv.Block;
                if (block == null || block.Properties == null) return 1f;

                // Works for most vanilla and modded blocks
                string s;
                if (block.Properties.Values != null &&
                    block.Properties.Values.TryGetValue("CraftSpeedMult", out s))
                {
                    float f;
                    // Parsed with the invariant culture so "1.5" reads the same under any locale.
                    if (float.TryParse(s, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out f) && f > 0f)
                        return f;
                }

                // Fallback (some mods)
                if (block.Properties.Contains("CraftSpeedMult"))
                {
                    var s2 = block.Properties.GetString("CraftSpeedMult");
                    float f2;
                    if (float.TryParse(s2, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out f2) && f2 > 0f)
                        return f2;
                }
            }
            catch
            {
                // swallow and just use 1x
            }
            return 1f;
        }
    }
}
