/*
 * Alerts a vehicle's owner when the vehicle takes damage. A Harmony postfix is attached to every
 * DamageEntity method found on Entity, EntityAlive and EntityVehicle. It acts only for vehicle
 * instances on a non-remote world, at most once per vehicle every five seconds, tracked in
 * LastAlertAt by entity id. HandleServer then finds the owner's platform id and connected client
 * by reflection and sends that client a NetPackageVehicleDamageAlert with the vehicle's display
 * name. When no client is found on a non-dedicated host, it shows a tooltip to the local player
 * instead, unless that player rides the vehicle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Wasteland.VehicleAlerts
{
    /// <summary>
    /// Debug logging gate: calls to Msg are kept only in builds that define DEBUG, and even then
    /// they print only when Enabled is true.
    /// </summary>
    static class VDNDebug
    {
#pragma warning disable CS0414
        public static bool Enabled = false; // flip to true to see debug logs
#pragma warning restore CS0414

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Msg(string s)
        {
            if (Enabled) Log.Out("[VDN] " + s);
        }
    }

    /// <summary>
    /// The attribute names no target, so Harmony takes the methods to patch from TargetMethods.
    /// </summary>
    [HarmonyPatch]
    public static class Patch_VehicleDamage_NotifyOwner
    {
        // Debounce per vehicle (avoids spam when vanilla triggers many ticks)
        static readonly Dictionary<int, float> LastAlertAt = new Dictionary<int, float>();
        /// <summary>
        /// Minimum seconds between two alerts for the same vehicle, compared against Time.time.
        /// </summary>
        const float CooldownSeconds = 5f;

        // Grab any DamageEntity variants on the likely classes
        // Targets Entity / EntityAlive / EntityVehicle
        static IEnumerable<MethodBase> TargetMethods()
        {
            // Every method named DamageEntity on these types, public or not, is returned. The
            // postfix therefore takes only __instance so it fits any signature, and calls on
            // non-vehicle entities are filtered out at run time.
            var targets = new[] { typeof(Entity), typeof(EntityAlive), typeof(EntityVehicle) };
            foreach (var t in targets)
            {
                IEnumerable<MethodBase> methods;
                try
                {
                    methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                               .Where(m => m.Name == "DamageEntity")
                               .Cast<MethodBase>()
                               .ToArray();
                }
                catch
                {
                    // A type whose methods cannot be listed is skipped, and the methods of the
                    // other types are still yielded.
                    continue; // be defensive if any type access fails
                }

                foreach (var m in methods) yield return m;
            }
        }

        // SERVER-ONLY postfix (covers DamageEntity across the class hierarchy)
        static void Postfix(object __instance)
        {
            try
            {
                var veh = __instance as EntityVehicle;
                if (veh == null) return;

                var wm = GameManager.Instance != null ? GameManager.Instance.World : null;
                if (wm == null) return;
                // Clients have a remote world and return here, so alerts come only from the server
                // or host side.
                if (wm.IsRemote()) return; // ← IMPORTANT: only run on the server/host

                float now = Time.time;
                // Example: an alert at 10.0 s blocks hits until 15.0 s, so a hit at 13.0 returns
                // and one at 15.2 alerts and restamps. The stamp is written before the owner
                // lookup, so the cooldown applies even when nobody is notified.
                if (LastAlertAt.TryGetValue(veh.entityId, out var last))
                {
                    if (now - last < CooldownSeconds) return;
                }
                LastAlertAt[veh.entityId] = now;

                HandleServer(veh);
            }
            catch (Exception e)
            {
                // Exceptions are swallowed so a failed alert does not propagate into the damage
                // call it is attached to.
                VDNDebug.Msg("Server Postfix exception: " + e);
            }
        }

        static void HandleServer(EntityVehicle veh)
        {
            // Resolve owner via reflection fallbacks
            PlatformUserIdentifierAbs owner;
            // owner is left null when nothing is found, and a null owner skips the client lookup
            // below.
            TryGetOwnerId(veh, out owner);

            // Resolve target client by steam/epic owner
            ClientInfo client = null;

            if (owner != null)
            {
                client = ResolveOwnerClient(owner);
            }


            // Prepare the display name
            string vehName = GetVehicleDisplayName(veh);

            // Send packet or notify fallback
            if (client != null)
            {
                // Queue packet for the owner's client
                var pkg = NetPackageManager.GetPackage<NetPackageVehicleDamageAlert>().Setup(veh.entityId, vehName);
                // Sends only to the owner's client, which is addressed by its entity id.
                SingletonMonoBehaviour<ConnectionManager>.Instance.SendPackage(
                    pkg,
                    true,
                    client.entityId,
                    -1, -1, null, 192, false
                );
                VDNDebug.Msg("Server sent alert to " + client.playerName + " for " + vehName);
            }
            else
            {
                // In SP/host, show a tooltip to the local player unless they are seated in this vehicle.
                if (!GameManager.IsDedicatedServer)
                {
                    var localWorld = GameManager.Instance != null ? GameManager.Instance.World : null;
                    var localPlayer = localWorld?.GetPrimaryPlayer();
                    // Comparing AttachedToEntity with the vehicle suppresses the tooltip for a
                    // player who is seated in it.
                    if (localPlayer != null && localPlayer.AttachedToEntity != veh)
                    {
                        string msg = vehName + " is taking damage!";
                        GameManager.ShowTooltip(localPlayer, msg, false, false, 0f);
                        VDNDebug.Msg("Host/SP fallback tooltip shown");
                    }
                }
                else
                {
                    // A dedicated server without a matched client has no local player to show a
                    // tooltip to, so the alert is dropped.
                    VDNDebug.Msg("Server: No target client for alert.");
                }
            }
        }

        /// <summary>
        /// Makes two passes, each wrapped so that an error only ends that pass. The first compares
        /// a reflected PlatformId property on each client with Equals. The second reads the
        /// persistent player data's EntityId and matches it against each client's entityId. Returns
        /// null when neither pass matches.
        /// </summary>
        static ClientInfo ResolveOwnerClient(PlatformUserIdentifierAbs owner)
        {
            if (owner == null) return null;

            var cm = SingletonMonoBehaviour<ConnectionManager>.Instance;
            if (cm == null || cm.Clients == null || cm.Clients.List == null) return null;

            // First pass: compare directly to each client's platform id property
            try
            {
                foreach (var ci in cm.Clients.List)
                {
                    try
                    {
                        var pi = ci.GetType().GetProperty("PlatformId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (pi != null)
                        {
                            var pid = pi.GetValue(ci, null) as PlatformUserIdentifierAbs;
                            if (pid != null && pid.Equals(owner))
                                return ci;
                        }
                    }
                    catch { /* ignore */ }
                }
            }
            catch { /* ignore */ }

            // Fallback: ask the persistent player list for the player's entityId, then find the client with that entityId
            try
            {
                var gm = GameManager.Instance;
                var ppl = gm != null ? gm.persistentPlayers : null;
                if (ppl != null)
                {
                    // GetPlayerData is looked up by an exact PlatformUserIdentifierAbs parameter,
                    // so overloads with other parameters are not used.
                    var mi = ppl.GetType().GetMethod("GetPlayerData", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(PlatformUserIdentifierAbs) }, null);
                    if (mi != null)
                    {
                        var pd = mi.Invoke(ppl, new object[] { owner });
                        if (pd != null)
                        {
                            // possible members: EntityId field or property
                            int entityId = -1;
                            var f = pd.GetType().GetField("EntityId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            // A field named EntityId is preferred over a property of that name.
                            if (f != null) entityId = (int)f.GetValue(pd);
                            else
                            {
                                var pp = pd.GetType().GetProperty("EntityId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                if (pp != null) entityId = (int)pp.GetValue(pd, null);
                            }
                            // Ids of 0 or below are treated as not found, including the -1 left
                            // when neither member exists.
                            if (entityId > 0)
                            {
                                foreach (var ci in cm.Clients.List)
                                {
                                    if (ci != null && ci.entityId == entityId)
                                        return ci;
                                }
                            }
                        }
                    }
                }
            }
            catch { /* ignore */ }

            return null;
        }

        // Extracts an owner platform ID from common internal fields/props (both veh and EntityVehicle)
        static bool TryGetOwnerId(object src, out PlatformUserIdentifierAbs owner)
        {
            // For each name in order it tries a property, then a field, then a parameterless
            // method, and accepts the first non-null value typed as PlatformUserIdentifierAbs or a
            // subtype. If none match, it follows a field named vehicle and repeats the search on
            // that object. owner is null whenever false is returned.
            owner = null;
            if (src == null) return false;
            var t = src.GetType();

            // try a few likely member names
            foreach (var name in new[] { "OwnerId", "ownerId", "OwnerID", "Owner" })
            {
                // Property?
                try
                {
                    var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (pi != null && typeof(PlatformUserIdentifierAbs).IsAssignableFrom(pi.PropertyType))
                    {
                        var v = pi.GetValue(src, null) as PlatformUserIdentifierAbs;
                        if (v != null) { owner = v; return true; }
                    }
                }
                catch { }

                // Field?
                try
                {
                    var fi = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fi != null && typeof(PlatformUserIdentifierAbs).IsAssignableFrom(fi.FieldType))
                    {
                        var v = fi.GetValue(src) as PlatformUserIdentifierAbs;
                        if (v != null) { owner = v; return true; }
                    }
                }
                catch { }

                // Method?
                try
                {
                    var mi0 = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                    if (mi0 != null && typeof(PlatformUserIdentifierAbs).IsAssignableFrom(mi0.ReturnType))
                    {
                        var v = mi0.Invoke(src, null) as PlatformUserIdentifierAbs;
                        if (v != null) { owner = v; return true; }
                    }
                }
                catch { }
            }

            // Some EntityVehicle implementations keep a separate 'vehicle' object that has Owner info
            try
            {
                var vehField = t.GetField("vehicle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (vehField != null)
                {
                    var vehObj = vehField.GetValue(src);
                    if (vehObj != null)
                        return TryGetOwnerId(vehObj, out owner); // recurse
                }
            }
            catch { }

            return false;
        }

        // Best-effort friendly name for HUD
        static string GetVehicleDisplayName(EntityVehicle veh)
        {
            // Tries GetLocalizedName, GetDisplayName, a DisplayName property and then a
            // DisplayName field, returning the first non-empty string. A throw from any step skips
            // the remaining steps and moves on to localization. GetMethod throws when a name is
            // overloaded, and Invoke throws on a method that needs arguments.
            if (veh == null) return "Vehicle";
            var t = veh.GetType();

            // Try common methods/properties quietly
            try
            {
                var m0 = t.GetMethod("GetLocalizedName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m0 != null && m0.ReturnType == typeof(string))
                {
                    var v = (string)m0.Invoke(veh, null);
                    if (!string.IsNullOrEmpty(v)) return v;
                }

                var m1 = t.GetMethod("GetDisplayName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m1 != null && m1.ReturnType == typeof(string))
                {
                    var v = (string)m1.Invoke(veh, null);
                    if (!string.IsNullOrEmpty(v)) return v;
                }

                var p1 = t.GetProperty("DisplayName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (p1 != null && p1.PropertyType == typeof(string))
                {
                    var v = (string)p1.GetValue(veh, null);
                    if (!string.IsNullOrEmpty(v)) return v;
                }

                var f1 = t.GetField("DisplayName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f1 != null && f1.FieldType == typeof(string))
                {
                    var v = (string)f1.GetValue(veh);
                    if (!string.IsNullOrEmpty(v)) return v;
                }
            }
            catch { /* ignore */ }

            // Fallback to localization of the entity name key
            var key = veh.EntityName;
            if (!string.IsNullOrEmpty(key))
            {
                try
                {
                    if (Localization.Exists(key, false))
                        return Localization.Get(key, false);

                    // try a few prefixed variants without crashing if some don’t exist
                    var candidates = new[] { "entity_" + key, "entity" + key, "vehicle_" + key, "vehicle" + key, "ui_" + key, key.ToLowerInvariant() };
                    // The exact key is checked first, then these variants in order. For example,
                    // key "Bike" tries "entity_Bike", "entityBike", "vehicle_Bike", "vehicleBike",
                    // "ui_Bike" and "bike".
                    foreach (var k in candidates)
                        if (Localization.Exists(k, false)) return Localization.Get(k, false);
                }
                catch { /* ignore */ }
            }

            // Without a localized entry the raw EntityName is shown, or "Vehicle" when the name is
            // empty.
            return string.IsNullOrEmpty(veh.EntityName) ? "Vehicle" : veh.EntityName;
        }
    }
}
