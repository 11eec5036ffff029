/*
 * Client-side replacement for the drone spawn handler hooked into entity loading: a loaded drone
 * is given the local user as owner and tied to that player's entity, then the handler detaches
 * itself.
 */
using HarmonyLib;
using Platform;

namespace Wasteland.Patches
{
    [HarmonyPatch(typeof(EntityDrone), nameof(EntityDrone.OnClientSpawnRemote))]
    public static class Patch_EntityDrone_OnClientSpawnRemote_Ownership
    {
        // Replaces vanilla: assigns ownership/attachment, then unsubscribes.
        private static bool Prefix(Entity _entity)
        {
            var gm = GameManager.Instance;

            // Only do this on clients; on the server vanilla runs unchanged.
            if (ConnectionManager.Instance.IsServer) return true;

            if (_entity is EntityDrone drone)
            {
                drone.OwnerID = PlatformManager.InternalLocalUserIdentifier;

                var ppl = gm.GetPersistentPlayerList();
                var owner = ppl.GetPlayerData(drone.OwnerID);
                if (owner != null)
                {
                    drone.belongsPlayerId = owner.EntityId;
                    (gm.World.GetEntity(owner.EntityId) as EntityAlive)?.AddOwnedEntity(_entity);
                }
            }

            // Preserve vanilla cleanup
            gm.World.EntityLoadedDelegates -= EntityDrone.OnClientSpawnRemote;

            return false; // skip original
        }
    }
}
