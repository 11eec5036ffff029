/*
 * Replaces the drone deploy check with a scan of the player's owned entities. Deployment is
 * refused, with a denied tooltip, as soon as an owned entity's class matches a listed name,
 * carries a "roboticDrone" tag or has a truthy robotic-drone flag. Otherwise, and whenever the
 * scan throws, deployment is allowed. The prefix always writes __result and returns false, so the
 * vanilla method is always skipped. The properties object and its GetString method are found by
 * name at run time through reflection helpers.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Wasteland.Patches
{
    [HarmonyPatch(typeof(EntityDrone), "IsValidForPlayer")]
    public static class Patch_EntityDrone_IsValidForPlayer_Tagged
    {
        // Known drone classes (keep your originals)
        private static readonly string[] DroneClassNames = { "entityJunkDrone", "entityJunkDroneWLEDZ" };

        // Replaces vanilla: the player may deploy only if no owned “roboticDrone” exists
        private static bool Prefix(EntityPlayerLocal localPlayer, ref bool __result)
        {
            try
            {
                // A missing player or a missing owned list counts as nothing deployed, so
                // deployment is allowed.
                if (localPlayer == null)
                {
                    __result = true;
                    return false;
                }

                var owned = localPlayer.GetOwnedEntities();
                if (owned == null)
                {
                    __result = true;
                    return false;
                }

                foreach (var od in owned)
                {
                    // Entries with class id -1 have no class to inspect and are skipped.
                    if (od == null || od.ClassId == -1)
                        continue;

                    // ecClass is read only when TryGetValue ran and succeeded; short-circuiting
                    // stops a null class list from throwing.
                    if (!(EntityClass.list != null && EntityClass.list.TryGetValue(od.ClassId, out var ecClass)) || ecClass == null)
                        continue;

                    // Known class names
                    string cls = ecClass.entityClassName ?? string.Empty;
                    // The name match ignores case, so "ENTITYJUNKDRONE" also blocks.
                    for (int i = 0; i < DroneClassNames.Length; i++)
                        if (string.Equals(cls, DroneClassNames[i], StringComparison.OrdinalIgnoreCase))
                        { ShowBlock(localPlayer); __result = false; return false; }

                    // Dynamic properties tags
                    //    Look for "roboticDrone" OR a boolean-ish flag like IsRoboticDrone = true
                    object dyn = GetDynProps(ecClass);
                    if (dyn == null) continue;

                    // The first key whose lookup returns non-null is used. HasToken then splits on
                    // commas, semicolons and whitespace, so "hostile, roboticDrone" matches while
                    // "roboticDrones" does not.
                    string tags = DP_GetString(dyn, "Tags") ?? DP_GetString(dyn, "EntityTags") ?? DP_GetString(dyn, "ClassTags");
                    if (!string.IsNullOrEmpty(tags) && HasToken(tags, "roboticDrone"))
                    { ShowBlock(localPlayer); __result = false; return false; }

                    string isRobo = DP_GetString(dyn, "IsRoboticDrone") ?? DP_GetString(dyn, "RoboticDrone");
                    // IsTruthy accepts "1", "true", "yes" or "y" after trimming, ignoring case;
                    // "0" or "false" leaves the entity unblocked.
                    if (!string.IsNullOrEmpty(isRobo) && IsTruthy(isRobo))
                    { ShowBlock(localPlayer); __result = false; return false; }
                }

                __result = true;
                return false;
            }
            catch
            {
                __result = true;
                return false;
            }
        }

        // ------- Helpers -------

        private static void ShowBlock(EntityPlayerLocal local)
        {
            GameManager.ShowTooltip(
                local,
                Localization.Get("xuiMaxDeployedDronesReached"),
                string.Empty,
                "ui_denied"
            );
        }

        // DynamicProperties accessor (field or property, name matched case-insensitively)
        private static object GetDynProps(object owner)
        {
            if (owner == null) return null;
            var t = owner.GetType();
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            // Fields are checked before properties, and "Properties" before "DynamicProperties";
            // the first name match is returned even if its value is null, which ends the search.
            foreach (var f in t.GetFields(flags))
                if (f.Name.Equals("Properties", StringComparison.OrdinalIgnoreCase)) return f.GetValue(owner);

            foreach (var p1 in t.GetProperties(flags))
                if (p1.Name.Equals("Properties", StringComparison.OrdinalIgnoreCase)) return p1.GetGetMethod(true)?.Invoke(owner, null);

            foreach (var p2 in t.GetProperties(flags))
                if (p2.Name.Equals("DynamicProperties", StringComparison.OrdinalIgnoreCase)) return p2.GetGetMethod(true)?.Invoke(owner, null);

            return null;
        }

        // Calls dyn.GetString(key, null) or dyn.GetString(key) if available
        private static string DP_GetString(object dp, string key)
        {
            if (dp == null) return null;
            var t = dp.GetType();
            // The two-argument overload wins when present, and its result is returned as is, so a
            // null from it is not retried with the one-argument form.
            var m2 = AccessTools.Method(t, "GetString", new Type[] { typeof(string), typeof(string) });
            if (m2 != null) return m2.Invoke(dp, new object[] { key, null }) as string;

            var m1 = AccessTools.Method(t, "GetString", new Type[] { typeof(string) });
            if (m1 != null) return m1.Invoke(dp, new object[] { key }) as string;

            return null;
        }

        // case-insensitive comma/space separated token search
        private static bool HasToken(string raw, string want)
        {
            string[] parts = raw.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
                if (parts[i].Trim().Equals(want, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // parse common “true” representations
        private static bool IsTruthy(string s)
        {
            s = (s ?? "").Trim();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                   s.Equals("yes", StringComparison.OrdinalIgnoreCase) || s.Equals("y", StringComparison.OrdinalIgnoreCase);
        }
    }
}
