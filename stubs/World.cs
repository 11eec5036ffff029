// Stand-in for the game's API: the game manager, the world and what the world holds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds a test world in memory: GameManager.Instance owns a World whose entities and blocks sit in
/// dictionaries, and AddEntity notifies EntityLoadedDelegates. Tooltips, tooltip clearing and
/// server reloads only write a line through Log.Out for tests to read. Biomes come from the
/// replaceable BiomeAt function, which gives null unless a test sets it, and FastTags matches tag
/// names ignoring case.
/// </summary>
public class GameManager
{
    public static GameManager Instance = new GameManager();
    public static bool IsDedicatedServer;

    public World World = new World();
    public PersistentPlayerList persistentPlayers = new PersistentPlayerList();
    public AudioClip BackgroundMusicClip;

    public PersistentPlayerList GetPersistentPlayerList() => persistentPlayers;

    public void ClearCurrentTooltip(NGUIWindowManager _windowManager)
    {
        Log.Out("Tooltip cleared");
    }

    public static void ShowTooltip(EntityPlayerLocal _player, string _text, bool _showImmediately = false, bool _pinTooltip = false, float _timeout = 0f)
    {
        Log.Out($"Tooltip to {_player.entityId}: {_text}");
    }

    public static void ShowTooltip(EntityPlayerLocal _player, string _text, string _arg, string _sound)
    {
        Log.Out($"Tooltip to {_player.entityId}: {_text} (sound {_sound})");
    }

    public void ItemReloadServer(int _entityId)
    {
        Log.Out($"ItemReloadServer {_entityId}");
    }
}

public class World
{
    public readonly Dictionary<int, Entity> Entities = new Dictionary<int, Entity>();
    public readonly Dictionary<Vector3i, BlockValue> Blocks = new Dictionary<Vector3i, BlockValue>();
    public Func<int, int, BiomeDefinition> BiomeAt = (_x, _z) => null;
    public ChunkCache ChunkCache = new ChunkCache();
    public Action<Entity> EntityLoadedDelegates;

    /// <summary>
    /// The host loads an entity into the world; the world then tells its listeners.
    /// </summary>
    public void AddEntity(Entity _entity)
    {
        Entities[_entity.entityId] = _entity;
        EntityLoadedDelegates?.Invoke(_entity);
    }

    public Entity GetEntity(int _entityId) => Entities.TryGetValue(_entityId, out var e) ? e : null;

    public EntityPlayerLocal GetPrimaryPlayer() => Entities.Values.OfType<EntityPlayerLocal>().FirstOrDefault();

    public BiomeDefinition GetBiome(int _x, int _z) => BiomeAt(_x, _z);

    /// <summary>
    /// A client's world is remote; the server's is not.
    /// </summary>
    public bool IsRemote() => !ConnectionManager.Instance.IsServer;

    public BlockValue GetBlock(Vector3i _pos) => Blocks.TryGetValue(_pos, out var bv) ? bv : default;
}

public class BiomeDefinition
{
    public string m_sBiomeName;
}

public struct Vector3i
{
    public int x;
    public int y;
    public int z;

    public Vector3i(int _x, int _y, int _z)
    {
        x = _x;
        y = _y;
        z = _z;
    }
}

public class Block
{
    public DynamicProperties Properties = new DynamicProperties();
}

public struct BlockValue
{
    public Block Block;
}

public class ChunkCache
{
    public ChunkProvider ChunkProvider = new ChunkProvider();
}

public class ChunkProvider
{
    private readonly DynamicPrefabDecorator decorator = new DynamicPrefabDecorator();

    public DynamicPrefabDecorator GetDynamicPrefabDecorator() => decorator;
}

public class DynamicPrefabDecorator
{
    public List<PrefabInstance> allPrefabs = new List<PrefabInstance>();
}

public class PrefabInstance
{
    public PrefabLocation location = new PrefabLocation();
    public Prefab prefab = new Prefab();
}

public class PrefabLocation
{
    public string Name;
}

public class Prefab
{
    public FastTags<TagGroup.Global> questTags;

    public FastTags<TagGroup.Global> GetQuestTags() => questTags;
}

public static class TagGroup
{
    public class Global
    {
    }
}

public struct FastTags<T>
{
    private HashSet<string> tags;

    /// <summary>
    /// Comma-separated tag names, case ignored.
    /// </summary>
    public static FastTags<T> Parse(string _names)
    {
        var names = _names.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0);
        return new FastTags<T> { tags = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase) };
    }

    public bool Test_AnySet(FastTags<T> _other) => tags != null && _other.tags != null && tags.Overlaps(_other.tags);
}
