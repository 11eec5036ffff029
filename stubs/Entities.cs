// Stand-in for the game's API: entities, players and what they own.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Entity
{
    public int entityId;
    public int entityClass = -1;
    public Vector3 position;
    public Entity AttachedToEntity;
    public string EntityName;

    public int DamageEntity(int _strength)
    {
        // Only logs and returns the strength it was given, and no health changes here; the game's
        // entity damage lowers the target's health by the damage dealt.
        Log.Out($"Entity {entityId} takes {_strength} damage");
        return _strength;
    }
}

public class EntityAlive : Entity
{
    public Inventory inventory = new Inventory();
    public Bag bag = new Bag();
    public EModel emodel = new EModel();
    public EntityBuffs Buffs = new EntityBuffs();
    private readonly List<OwnedEntityData> ownedEntities = new List<OwnedEntityData>();

    public float GetCVar(string _name) => Buffs.GetCustomVar(_name);

    public void SetCVar(string _name, float _value) => Buffs.SetCustomVar(_name, _value, true);

    public void AddOwnedEntity(Entity _entity)
    {
        ownedEntities.Add(new OwnedEntityData { Id = _entity.entityId, ClassId = _entity.entityClass });
    }

    public OwnedEntityData[] GetOwnedEntities() => ownedEntities.ToArray();
}

public class OwnedEntityData
{
    public int Id;
    public int ClassId;
}

public class EModel
{
    public AvatarController avatarController = new AvatarController();
}

public class AvatarController
{
    public void SetReloadBool(bool _value)
    {
        Log.Out($"Avatar reload {_value}");
    }
}

public class EntityBuffs
{
    private readonly Dictionary<string, float> customVars = new Dictionary<string, float>();

    public float GetCustomVar(string _name) => customVars.TryGetValue(_name, out var v) ? v : 0f;

    public void SetCustomVar(string _name, float _value, bool _netSync)
    {
        // _netSync is ignored: the value is only stored locally, whereas the game sends a synced
        // custom variable over the network.
        customVars[_name] = _value;
    }
}

public class EntityPlayerLocal : EntityAlive
{
    public bool bPlayerStatsChanged;
    public bool CancellingInventoryActions;
    public Progression Progression = new Progression();
    public LocalPlayerUI PlayerUI;

    /// <summary>
    /// Empty in this stub; the game's local player update runs that player's per-frame logic every
    /// frame.
    /// </summary>
    public void Update()
    {
    }

    public void WeatherStatusFrameUpdate()
    {
        Log.Out("Weather warning updated");
    }
}

public class Progression
{
    public readonly List<ProgressionValue> Values = new List<ProgressionValue>();

    public ProgressionValue GetProgressionValue(string _name) =>
        Values.FirstOrDefault(v => string.Equals(v.Name, _name, StringComparison.OrdinalIgnoreCase));
}

public class ProgressionValue
{
    public string Name;
    public int Level;
    public ProgressionClass ProgressionClass = new ProgressionClass();
}

public class ProgressionClass
{
    public bool Hidden;
    public bool IsCrafting;
    public int MaxLevel;
}

public class PlayerEntityStats
{
    public float BaseTemperature;

    /// <summary>
    /// -1 at the coldest hour, 1 at the warmest; the host sets it.
    /// </summary>
    public float Swing;

    public float GetOutsideTemperature() => BaseTemperature + 30f * Swing;
}

public class EntityVehicle : EntityAlive
{
    public PlatformUserIdentifierAbs OwnerId;
}

public class EntityDrone : EntityAlive
{
    public PlatformUserIdentifierAbs OwnerID;
    public int belongsPlayerId = -1;
    public string lootList;

    public static bool IsValidForLocalPlayer() => IsValidForPlayer(GameManager.Instance.World.GetPrimaryPlayer());

    public static bool IsValidForPlayer(EntityPlayerLocal localPlayer) => localPlayer != null;

    public void InitDynamicSpawn()
    {
        Log.Out($"Drone {entityId} spawned without an owner");
    }

    public void LoadMods()
    {
        lootList = "roboticDrone";
    }

    public static void OnClientSpawnRemote(Entity _entity)
    {
        Log.Out($"Drone {_entity.entityId} spawned remotely");
        GameManager.Instance.World.EntityLoadedDelegates -= OnClientSpawnRemote;
    }
}

public class EntityItem : Entity
{
    public const float DefaultLifetime = 60f;

    public ItemStack itemStack;
#pragma warning disable CS0414 // read by the game's despawn, which the stand-in does not have
    private float lifetime;
#pragma warning restore CS0414

    public void PostInit()
    {
        lifetime = DefaultLifetime;
    }

    public void OnLoadedFromEntityCache()
    {
        lifetime = DefaultLifetime;
    }
}

public class EntityClass
{
    public static readonly EntityClassDictionary list = new EntityClassDictionary();

    public string entityClassName;
    public DynamicProperties Properties = new DynamicProperties();
}

public class EntityClassDictionary : Dictionary<int, EntityClass>
{
    public Dictionary<int, EntityClass> Dict => this;
}

public class LootContainer
{
    public static readonly Dictionary<string, LootContainer> containers = new Dictionary<string, LootContainer>();

    public static LootContainer GetLootContainer(string _name, bool _errorOnMiss) =>
        containers.TryGetValue(_name, out var lc) ? lc : null;
}

public class PlatformUserIdentifierAbs
{
    public readonly string Id;

    public PlatformUserIdentifierAbs(string _id)
    {
        Id = _id;
    }

    public override bool Equals(object _other) => _other is PlatformUserIdentifierAbs o && o.Id == Id;

    public override int GetHashCode() => Id.GetHashCode();
}

public class PersistentPlayerList
{
    public readonly Dictionary<PlatformUserIdentifierAbs, PersistentPlayerData> Players = new Dictionary<PlatformUserIdentifierAbs, PersistentPlayerData>();

    public PersistentPlayerData GetPlayerData(PlatformUserIdentifierAbs _userId) =>
        _userId != null && Players.TryGetValue(_userId, out var pd) ? pd : null;
}

public class PersistentPlayerData
{
    public int EntityId;
}

namespace Platform
{
    public static class PlatformManager
    {
        public static PlatformUserIdentifierAbs InternalLocalUserIdentifier;
    }
}
