using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace Wasteland.ItemDropLifetime
{
    /// <summary>
    /// Gives dropped items a lifetime of their own, taken from the item class's TimeStayAfterDrop
    /// property.
    /// </summary>
    [HarmonyPatch]
    public static class PerItemDropLifetime
    {
        // XML property name you’ll add in items.xml
        private const string PropName = "TimeStayAfterDrop";

        // Pull a float from item’s <property>; using Values dictionary is robust
        private static void TryApplyPerItemLifetime(EntityItem ent)
        {
            if (ent == null) return;

            // Assumes itemStack is set; a null stack would throw here.
            ItemStack stack = ent.itemStack;
            ItemValue iv = stack.itemValue;
            if (iv == null) return;

            ItemClass itemClass = iv.ItemClass;
            if (itemClass == null) return;

            // Most items expose properties via Properties (DynamicProperties)
            DynamicProperties props = itemClass.Properties;
            if (props == null) return;

            // We’ll read it via Values to be mod-safe
            float lifetimeSeconds = 0f;

            // The raw Values entry is parsed first; GetFloat is the fallback and any exception it
            // throws counts as no value.
            if (itemClass.Properties.Values != null && itemClass.Properties.Values.ContainsKey(PropName))
            {
                lifetimeSeconds = StringParsers.ParseFloat(itemClass.Properties.Values[PropName], 0, -1, NumberStyles.Any);
            }
            else
            {
                try { lifetimeSeconds = itemClass.Properties.GetFloat(PropName); }
                catch { lifetimeSeconds = 0f; }
            }

            // Zero, negative or missing keeps the lifetime the game set.
            if (lifetimeSeconds <= 0f) return;

            // Override the entity's lifetime so its cleanup uses our value.
            // EntityItem has a private 'lifetime' field; our postfix runs after vanilla init.
            Traverse trv = Traverse.Create(ent).Field("lifetime");
            try
            {
                // A failure to set the field is swallowed, and the game's lifetime stays.
                trv.SetValue(lifetimeSeconds);
            }
            catch
            {
            }
        }

        // Newly spawned world drops: adjust the instance right after PostInit.
        [HarmonyPatch(typeof(EntityItem), "PostInit")]
        public class Patch_EntityItem_PostInit
        {
            /// <summary>
            /// Must run after PostInit, since that init sets the lifetime this replaces.
            /// </summary>
            static void Postfix(EntityItem __instance)
            {
                PerItemDropLifetime.TryApplyPerItemLifetime(__instance);
            }
        }

        // Items loaded from entity cache (server restarts / chunk reloading)
        // also need the same treatment so the per-item value persists.
        [HarmonyPatch(typeof(EntityItem), "OnLoadedFromEntityCache")]
        public class Patch_EntityItem_OnLoadedFromEntityCache
        {
            /// <summary>
            /// Entities loaded from the cache go through this path, so they need the override
            /// applied again.
            /// </summary>
            static void Postfix(EntityItem __instance)
            {
                PerItemDropLifetime.TryApplyPerItemLifetime(__instance);
            }
        }
    }
}
