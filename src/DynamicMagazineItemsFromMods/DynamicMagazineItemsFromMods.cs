/*
 * Adds Patch_MagHeldScope's prefixes and postfixes when the mod loads. They go onto
 * ItemActionRanged's holding, reload, ammo-swap, underwater and ammo-removal methods, and onto
 * GameManager.ItemReloadServer. Loader.Init is reached only from the IModApi hook. Each target is
 * found by name through reflection, and it is skipped quietly when no method with that name and
 * signature exists. The mod therefore loads with whatever subset of patches matches the game's
 * methods. Handler methods are referenced by nameof, so renaming a handler in Patch_MagHeldScope
 * changes the string passed here.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace DynamicMagazineItemsFromMods
{
	using Harmony = HarmonyLib.Harmony;

	public class MagOverrideMod : IModApi
	{
		public void InitMod(Mod _) => Loader.Init();
	}

	public static class Loader
	{
		public static void Init()
		{
			// A single Harmony instance, with one ID, applies every patch below.
			var h = new Harmony("yourname.dynamic_magazine_items_from_mods.heldscope");

			// (method, prefix, postfix, typesOrNull)
			PatchIf(typeof(ItemActionRanged), "StartHolding",
					prefix: nameof(Patch_MagHeldScope.StartHolding_Prefix),
					postfix: nameof(Patch_MagHeldScope.StartHolding_Postfix),
					h: h);

			PatchIf(typeof(ItemActionRanged), "StopHolding",
					prefix: nameof(Patch_MagHeldScope.StopHolding_Prefix),
					postfix: nameof(Patch_MagHeldScope.StopHolding_Postfix),
					h: h);

			PatchIf(typeof(ItemActionRanged), "OnModificationsChanged",
					postfix: nameof(Patch_MagHeldScope.OnModsChanged_Postfix),
					h: h);

			PatchIf(typeof(ItemActionRanged), "OnHoldingUpdate",
					prefix: nameof(Patch_MagHeldScope.OnHoldingUpdate_Prefix),
					h: h);

			// SwapSelectedAmmo is patched again further down with a second prefix, so the same
			// method ends up with two prefixes.
			PatchIf(typeof(ItemActionRanged), "SwapSelectedAmmo",
				prefix: nameof(Patch_MagHeldScope.EnsureApplied_Entity_Prefix),
				types: new[] { typeof(EntityAlive), typeof(int) },
				h: h);

			PatchIf(typeof(ItemActionRanged), "requestReload",
					prefix: nameof(Patch_MagHeldScope.RequestReload_Prefix),
					types: new[] { typeof(ItemActionRanged.ItemActionDataRanged) },  // EXACT signature
					h: h);

			// Ensure loaded ammo gets removed (returned) using the current mag’s pool
			PatchIf(typeof(ItemActionRanged), "ReloadGun",
					prefix: nameof(Patch_MagHeldScope.ReloadGun_Prefix),
					h: h);

			PatchIf(typeof(GameManager), "ItemReloadServer",
					prefix: nameof(Patch_MagHeldScope.ItemReloadServer_Prefix),
					types: new[] { typeof(int) },
					h: h);

			PatchIf(typeof(ItemActionRanged), "CanReload",
					prefix: nameof(Patch_MagHeldScope.CanReload_Prefix),
					h: h);

			PatchIf(typeof(ItemActionRanged), "IsAmmoUsableUnderwater",
					prefix: nameof(Patch_MagHeldScope.IsAmmoUsableUnderwater_Prefix),
					h: h);

			PatchIf(typeof(ItemActionRanged), "setSelectedAmmoById",
					prefix: nameof(Patch_MagHeldScope.SetSelectedAmmoById_Prefix),
					h: h);

			// swap-time handling
			PatchIf(typeof(ItemActionRanged), "SwapSelectedAmmo",
					prefix: nameof(Patch_MagHeldScope.SwapSelectedAmmo_Prefix),
					types: new[] { typeof(EntityAlive), typeof(int) },
					h: h);

			PatchIf(typeof(ItemActionRanged), "SwapAmmoType",
					prefix: nameof(Patch_MagHeldScope.SwapAmmoType_Prefix),
					postfix: nameof(Patch_MagHeldScope.SwapAmmoType_Postfix),
					types: new[] { typeof(EntityAlive), typeof(int) },
					h: h);

			// MakeByRefType lets the lookup match a ref or out ItemValue parameter. A plain
			// ItemValue type would find nothing, and the patch would be skipped.
			PatchIf(typeof(ItemActionRanged), "SetAmmoType",
					prefix: nameof(Patch_MagHeldScope.SetAmmoType_Prefix),
					postfix: nameof(Patch_MagHeldScope.SetAmmoType_Postfix),
					types: new[] { typeof(EntityAlive), typeof(ItemValue).MakeByRefType(), typeof(int), typeof(int) },
					h: h);

			// Block the “can’t remove…” warning path inside RemoveCurrentlyLoadedAmmunition
			TryPatchRemoveNoWarn(h, typeof(ItemActionRanged),
				candidateNames: new[] { "removeCurrentlyLoadedAmmunition", "RemoveCurrentlyLoadedAmmunition" },
				argTypes: new[] { typeof(ItemValue), typeof(ItemValue), typeof(EntityAlive) });

		}

		// Try a few candidate names; if none found, silently skip.
		static void TryPatchRemoveNoWarn(Harmony h, Type targetType, string[] candidateNames, Type[] argTypes)
		{
			// Each candidate name is tried with public and non-public instance lookup and the
			// exact argument types. The first match is used, and only a prefix is attached.
			MethodInfo mi = null;

			// explicit (ItemValue, ItemValue, EntityAlive)
			foreach (var n in candidateNames)
			{
				mi = targetType.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
										  null, argTypes, null);
				if (mi != null) break;
			}
			if (mi == null) return;

			var prefix = new HarmonyMethod(typeof(Patch_MagHeldScope), nameof(Patch_MagHeldScope.RemoveCurrentlyLoadedAmmunition_Prefix));
			h.Patch(mi, prefix: prefix);
		}

		static void PatchIf(Type t, string name, string prefix = null, string postfix = null, Type[] types = null, Harmony h = null)
		{
			// Without types, the method is matched by name among those declared directly on t.
			// With types, the parameter list must match exactly.
			MethodInfo mi = types == null
				? AccessTools.DeclaredMethod(t, name)
				: AccessTools.DeclaredMethod(t, name, types);

			// A missing target leaves that method unpatched and writes nothing to the log.
			if (mi == null) return;

			// A null or empty handler name becomes a null HarmonyMethod, so Patch attaches only
			// the side that was given.
			var pre = string.IsNullOrEmpty(prefix) ? null : new HarmonyMethod(typeof(Patch_MagHeldScope), prefix);
			var post = string.IsNullOrEmpty(postfix) ? null : new HarmonyMethod(typeof(Patch_MagHeldScope), postfix);
			h.Patch(mi, prefix: pre, postfix: post);
		}
	}
}
