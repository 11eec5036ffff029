// Stand-in for the game's API: the connection manager and network packages. Both ends of a send
// are this process: a package is written, read back into a new package of its type and processed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class SingletonMonoBehaviour<T> where T : class, new()
{
    public static T Instance = new T();
}

public class ConnectionManager : SingletonMonoBehaviour<ConnectionManager>
{
    public bool IsServer = true;
    public ClientInfoCollection Clients = new ClientInfoCollection();

    /// <summary>
    /// Only logs, so the package is never processed, while in the game the server receives and
    /// processes it.
    /// </summary>
    public void SendToServer(NetPackage _package, bool _flush)
    {
        Log.Out($"Sent to server: {_package}");
    }

    /// <summary>
    /// Every filter argument is ignored, so the package is processed once locally, where the game
    /// sends it only to the clients they select.
    /// </summary>
    public void SendPackage(NetPackage _package, bool _onlyClientsAttachedToAnEntity, int _attachedToEntityId, int _allButAttachedToEntityId, int _allButClientId, Vector3? _position, int _range, bool _onlyClientsNotAttachedToAnEntity)
    {
        Log.Out($"Sent {_package.GetType().Name} to entity {_attachedToEntityId}");
        var stream = new MemoryStream();
        _package.write(new PooledBinaryWriter(stream));
        stream.Position = 0;
        var reader = new PooledBinaryReader(stream);
        var typeName = reader.ReadString();
        var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null);
        var received = (NetPackage)Activator.CreateInstance(type);
        received.read(reader);
        received.ProcessPackage(GameManager.Instance.World, GameManager.Instance);
    }
}

public class ClientInfoCollection
{
    public readonly List<ClientInfo> List = new List<ClientInfo>();
}

public class ClientInfo
{
    public int entityId;
    public string playerName;

    public PlatformUserIdentifierAbs PlatformId { get; set; }
}

public class NetPackage
{
    public virtual void read(PooledBinaryReader _reader)
    {
    }

    /// <summary>
    /// Writes the package's type, which the receiving side reads to make a package of that type.
    /// </summary>
    public virtual void write(PooledBinaryWriter _writer)
    {
        _writer.Write(GetType().FullName);
    }

    public virtual void ProcessPackage(World _world, GameManager _callbacks)
    {
    }

    public virtual int GetLength() => 0;
}

public static class NetPackageManager
{
    public static T GetPackage<T>() where T : NetPackage, new() => new T();
}

public class NetPackageEntitySetSkillLevelServer : NetPackage
{
    private int entityId;
    private string skillName;
    private int level;

    public NetPackageEntitySetSkillLevelServer Setup(int _entityId, string _skillName, int _level)
    {
        entityId = _entityId;
        skillName = _skillName;
        level = _level;
        return this;
    }

    public override string ToString() => $"{GetType().Name}({entityId}, {skillName}, {level})";
}

public class PooledBinaryReader : BinaryReader
{
    public PooledBinaryReader(Stream _stream) : base(_stream)
    {
    }
}

public class PooledBinaryWriter : BinaryWriter
{
    public PooledBinaryWriter(Stream _stream) : base(_stream)
    {
    }
}
