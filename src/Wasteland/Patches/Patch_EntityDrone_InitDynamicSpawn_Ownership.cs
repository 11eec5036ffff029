/*
 * Harmony prefix that takes over drone dynamic-spawn setup: the local user becomes the owner and,
 * if a persistent record exists for that user, the drone is linked to that player's entity.
 */
using HarmonyLib;
using Platform;

namespace Wasteland.Patches
{
    [HarmonyPatch(typeof(EntityDrone), "InitDynamicSpawn")]
    public static class Patch_EntityDrone_InitDynamicSpawn_Ownership
    {
        // Replaces vanilla: the local user owns the dynamically spawned drone.
        private static bool Prefix(EntityDrone __instance)
        {
            __instance.OwnerID = PlatformManager.InternalLocalUserIdentifier;

            var ppl = GameManager.Instance.GetPersistentPlayerList();
            var owner = ppl.GetPlayerData(__instance.OwnerID);
            if (owner != null)
            {
                __instance.belongsPlayerId = owner.EntityId;
                (GameManager.Instance.World.GetEntity(owner.EntityId) as EntityAlive)?.AddOwnedEntity(__instance);
            }

            // Returning false means vanilla InitDynamicSpawn never runs.
            return false; // skip original
        }
    }
}
