// Stand-in for the game's API: the ranged weapon action, its magazine list and its reload.
public class ItemActionRanged : ItemAction
{
    public class ItemActionDataRanged : ItemActionData
    {
        public bool isReloadRequested;
        public bool isReloading;
        public bool isWeaponReloading;

        public ItemActionDataRanged(ItemInventoryData _invData, int _indexInEntityOfAction)
            : base(_invData, _indexInEntityOfAction)
        {
        }
    }

    /// <summary>
    /// The ammo items this weapon takes; the selected one is the item's SelectedAmmoTypeIndex.
    /// </summary>
    public string[] MagazineItemNames = new string[0];
    public int MagazineSize;
    public bool InfiniteAmmo;

    public static bool NotReloading(ItemActionDataRanged _actionData) => !_actionData.isReloading && !_actionData.isWeaponReloading;

    /// <summary>
    /// Always the fixed MagazineSize field here, while the game works the magazine size out for the
    /// held item, so installed mods can change it.
    /// </summary>
    public int GetMaxAmmoCount(ItemActionData _actionData) => MagazineSize;

    public bool HasInfiniteAmmo(ItemActionData _actionData) => InfiniteAmmo;

    public void CancelReload(ItemActionDataRanged _actionData, bool _holsterWeapon)
    {
        Log.Out("Reload cancelled");
    }

    public void StartHolding(ItemActionData _data)
    {
    }

    public void StopHolding(ItemActionData _data)
    {
    }

    public void OnModificationsChanged(ItemActionData _data)
    {
    }

    public void OnHoldingUpdate(ItemActionData _actionData)
    {
    }

    /// <summary>
    /// Only logs: no reload starts and the gun's Meta is not refilled, unlike the game's reload.
    /// </summary>
    public void ReloadGun(ItemActionData _actionData)
    {
        Log.Out($"Reloading {_actionData.invData.holdingEntity.entityId}");
    }

    public bool CanReload(ItemActionData _actionData) =>
        NotReloading((ItemActionDataRanged)_actionData) && _actionData.invData.itemValue.Meta < GetMaxAmmoCount(_actionData);

    public bool IsAmmoUsableUnderwater(EntityAlive holdingEntity)
    {
        var gun = holdingEntity.inventory.holdingItemItemValue;
        return ItemClass.GetItemClass(MagazineItemNames[gun.SelectedAmmoTypeIndex], false).UsableUnderwater;
    }

    public void setSelectedAmmoById(int _ammoItemId, ItemValue _gun)
    {
        for (int i = 0; i < MagazineItemNames.Length; i++)
        {
            if (ItemClass.GetItem(MagazineItemNames[i], false).type == _ammoItemId)
            {
                _gun.SelectedAmmoTypeIndex = (byte)i;
                return;
            }
        }
    }

    public void SwapSelectedAmmo(EntityAlive _entity, int _ammoIndex)
    {
        SwapAmmoType(_entity, ItemClass.GetItemClass(MagazineItemNames[_ammoIndex], false).Id);
    }

    public void requestReload(ItemActionDataRanged _adr)
    {
        _adr.isReloadRequested = true;
    }

    /// <summary>
    /// Unloads the loaded rounds, then selects the new ammo.
    /// </summary>
    public void SwapAmmoType(EntityAlive _entity, int _ammoItemId)
    {
        var gun = _entity.inventory.holdingItemItemValue;
        removeCurrentlyLoadedAmmunition(gun, ItemClass.GetItem(MagazineItemNames[gun.SelectedAmmoTypeIndex], false), _entity);
        setSelectedAmmoById(_ammoItemId, gun);
    }

    public void SetAmmoType(EntityAlive _entity, ref ItemValue _gun, int _lastSelectedIndex, int _newSelectedIndex)
    {
        removeCurrentlyLoadedAmmunition(_gun, ItemClass.GetItem(MagazineItemNames[_lastSelectedIndex], false), _entity);
        _gun.SelectedAmmoTypeIndex = (byte)_newSelectedIndex;
    }

    /// <summary>
    /// Gives the loaded rounds back to the holder's bag and empties the gun.
    /// </summary>
    public void removeCurrentlyLoadedAmmunition(ItemValue _gun, ItemValue _ammo, EntityAlive _entity)
    {
        if (_gun.Meta > 0)
        {
            _entity.bag.items.Add(new ItemStack { itemValue = _ammo, count = _gun.Meta });
        }
        _gun.Meta = 0;
    }
}
