/*
 * Checks the drone rules against a world whose local user owns player 7. A drone class is
 * recognised by name, by a roboticDrone entry in EntityTags or by an IsRoboticDrone flag, and a
 * player who already owns one is refused another with a denial tooltip. Ownership goes to the
 * local platform user, whether the drone spawns dynamically or arrives on a client after a deploy;
 * on a client, an EntityLoadedDelegates listener claims the drone and then removes itself. The
 * constructor rebuilds EntityClass.list each time, so every test sees the same six classes.
 */
using Platform;
using Xunit;

public class DroneTests : GameTest
{
    private readonly PlatformUserIdentifierAbs local = new PlatformUserIdentifierAbs("local");
    private readonly EntityPlayerLocal player = new EntityPlayerLocal { entityId = 7 };

    public DroneTests()
    {
        PlatformManager.InternalLocalUserIdentifier = local;
        // A separate identifier with the same text as local; the dynamic spawn test expects
        // belongsPlayerId 7 to be found through it.
        GameManager.Instance.persistentPlayers.Players[new PlatformUserIdentifierAbs("local")] = new PersistentPlayerData { EntityId = 7 };
        GameManager.Instance.World.AddEntity(player);
        LootContainer.containers.Clear();
        EntityClass.list.Clear();
        EntityClass.list[100] = new EntityClass { entityClassName = "entityJunkDrone" };
        EntityClass.list[101] = new EntityClass { entityClassName = "entityTurret" };
        EntityClass.list[102] = new EntityClass { entityClassName = "customBot" };
        // Class 102 counts as a drone only through roboticDrone inside this list, which mixes
        // comma and semicolon separators.
        EntityClass.list[102].Properties.Values["EntityTags"] = "hostile, roboticDrone;flying";
        EntityClass.list[103] = new EntityClass { entityClassName = "flagBot" };
        // IsRoboticDrone "Yes" makes 103 a drone, while the RoboticDrone "on" of 104 is not taken
        // as one, as PlayerWithoutADroneMayDeploy shows.
        EntityClass.list[103].Properties.Values["IsRoboticDrone"] = "Yes";
        EntityClass.list[104] = new EntityClass { entityClassName = "otherBot" };
        EntityClass.list[104].Properties.Values["RoboticDrone"] = "on";
        // Counts as a drone in OneDronePerPlayer, just as entityJunkDrone does, so name matching
        // ignores case.
        EntityClass.list[105] = new EntityClass { entityClassName = "ENTITYJUNKDRONEWLEDZ" };
    }

    /// <summary>
    /// Records an entity in the player's owned list under a class id; ids -1 and 999 have no
    /// EntityClass entry at all.
    /// </summary>
    private void Own(int _entityId, int _classId) => player.AddOwnedEntity(new Entity { entityId = _entityId, entityClass = _classId });

    [Fact]
    public void DynamicallySpawnedDroneIsTheLocalUsers()
    {
        var drone = new EntityDrone { entityId = 50 };
        drone.InitDynamicSpawn();
        Assert.Equal(local, drone.OwnerID);
        Assert.Equal(7, drone.belongsPlayerId);
        Assert.Contains(player.GetOwnedEntities(), o => o.Id == 50);
        Assert.DoesNotContain("spawned without an owner", Log);

        // The stranger has no persistent player entry, so the owner is still set but
        // belongsPlayerId stays -1.
        var stranger = new PlatformUserIdentifierAbs("stranger");
        PlatformManager.InternalLocalUserIdentifier = stranger;
        var other = new EntityDrone { entityId = 51 };
        other.InitDynamicSpawn();
        Assert.Equal(stranger, other.OwnerID);
        Assert.Equal(-1, other.belongsPlayerId);
    }

    [Fact]
    public void PlayerWithoutADroneMayDeploy()
    {
        // A null player is allowed, and so is one whose owned entities are an unknown class, a
        // missing class, a turret and a class with an unrecognised flag.
        Assert.True(EntityDrone.IsValidForPlayer(null));
        Own(60, -1);
        Own(61, 999);
        Own(62, 101);
        Own(63, 104);
        Assert.True(EntityDrone.IsValidForPlayer(player));
        Assert.DoesNotContain("Tooltip", Log);
    }

    [Theory]
    [InlineData(105)]
    [InlineData(102)]
    [InlineData(103)]
    public void OneDronePerPlayer(int _droneClass)
    {
        Own(60, 101);
        Own(61, _droneClass);
        Assert.False(EntityDrone.IsValidForPlayer(player));
        // Denial goes through the ShowTooltip overload that takes a sound.
        Assert.Contains("Tooltip to 7: xuiMaxDeployedDronesReached (sound ui_denied)", Log);
    }

    [Fact]
    public void DroneLoadsTheLootListItsClassNames()
    {
        // The class names a loot list, but LoadMods keeps the default roboticDrone until a
        // container of that name exists, and picks it up on the next call.
        EntityClass.list[102].Properties.Values["LootListAlive"] = "droneLoot";
        var drone = new EntityDrone { entityClass = 102 };
        drone.LoadMods();
        Assert.Equal("roboticDrone", drone.lootList);
        LootContainer.containers["droneLoot"] = new LootContainer();
        drone.LoadMods();
        Assert.Equal("droneLoot", drone.lootList);
        var plain = new EntityDrone { entityClass = 100 };
        plain.LoadMods();
        Assert.Equal("roboticDrone", plain.lootList);
    }

    [Fact]
    public void DeployIsGatedForDronesOnly()
    {
        var use = new ItemActionData(new ItemInventoryData { holdingEntity = player }, 0);
        // The class is resolved by name to 100 and the spawn is logged; on a server no
        // loaded-entity listener is left behind.
        var droneItem = new ItemActionSpawnTurret { entityToSpawn = "entityJunkDrone" };
        droneItem.ExecuteAction(use, true);
        Assert.Equal(100, droneItem.entityClassId);
        Assert.Contains("Spawned entity class 100", Log);
        Assert.Null(GameManager.Instance.World.EntityLoadedDelegates);

        // Once player 7 owns a drone, the same deploy is refused, so class 100 is logged once,
        // while the turret deploys freely and an unknown name resolves to class 0 and still
        // spawns.
        Own(70, 100);
        droneItem.ExecuteAction(use, true);
        new ItemActionSpawnTurret { entityClassId = 101 }.ExecuteAction(use, true);
        new ItemActionSpawnTurret { entityToSpawn = "noSuchClass" }.ExecuteAction(use, true);
        Assert.Equal(1, Logged("Spawned entity class 100"));
        Assert.Contains("Spawned entity class 101", Log);
        Assert.Contains("Spawned entity class 0 (noSuchClass)", Log);
    }

    [Fact]
    public void DroneArrivingOnAClientBecomesTheLocalUsers()
    {
        // On a client, the deploy registers a listener instead of claiming the drone at once.
        ConnectionManager.Instance.IsServer = false;
        var use = new ItemActionData(new ItemInventoryData { holdingEntity = player }, 0);
        new ItemActionSpawnTurret { entityClassId = 103 }.ExecuteAction(use, true);
        Assert.NotNull(GameManager.Instance.World.EntityLoadedDelegates);

        // Loading the drone fires the listener, which sets the owner, records the drone for player
        // 7 and removes itself.
        GameManager.Instance.World.AddEntity(new EntityDrone { entityId = 80, entityClass = 103 });
        Assert.Equal(local, ((EntityDrone)GameManager.Instance.World.GetEntity(80)).OwnerID);
        Assert.Contains(player.GetOwnedEntities(), o => o.Id == 80);
        Assert.Null(GameManager.Instance.World.EntityLoadedDelegates);
        Assert.DoesNotContain("spawned remotely", Log);

        ConnectionManager.Instance.IsServer = true;
        // Back on a server, a remote spawn only logs.
        EntityDrone.OnClientSpawnRemote(new EntityDrone { entityId = 81 });
        Assert.Contains("Drone 81 spawned remotely", Log);
    }
}
