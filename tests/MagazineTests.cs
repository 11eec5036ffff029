/*
 * Checks the magazine override: a magazine mod on the held gun replaces the gun's ammo list while
 * it is held, and reload, ammo selection and unloading then work from that active list.
 * ItemClass.list is rebuilt in each constructor, so its indexes 0 to 4 are ammoA, ammoB, ammoC,
 * gun and the mod. data is the action data of the gun the player holds.
 */
using Xunit;

public class MagazineTests : GameTest
{
    private readonly EntityPlayerLocal player = new EntityPlayerLocal { entityId = 1 };
    private readonly ItemActionRanged action = new ItemActionRanged { MagazineItemNames = new[] { "ammoC" }, MagazineSize = 10 };
    private readonly ItemValue[] magazineMod = { new ItemValue { type = 20 } };
    private readonly ItemValue gun;
    private readonly ItemActionRanged.ItemActionDataRanged data;

    public MagazineTests()
    {
        ItemClass.list.Clear();
        ItemClass.list.Add(new ItemClass { Id = 1, Name = "ammoA", UsableUnderwater = true });
        ItemClass.list.Add(new ItemClass { Id = 2, Name = "ammoB" });
        ItemClass.list.Add(new ItemClass { Id = 3, Name = "ammoC" });
        ItemClass.list.Add(new ItemClass { Id = 10, Name = "gun", Actions = new ItemAction[] { action } });
        var mod = new ItemClass { Id = 20, Name = "magazineMod" };
        // Read as ammoA and ammoB: entries split on commas and semicolons, trimmed, and the empty
        // one dropped.
        mod.Properties.Values["Action0.Magazine_items"] = "ammoA, ;ammoB";
        ItemClass.list.Add(mod);
        gun = new ItemValue { type = 10, Modifications = magazineMod };
        // list[3] is the gun, by index, not by id.
        var inv = new ItemInventoryData { item = ItemClass.list[3], itemValue = gun, holdingEntity = player };
        data = new ItemActionRanged.ItemActionDataRanged(inv, 0);
        inv.actionData.Add(data);
        player.inventory.holdingItemData = inv;
        GameManager.Instance.World.AddEntity(player);
    }

    private void Carry(string _ammo, int _count) =>
        player.inventory.items.Add(new ItemStack { itemValue = ItemClass.GetItem(_ammo, false), count = _count });

    private int InBag(string _ammo) => player.bag.GetItemCount(ItemClass.GetItem(_ammo, false), -1, -1, true);

    [Fact]
    public void HeldWeaponTakesTheOverrideList()
    {
        // An index past the end of the two-entry list comes back as 0.
        gun.SelectedAmmoTypeIndex = 5;
        action.StartHolding(data);
        Assert.Equal(new[] { "ammoA", "ammoB" }, action.MagazineItemNames);
        Assert.Equal(0, gun.SelectedAmmoTypeIndex);
        // Stopping restores the gun's own list.
        action.StopHolding(data);
        Assert.Equal(new[] { "ammoC" }, action.MagazineItemNames);

        action.OnModificationsChanged(data);
        Assert.Equal(new[] { "ammoA", "ammoB" }, action.MagazineItemNames);
        gun.Modifications = new ItemValue[0];
        // With no mods left, the own list returns.
        action.OnModificationsChanged(data);
        Assert.Equal(new[] { "ammoC" }, action.MagazineItemNames);

        // The update reads what the holder holds, not the item in the action data.
        gun.Modifications = magazineMod;
        action.OnHoldingUpdate(new ItemActionRanged.ItemActionDataRanged(new ItemInventoryData { holdingEntity = player }, 0));
        Assert.Equal(new[] { "ammoA", "ammoB" }, action.MagazineItemNames);
    }

    [Fact]
    public void FirstNonEmptyOverrideKeyWins()
    {
        // The mod is index 4; its empty first key is passed over in favour of magazineItems.
        ItemClass.list[4].Properties.Values["Action0.Magazine_items"] = "";
        ItemClass.list[4].Properties.Values["magazineItems"] = "ammoB;ammoC";
        action.StartHolding(data);
        Assert.Equal(new[] { "ammoB", "ammoC" }, action.MagazineItemNames);
    }

    [Fact]
    public void CanReloadOnlyWhenARoundCanBeAdded()
    {
        // ammoC is only on the gun's own list, so it cannot load while the mod's list is active.
        Carry("ammoC", 5);
        Assert.False(action.CanReload(data));
        Carry("ammoA", 5);
        Assert.True(action.CanReload(data));
        // 10 rounds fill a magazine of size 10, leaving no room.
        gun.Meta = 10;
        Assert.False(action.CanReload(data));
        gun.Meta = 0;
        data.isReloading = true;
        Assert.False(action.CanReload(data));
        data.isReloading = false;
        player.CancellingInventoryActions = true;
        Assert.False(action.CanReload(data));
        player.CancellingInventoryActions = false;

        player.inventory.items.Clear();
        // Ammo in the bag counts, as well as ammo in the inventory items.
        player.bag.items.Add(new ItemStack { itemValue = ItemClass.GetItem("ammoA", false), count = 1 });
        Assert.True(action.CanReload(data));
        player.bag.items.Clear();
        // Infinite ammo allows a reload with nothing carried.
        action.InfiniteAmmo = true;
        Assert.True(action.CanReload(data));
    }

    [Fact]
    public void ReloadIsRefusedWithoutAmmoOrRoom()
    {
        Carry("ammoC", 5);
        // All three flags start set so that the refusal can be seen to clear each one.
        // ItemReloadServer is called directly to check that it is held back too.
        data.isReloadRequested = data.isReloading = data.isWeaponReloading = true;
        action.requestReload(data);
        action.ReloadGun(data);
        GameManager.Instance.ItemReloadServer(1);
        Assert.False(data.isReloadRequested || data.isReloading || data.isWeaponReloading);
        Assert.Contains("Reload cancelled", Log);
        Assert.Contains("Avatar reload False", Log);
        Assert.DoesNotContain("Reloading 1", Log);
        Assert.DoesNotContain("ItemReloadServer 1", Log);

        Carry("ammoA", 5);
        // Full at 10, the request is dropped; at 9 one round fits and the reload goes through.
        gun.Meta = 10;
        action.requestReload(data);
        Assert.False(data.isReloadRequested);
        gun.Meta = 9;
        action.requestReload(data);
        action.ReloadGun(data);
        GameManager.Instance.ItemReloadServer(1);
        Assert.True(data.isReloadRequested);
        Assert.Contains("Reloading 1", Log);
        Assert.Contains("ItemReloadServer 1", Log);
    }

    [Fact]
    public void AmmoChoiceUsesTheActiveList()
    {
        // Id 2 is ammoB, which is index 1 of the active list.
        action.setSelectedAmmoById(2, gun);
        Assert.Equal(1, gun.SelectedAmmoTypeIndex);
        Assert.False(action.IsAmmoUsableUnderwater(player));

        gun.Meta = 4;
        // Index 7 lands on 0, ammoA, and the 4 loaded ammoB rounds go back to the bag.
        action.SwapSelectedAmmo(player, 7);
        Assert.Equal(0, gun.SelectedAmmoTypeIndex);
        Assert.Equal(4, InBag("ammoB"));
        Assert.True(action.IsAmmoUsableUnderwater(player));

        // The index already selected hands over to the game, which unloads and selects it again.
        gun.Meta = 3;
        action.SwapSelectedAmmo(player, 0);
        Assert.Equal(3, InBag("ammoA"));
        gun.Meta = 2;
        var same = gun;
        // Switching to index 1 with 2 ammoA rounds loaded unloads them, so the bag holds 3 + 2 = 5
        // ammoA.
        action.SetAmmoType(player, ref same, 0, 1);
        Assert.Equal(1, gun.SelectedAmmoTypeIndex);
        Assert.Equal(5, InBag("ammoA"));

        gun.Meta = 6;
        action.removeCurrentlyLoadedAmmunition(gun, ItemClass.GetItem("ammoB", false), player);
        Assert.Equal(6, gun.Meta);
    }
}
