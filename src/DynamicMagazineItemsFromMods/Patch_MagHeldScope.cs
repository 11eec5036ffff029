/*
 * Swaps a ranged action's private MagazineItemNames array for an ammo list read from the held
 * item's property overrides, and makes the game's reload and ammo-selection checks read that list.
 * Equip, per-frame, mod-change and reload hooks call TryApply, which saves the action's first-seen
 * array in OriginalByAction before writing the override. Unequip, and mod changes that leave no
 * override, call TryRestore to put the saved array back. The reload gates share CanActuallyReload,
 * and several prefixes return false to replace the game's method. Ammo unloading is blocked except
 * between the prefix and postfix of the two ammo-swap methods, which set and clear a per-thread
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using XMLData;

namespace DynamicMagazineItemsFromMods
{
    internal static class Patch_MagHeldScope
    {        
        /// <summary>
        /// Per-thread and false by default. The SwapAmmoType and SetAmmoType prefixes set it and
        /// their postfixes clear it, so RemoveCurrentlyLoadedAmmunition only runs inside those
        /// calls.
        /// </summary>
        [System.ThreadStatic]        private static bool s_AllowUnloadForSwap;

        /// <summary>
        /// Looked up once by name. If the field is absent this is null; TryApply and TryRestore
        /// then do nothing, and the list readers treat the base array as empty.
        /// </summary>
        private static readonly FieldInfo FI_MagNames =
            AccessTools.Field(typeof(ItemActionRanged), "MagazineItemNames");

        // Keep original array per action if you want a revert later
        private static readonly Dictionary<ItemActionRanged, string[]> OriginalByAction = new Dictionary<ItemActionRanged, string[]>();

        // Recognized property keys
        private static readonly string[] Keys =
        {
            "Action0.Magazine_items", "Action0.magazine_items", "Action0.MagazineItems", "Action0.magazineItems",
            "Action1.Magazine_items", "Action1.magazine_items", "Action1.MagazineItems", "Action1.magazineItems",
            "Action2.Magazine_items", "Action2.magazine_items", "Action2.MagazineItems", "Action2.magazineItems",
            "Action3.Magazine_items", "Action3.magazine_items", "Action3.MagazineItems", "Action3.magazineItems",
            "Magazine_items", "magazine_items", "MagazineItems", "magazineItems"
        };

        // =============== HARMONY HOOKS ===============

        // Equip / draw
        public static void StartHolding_Prefix(ItemActionRanged __instance, ItemActionData _data)
            => TryApply(__instance, _data?.invData?.itemValue);
        /// <summary>
        /// Applied both before and after StartHolding. Repeating TryApply is harmless because the
        /// original array is captured only on the first call.
        /// </summary>
        public static void StartHolding_Postfix(ItemActionRanged __instance, ItemActionData _data)
            => TryApply(__instance, _data?.invData?.itemValue);

        // Unequip
        public static void StopHolding_Prefix(ItemActionRanged __instance, ItemActionData _data)
            => TryRestore(__instance);
        /// <summary>
        /// Restoring twice is harmless: the first call removes the saved entry, so the second finds
        /// nothing to restore.
        /// </summary>
        public static void StopHolding_Postfix(ItemActionRanged __instance, ItemActionData _data)
            => TryRestore(__instance);

        // Mods changed (attachments)
        public static void OnModsChanged_Postfix(ItemActionRanged __instance, ItemActionData _data)
        {
            var iv = _data?.invData?.itemValue;
            if (iv == null) return;
            // If the item still carries an override after the attachment change, it is re-applied.
            // If the attachments no longer provide one, the saved array is put back.
            var override_ = ResolveMagListFromOverrides(iv);
            if (override_ != null && override_.Length > 0) TryApply(__instance, iv);
            else TryRestore(__instance);
        }

        // Most common per-frame gate
        public static void OnHoldingUpdate_Prefix(ItemActionRanged __instance, ItemActionData _actionData)
        {
            // Reads the item from the holder's inventory rather than from the action data, and
            // does nothing when no entity holds the weapon.
            var holder = _actionData?.invData?.holdingEntity;
            var iv = holder?.inventory?.holdingItemItemValue;
            if (holder == null || iv == null) return;
            TryApply(__instance, iv);
        }

        // Some mods/UI paths call this to make sure mag list is ready
        public static void EnsureApplied_Entity_Prefix(ItemActionRanged __instance, EntityAlive _entity)
            => TryApply(__instance, _entity?.inventory?.holdingItemItemValue);

        // --------- RELOAD HOOKS ---------

        // Gate the initial request
        public static bool RequestReload_Prefix(ItemActionRanged __instance, ItemActionRanged.ItemActionDataRanged _adr)
        {
            if (_adr == null) return true;
            var holder = _adr.invData.holdingEntity;
            var iv = holder?.inventory?.holdingItemItemValue;
            TryApply(__instance, iv);
            // Returning false skips the game's RequestReload. The request flag is cleared first so
            // that no pending request is left set.
            if (!CanActuallyReload(__instance, holder, iv, _adr))
            {
                _adr.isReloadRequested = false;
                return false;
            }
            return true;
        }

        // Gate the actual reload routine
        public static bool ReloadGun_Prefix(ItemActionRanged __instance, ItemActionData _actionData)
        {
            var holder = _actionData?.invData?.holdingEntity;
            var iv = holder?.inventory?.holdingItemItemValue;
            if (holder == null || iv == null) return true;

            TryApply(__instance, iv);
            if (!CanActuallyReload(__instance, holder, iv, _actionData))
            {
                // On a denied reload the game's ReloadGun is skipped. CancelReload, clearing all
                // three reload flags and resetting the avatar's reload bool take the weapon out of
                // its reload state.
                var adr = _actionData as ItemActionRanged.ItemActionDataRanged;
                if (adr != null)
                {
                    // mirror vanilla "no ammo" cleanup
                    __instance.CancelReload(adr, true);
                    adr.isReloadRequested = false;
                    adr.isReloading = false;
                    adr.isWeaponReloading = false;
                    holder.emodel?.avatarController?.SetReloadBool(false);
                }
                return false;
            }
            return true;
        }

        // Safety client RPC path
        public static bool ItemReloadServer_Prefix(GameManager __instance, int _entityId)
        {
            // Any exception falls through to return true, so the incoming reload goes ahead
            // unchanged. Only a held ranged gun with nothing to load blocks it.
            try
            {
                var world = GameManager.Instance?.World;
                var holder = world?.GetEntity(_entityId) as EntityAlive;
                if (holder == null) return true;

                var gun = holder.inventory?.GetHoldingGun();
                if (!(gun is ItemActionRanged ara)) return true;

                var iv = holder.inventory.holdingItemItemValue;
                TryApply(ara, iv);

                if (!CanActuallyReload(ara, holder, iv))
                    return false; // skip incoming reload RPC
            }
            catch
            {
                // fail-open
            }
            return true;
        }

        /// <summary>
        /// Returning the flag means the original runs only while a swap hook has raised it; at any
        /// other time unloading is skipped.
        /// </summary>
        public static bool RemoveCurrentlyLoadedAmmunition_Prefix(
       ItemActionRanged __instance, ItemValue _gun, ItemValue _ammo, EntityAlive _entity)
        {
            // Only allow unloading when we are explicitly asked to swap ammo,
            // not during normal reload/passive calls.
            return s_AllowUnloadForSwap;
        }

        // ---- Wrap the explicit ammo choices (id-based) ----
        public static void SwapAmmoType_Prefix(ItemActionRanged __instance, EntityAlive _entity, int _ammoItemId)
        {
            // The flag is raised before the list is applied, so any
            // RemoveCurrentlyLoadedAmmunition call made during the swap passes the gate.
            s_AllowUnloadForSwap = true;
            TryApply(__instance, _entity?.inventory?.holdingItemItemValue);
        }
        public static void SwapAmmoType_Postfix(ItemActionRanged __instance, EntityAlive _entity, int _ammoItemId)
        {
            s_AllowUnloadForSwap = false;
        }

        // ---- Wrap the explicit ammo choices (index/id variants) ----
        public static void SetAmmoType_Prefix(
            ItemActionRanged __instance, EntityAlive _entity, ref ItemValue _gun, int _lastSelectedIndex, int _newSelectedIndex)
        {
            s_AllowUnloadForSwap = true;
            TryApply(__instance, _gun);
        }
        public static void SetAmmoType_Postfix(
            ItemActionRanged __instance, EntityAlive _entity, ref ItemValue _gun, int _lastSelectedIndex, int _newSelectedIndex)
        {
            s_AllowUnloadForSwap = false;
        }

        /// <summary>
        /// Replaces the game's CanReload entirely: it always returns false and reports through
        /// __result. Reload is allowed when all of these hold: the weapon is not already reloading,
        /// a local player is not cancelling inventory actions, the magazine Meta is below the
        /// maximum, and the selected ammo is in the inventory or bag or ammo is infinite. Any
        /// exception reports false.
        /// </summary>
        public static bool CanReload_Prefix(ItemActionRanged __instance, ItemActionData _actionData, ref bool __result)
        {
            try
            {
                var holder = _actionData.invData.holdingEntity;
                var iv = holder.inventory.holdingItemItemValue;

                TryApply(__instance, iv);

                var maxAmmo = __instance.GetMaxAmmoCount(_actionData);
                var names = ResolveMagOrVanilla(__instance, iv);
                if (names.Length == 0) { __result = false; return false; }
                // The index is reset on the item itself, e.g. index 2 with a two-entry list
                // becomes 0.
                if (iv.SelectedAmmoTypeIndex >= names.Length) iv.SelectedAmmoTypeIndex = 0;

                var item = ItemClass.GetItem(names[iv.SelectedAmmoTypeIndex], false);
                var adr = (ItemActionRanged.ItemActionDataRanged)_actionData;
                var player = holder as EntityPlayerLocal;

                bool canReload =
                    ItemActionRanged.NotReloading(adr) &&
                    (player == null || !player.CancellingInventoryActions) &&
                    _actionData.invData.itemValue.Meta < maxAmmo &&
                    (holder.inventory.GetItemCount(item, false, -1, -1, true) > 0 ||
                     holder.bag.GetItemCount(item, -1, -1, true) > 0 ||
                     __instance.HasInfiniteAmmo(_actionData));

                __result = canReload;
            }
            catch { __result = false; }
            return false; // we've handled the result
        }
        /// <summary>
        /// Also always skips the original. When an override applies, ResolveMagOrVanilla has
        /// already reset an out-of-range index on the item. For the base list, an out-of-range
        /// index maps to 0 only for this lookup.
        /// </summary>
        public static bool IsAmmoUsableUnderwater_Prefix(ItemActionRanged __instance, EntityAlive holdingEntity, ref bool __result)
        {
            try
            {
                var iv = holdingEntity.inventory.holdingItemItemValue;
                var names = ResolveMagOrVanilla(__instance, iv);
                if (names.Length == 0) { __result = false; return false; }
                int idx = (iv.SelectedAmmoTypeIndex < names.Length) ? iv.SelectedAmmoTypeIndex : 0;
                __result = ItemClass.GetItem(names[idx], false).ItemClass.UsableUnderwater;
            }
            catch { __result = false; }
            return false;
        }
        /// <summary>
        /// Searches the active list for the entry whose item type equals the id, stores its
        /// position as a byte and skips the original. If nothing matches or an exception is thrown,
        /// the game's method runs instead.
        /// </summary>
        public static bool SetSelectedAmmoById_Prefix(ItemActionRanged __instance, int _ammoItemId, ItemValue _gun)
        {
            try
            {
                var names = GetLiveList(__instance, _gun);      // must be the active list
                for (int i = 0; i < names.Length; i++)
                {
                    if (ItemClass.GetItem(names[i], false).type == _ammoItemId)
                    {
                        _gun.SelectedAmmoTypeIndex = (byte)i;
                        return false; // done
                    }
                }
            }
            catch { /* fall back to vanilla below */ }
            return true; // let vanilla do the fallback
        }
        /// <summary>
        /// An out-of-range index picks entry 0. Choosing the already-selected index lets the game's
        /// method run. Otherwise the swap goes through SwapAmmoType with the chosen item class id
        /// and the original is skipped, as it also is on empty lists and exceptions.
        /// </summary>
        public static bool SwapSelectedAmmo_Prefix(ItemActionRanged __instance, EntityAlive _entity, int _ammoIndex)
        {
            try
            {
                var gun = _entity.inventory.holdingItemItemValue;
                var names = ResolveMagOrVanilla(__instance, gun); // override if present
                if (names.Length == 0) return false;              // nothing to select; bail
                if (_ammoIndex < 0 || _ammoIndex >= names.Length) _ammoIndex = 0;
                if (_ammoIndex == gun.SelectedAmmoTypeIndex) return true;

                var ic = ItemClass.GetItemClass(names[_ammoIndex], false);
                if (ic != null) { __instance.SwapAmmoType(_entity, ic.Id); }
            }
            catch { }
            return false; // skip vanilla
        }

        // =============== CORE LOGIC ===============

        // Single source of truth: do we have a bullet to chamber?
        private static bool CanActuallyReload(ItemActionRanged action, EntityAlive holder, ItemValue gunIV, ItemActionData act = null)
        {
            // Returns false when the magazine is full, when no ammo list exists, or when the
            // selected ammo is in neither the inventory nor the bag and ammo is not infinite.
            // Without ranged action data it takes the held item's first action data. Failing that,
            // it builds a throwaway one at index 0 only to ask the maximum; infinite ammo then
            // counts as false.
            if (action == null || holder == null || gunIV == null) return false;

            var adr = act as ItemActionRanged.ItemActionDataRanged;
            if (adr == null)
            {
                // try weapon’s own data
                var list = holder.inventory?.holdingItemData?.actionData;
                if (list != null && list.Count > 0)
                    adr = list[0] as ItemActionRanged.ItemActionDataRanged;
            }

            int maxAmmo = (adr != null) ? action.GetMaxAmmoCount(adr)
                                        : action.GetMaxAmmoCount(new ItemActionRanged.ItemActionDataRanged(holder.inventory.holdingItemData, 0));
            // Example: Meta 30 against a maximum of 30 counts as full, so no reload happens.
            if (gunIV.Meta >= maxAmmo) return false; // magazine is "full"

            var names = ResolveMagOrVanilla(action, gunIV);
            if (names.Length == 0) return false;

            if (gunIV.SelectedAmmoTypeIndex >= names.Length)
                gunIV.SelectedAmmoTypeIndex = 0;

            var ammoItem = ItemClass.GetItem(names[gunIV.SelectedAmmoTypeIndex], false);
            bool hasAmmo =
                holder.inventory.GetItemCount(ammoItem, false, -1, -1, true) > 0 ||
                holder.bag.GetItemCount(ammoItem, -1, -1, true) > 0 ||
                (adr != null && action.HasInfiniteAmmo(adr));

            return hasAmmo;
        }

        /// <summary>
        /// Does nothing when the item has no override list, so weapons without the property keep
        /// their array. SplitCsv builds a new array on each call, so the reference test always
        /// differs and the field is rewritten every time. The selected index is then clamped to the
        /// new length.
        /// </summary>
        private static void TryApply(ItemActionRanged action, ItemValue iv)
        {
            if (action == null || iv == null || FI_MagNames == null) return;

            var ovr = ResolveMagListFromOverrides(iv);
            if (ovr == null || ovr.Length == 0) return;

            var cur = (string[])FI_MagNames.GetValue(action) ?? System.Array.Empty<string>();
            // Only the first array seen per action is kept, so later calls never replace the saved
            // original with an override.
            if (!OriginalByAction.ContainsKey(action)) OriginalByAction[action] = cur;

            if (cur != ovr) FI_MagNames.SetValue(action, ovr);
            if (iv.SelectedAmmoTypeIndex >= ovr.Length) iv.SelectedAmmoTypeIndex = 0;
        }

        /// <summary>
        /// Puts the saved array back and drops the entry, so the next TryApply captures the array
        /// afresh. Actions that were never overridden are left alone.
        /// </summary>
        private static void TryRestore(ItemActionRanged action)
        {
            if (action == null || FI_MagNames == null) return;
            if (OriginalByAction.TryGetValue(action, out var orig))
            {
                FI_MagNames.SetValue(action, orig);
                OriginalByAction.Remove(action);
            }
        }
        /// <summary>
        /// Returns the override list first, resetting the item's index to 0 if it is out of range.
        /// Otherwise it returns the action's current array, which may itself be an override already
        /// applied. It never returns null.
        /// </summary>
        private static string[] ResolveMagOrVanilla(ItemActionRanged inst, ItemValue iv)
        {
            var ovr = ResolveMagListFromOverrides(iv);
            if (ovr != null && ovr.Length > 0)
            {
                // Ensure the selected index is valid for the override list
                if (iv != null && iv.SelectedAmmoTypeIndex >= ovr.Length)
                    iv.SelectedAmmoTypeIndex = 0;
                return ovr;
            }
            var vanilla = (string[])FI_MagNames?.GetValue(inst);
            return vanilla ?? System.Array.Empty<string>();
        }

        // Prefer override → current live array → empty
        private static string[] GetLiveList(ItemActionRanged action, ItemValue iv)
        {
            // Uses the same lookup order as ResolveMagOrVanilla but leaves the item's selected
            // index untouched.
            var ovr = ResolveMagListFromOverrides(iv);
            if (ovr != null && ovr.Length > 0) return ovr;
            var arr = (string[])FI_MagNames?.GetValue(action);
            return arr ?? System.Array.Empty<string>();
        }

        /// <summary>
        /// Tries Keys in order, the Action0 to Action3 variants first and then the unprefixed
        /// names, and the first non-empty value wins. Returns null when no key is set or the item
        /// is null.
        /// </summary>
        private static string[] ResolveMagListFromOverrides(ItemValue iv)
        {
            if (iv == null) return null;
            for (int i = 0; i < Keys.Length; i++)
            {
                var v = iv.GetPropertyOverride(Keys[i], null);
                if (!string.IsNullOrEmpty(v)) return SplitCsv(v);
            }
            return null;
        }

        /// <summary>
        /// Splits on commas and semicolons alike, trims each piece and drops empty ones, so "a, ;b"
        /// gives [a, b]. The loop runs up to i == Length so the last piece is added even without a
        /// trailing separator.
        /// </summary>
        private static string[] SplitCsv(string csv)
        {
            if (string.IsNullOrEmpty(csv)) return System.Array.Empty<string>();
            var outList = new List<string>(8);
            int start = 0;
            for (int i = 0; i <= csv.Length; i++)
            {
                if (i == csv.Length || csv[i] == ',' || csv[i] == ';')
                {
                    var s = csv.Substring(start, i - start).Trim();
                    if (s.Length > 0) outList.Add(s);
                    start = i + 1;
                }
            }
            return outList.ToArray();
        }
    }
}
