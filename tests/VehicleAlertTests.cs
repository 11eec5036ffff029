/*
 * Checks damage alerts for vehicles. On the server, a damaged vehicle's owner is found among the
 * connected clients, by platform id or else through the persistent player list, and is sent a
 * package. A repeat 4.9 s later is dropped, while one 5 s later goes out. With no client found,
 * the local player is told by tooltip, except while riding that vehicle or on a dedicated server.
 * The name comes from localization, a DisplayName member or the raw EntityName, else Vehicle.
 */
using UnityEngine;
using Wasteland.VehicleAlerts;
using Xunit;

public class VehicleAlertTests : GameTest
{
    /// <summary>
    /// A vehicle type with a DisplayName field, whose value the alert uses as the name (Old Truck
    /// below).
    /// </summary>
    private class NamedVehicle : EntityVehicle
    {
        public string DisplayName;
    }

    private readonly EntityPlayerLocal player = new EntityPlayerLocal { entityId = 9 };

    public VehicleAlertTests()
    {
        GameManager.Instance.World.AddEntity(player);
        Localization.dictionary.Clear();
        // Starts the cooldown clock at 100 s.
        Time.time = 100f;
    }

    private static ClientInfo Client(int _entityId, string _userId) =>
        new ClientInfo { entityId = _entityId, playerName = "p" + _entityId, PlatformId = new PlatformUserIdentifierAbs(_userId) };

    [Fact]
    public void ServerAlertsTheOwnersClient()
    {
        Localization.dictionary["vehicleBike"] = "Bike";
        ConnectionManager.Instance.Clients.List.Add(Client(20, "someone"));
        ConnectionManager.Instance.Clients.List.Add(Client(21, "owner"));
        ConnectionManager.Instance.Clients.List.Add(Client(22, "other"));
        // No client has the platform id owner2, so the owner is found as entity 22 through this
        // persistent entry.
        GameManager.Instance.persistentPlayers.Players[new PlatformUserIdentifierAbs("owner2")] = new PersistentPlayerData { EntityId = 22 };

        new EntityVehicle { entityId = 301, EntityName = "vehicleBike", OwnerId = new PlatformUserIdentifierAbs("owner") }.DamageEntity(5);
        Assert.Contains("Sent NetPackageVehicleDamageAlert to entity 21", Log);
        Assert.Contains("Tooltip to 9: Bike is taking damage!", Log);

        var truck = new NamedVehicle { entityId = 302, DisplayName = "Old Truck", OwnerId = new PlatformUserIdentifierAbs("owner2") };
        truck.DamageEntity(5);
        // 4.9 s after the first alert the truck stays silent; at 5 s a second alert is sent.
        Time.time = 104.9f;
        truck.DamageEntity(5);
        Assert.Equal(1, Logged("Sent NetPackageVehicleDamageAlert to entity 22"));
        Assert.Contains("Tooltip to 9: Old Truck is taking damage!", Log);
        Time.time = 105f;
        truck.DamageEntity(5);
        Assert.Equal(2, Logged("Sent NetPackageVehicleDamageAlert to entity 22"));
    }

    [Fact]
    public void OnlyVehiclesOnTheServerAlert()
    {
        ConnectionManager.Instance.Clients.List.Add(Client(21, "owner"));
        // Neither a non-vehicle nor a vehicle damaged on a client raises an alert.
        new EntityAlive { entityId = 310, EntityName = "zombie" }.DamageEntity(5);
        ConnectionManager.Instance.IsServer = false;
        new EntityVehicle { entityId = 311, OwnerId = new PlatformUserIdentifierAbs("owner") }.DamageEntity(5);
        Assert.DoesNotContain("Sent", Log);
        Assert.DoesNotContain("Tooltip", Log);
    }

    [Fact]
    public void WithoutAClientTheLocalPlayerIsTold()
    {
        // There is no localization entry, so the raw EntityName is shown.
        new EntityVehicle { entityId = 401, EntityName = "vehicleGyro" }.DamageEntity(5);
        Assert.Contains("Tooltip to 9: vehicleGyro is taking damage!", Log);

        var seat = new EntityVehicle { entityId = 402 };
        // A player riding the vehicle gets no alert, and neither does a dedicated server; the
        // unnamed vehicle 404 is called Vehicle.
        player.AttachedToEntity = seat;
        seat.DamageEntity(5);
        player.AttachedToEntity = null;
        GameManager.IsDedicatedServer = true;
        new EntityVehicle { entityId = 403 }.DamageEntity(5);
        GameManager.IsDedicatedServer = false;
        new EntityVehicle { entityId = 404 }.DamageEntity(5);
        Assert.Equal(2, Logged("Tooltip"));
        Assert.Contains("Tooltip to 9: Vehicle is taking damage!", Log);
    }

    [Fact]
    public void OwnersClientShowsTheAlertUnlessDriving()
    {
        var car = new EntityVehicle { entityId = 501 };
        GameManager.Instance.World.AddEntity(car);
        var alert = new NetPackageVehicleDamageAlert().Setup(501, "Car");
        ConnectionManager.Instance.SendPackage(alert, true, 9, -1, -1, null, 192, false);
        Assert.Contains("Tooltip to 9: Car is taking damage!", Log);

        // Once the owner sits in the car, the package shows nothing more.
        player.AttachedToEntity = car;
        ConnectionManager.Instance.SendPackage(alert, true, 9, -1, -1, null, 192, false);
        Assert.Equal(1, Logged("Tooltip"));
    }
}
