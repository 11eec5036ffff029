using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace Wasteland.Patches
{
    /// <summary>
    /// Prefix that executes BEFORE ItemActionSpawnTurret.ExecuteAction.
    /// If the action is trying to deploy a Robotic Drone and the local player
    /// is NOT allowed to place one, we cancel the method (return false),
    /// preventing the item from being consumed.
    /// </summary>
    [HarmonyPatch(typeof(ItemActionSpawnTurret), "ExecuteAction")]
    public static class Patch_ItemActionSpawnTurret_GateRoboticDrone
    {
        // Known drone classnames that qualify (add more if you have mods that add others)
        private static readonly string[] DroneClassNames =
        {
            "entityJunkDrone",
            "entityJunkDroneWLEDZ",
        };

        /// <summary>
        /// Runs before the spawn action; returning false cancels it, so the item is not consumed
        /// when the limit is hit.
        /// </summary>
        private static bool Prefix(ItemActionData _actionData,
                                   bool _bReleased,
                                   ItemActionSpawnTurret __instance)
        {
            try
            {
                // Holding entity is the player using the item
                var playerLocal = _actionData?.invData?.holdingEntity as EntityPlayerLocal;
                // Only a local player can be checked against the limit.
                if (playerLocal == null) return true; // can't evaluate, let it run

                // ---------------------------------------------------------
                // This deploy path uses entityToSpawn/name and may not set
                // entityClassId. Resolve by NAME first.
                // ---------------------------------------------------------
                int classId = __instance.entityClassId;
                // A class id of zero or below is treated as unset and resolved from entityToSpawn.
                if (classId <= 0)
                {
                    string targetClassName = __instance.entityToSpawn;
                    if (string.IsNullOrEmpty(targetClassName))
                        return true; // nothing to evaluate

                    if (TryResolveEntityClassIdByName(targetClassName, out classId))
                    {
                        // keep vanilla happy if other code reads entityClassId later
                        __instance.entityClassId = classId;
                    }
                    else
                    {
                        return true; // couldn't resolve → let vanilla proceed
                    }
                }

                // Is the thing we're trying to spawn specifically the drone?
                bool isRoboticDrone = IsRoboticDroneEntityClass(classId);
                // Items that spawn anything other than a drone are never gated.
                if (!isRoboticDrone) return true; // not the drone → let vanilla proceed

                // VANILLA GATE: enforce per-player drone limit.
                bool allowed = EntityDrone.IsValidForLocalPlayer();

                // Block spawn: return FALSE from Prefix cancels original method.
                if (!allowed)
                    return false;

                // Preserve vanilla's client-delegate behavior (host handles spawn; we just add listener).
                // Removed first, so a repeated use leaves one listener and not one a use.
                if (!SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
                {
                    GameManager.Instance.World.EntityLoadedDelegates -= EntityDrone.OnClientSpawnRemote;
                    GameManager.Instance.World.EntityLoadedDelegates += EntityDrone.OnClientSpawnRemote;
                }

                // Allowed: let vanilla spawn the drone.
                return true;
            }
            catch
            {
                // Fail-open so we never soft-lock crafting
                return true;
            }
        }

        // --------------- Helpers ---------------

        // Resolve entityClassId by exact entityClassName. 0 means "not found".
        private static bool TryResolveEntityClassIdByName(string entityClassName, out int id)
        {
            id = 0; // explicit fail value
            try
            {
                // A linear scan that returns the first exact, case-sensitive name match; when two
                // classes share a name the dictionary order decides.
                foreach (var kv in EntityClass.list.Dict)
                {
                    var ec = kv.Value;
                    if (ec != null && string.Equals(ec.entityClassName, entityClassName, StringComparison.Ordinal))
                    {
                        id = kv.Key;
                        return true;
                    }
                }
            }
            catch { /* ignore */ }
            return false;
        }

        // True if the entityClass is the Robotic Drone (by name, or by dynamic-property tags/flags)
        private static bool IsRoboticDroneEntityClass(int classId)
        {
            // Unknown ids and missing class lists count as not a drone.
            if (!(EntityClass.list != null && EntityClass.list.TryGetValue(classId, out var ecClass)) || ecClass == null)
                return false;

            // Exact known names (fast path)
            string cls = ecClass.entityClassName ?? string.Empty;
            for (int i = 0; i < DroneClassNames.Length; i++)
                if (string.Equals(cls, DroneClassNames[i], StringComparison.OrdinalIgnoreCase))
                    return true;

            // Dynamic properties: Tags includes "roboticDrone" OR IsRoboticDrone=true
            object dyn = GetDynProps(ecClass);
            if (dyn != null)
            {
                // Same lookup order as the deploy check, so both agree on what counts as a drone.
                string tags = DP_GetString(dyn, "Tags") ?? DP_GetString(dyn, "EntityTags") ?? DP_GetString(dyn, "ClassTags");
                if (!string.IsNullOrEmpty(tags) && HasToken(tags, "roboticDrone"))
                    return true;

                string isRobo = DP_GetString(dyn, "IsRoboticDrone") ?? DP_GetString(dyn, "RoboticDrone");
                if (!string.IsNullOrEmpty(isRobo) && IsTruthy(isRobo))
                    return true;
            }

            return false;
        }

        // ---------------- Dynamic Properties helpers ----------------

        // Field OR property, name matched case-insensitively
        private static object GetDynProps(object owner)
        {
            if (owner == null) return null;
            var t = owner.GetType();
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            foreach (var f in t.GetFields(flags))
                if (f.Name.Equals("Properties", StringComparison.OrdinalIgnoreCase)) return f.GetValue(owner);

            foreach (var p1 in t.GetProperties(flags))
                if (p1.Name.Equals("Properties", StringComparison.OrdinalIgnoreCase)) return p1.GetGetMethod(true)?.Invoke(owner, null);

            foreach (var p2 in t.GetProperties(flags))
                if (p2.Name.Equals("DynamicProperties", StringComparison.OrdinalIgnoreCase)) return p2.GetGetMethod(true)?.Invoke(owner, null);

            return null;
        }

        // dyn.GetString(key, null) or dyn.GetString(key) when available
        private static string DP_GetString(object dp, string key)
        {
            if (dp == null) return null;
            var t = dp.GetType();

            var m2 = AccessTools.Method(t, "GetString", new Type[] { typeof(string), typeof(string) });
            if (m2 != null) return m2.Invoke(dp, new object[] { key, null }) as string;

            var m1 = AccessTools.Method(t, "GetString", new Type[] { typeof(string) });
            if (m1 != null) return m1.Invoke(dp, new object[] { key }) as string;

            return null;
        }

        private static bool HasToken(string raw, string want)
        {
            // Tokens are split on commas, semicolons and whitespace and compared
            // case-insensitively.
            string[] parts = raw.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
                if (parts[i].Trim().Equals(want, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        private static bool IsTruthy(string s)
        {
            s = (s ?? "").Trim();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                   s.Equals("yes", StringComparison.OrdinalIgnoreCase) || s.Equals("y", StringComparison.OrdinalIgnoreCase);
        }
    }
}
