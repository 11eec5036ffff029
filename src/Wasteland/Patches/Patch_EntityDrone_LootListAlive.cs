/*
 * Makes the loot list used by drone LoadMods come from the drone class's LootListAlive property. A
 * transpiler swaps the first "roboticDrone" string literal in LoadMods for a call to
 * GetLootListAlive with the drone instance. That method reads the entity's class id, finds the
 * class's properties through reflection and returns the configured list only if a loot container
 * by that name exists. Every failure path, including an exception, falls back to "roboticDrone",
 * so the patched method always receives a name.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Wasteland.Patches
{
    /// <summary>
    /// Replaces the hard-coded "roboticDrone" loot list in EntityDrone.LoadMods
    /// with the entity class's LootListAlive property, when it names a known container.
    /// </summary>
    [HarmonyPatch(typeof(EntityDrone), "LoadMods")]
    public static class Patch_EntityDrone_LootListAlive
    {
        /// <summary>
        /// Serves both as the IL literal searched for and as the fallback result.
        /// </summary>
        private const string DefaultLootList = "roboticDrone";

        // Called from the patched IL with the drone instance
        private static string GetLootListAlive(object droneInstance)
        {
            try
            {
                if (droneInstance == null) return DefaultLootList;

                object classValue = GetMemberValue(droneInstance, "entityClass");
                // The member's value must be a boxed int; any other type, or a missing member,
                // falls back to the default.
                if (!(classValue is int classId)) return DefaultLootList;

                if (EntityClass.list == null) return DefaultLootList;
                if (!EntityClass.list.TryGetValue(classId, out var ecClass) || ecClass == null) return DefaultLootList;

                object dyn = GetDynamicProperties(ecClass);
                if (dyn == null) return DefaultLootList;

                string lootList = DP_GetString(dyn, "LootListAlive");
                // Example: a LootListAlive of "droneLootBig" is used only when GetLootContainer
                // finds it; a misspelled name yields the default.
                if (!string.IsNullOrEmpty(lootList) && LootContainer.GetLootContainer(lootList, true) != null)
                    return lootList;

                return DefaultLootList;
            }
            catch
            {
                return DefaultLootList;
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator il, MethodBase orig)
        {
            var codes = new List<CodeInstruction>(instructions);
            // The name and the single object parameter given here must match GetLootListAlive for
            // the emitted call to bind to it.
            MethodInfo getLootList = AccessTools.Method(typeof(Patch_EntityDrone_LootListAlive), "GetLootListAlive", new Type[] { typeof(object) });
            bool replaced = false;

            for (int i = 0; i < codes.Count; i++)
            {
                var code = codes[i];
                // replaced limits the swap to the first matching literal; any later "roboticDrone"
                // literals stay unchanged.
                bool isTarget = !replaced
                                && code.opcode == OpCodes.Ldstr
                                && code.operand is string text
                                && text == DefaultLootList;

                if (isTarget)
                {
                    // ldstr "roboticDrone" -> ldarg.0; call GetLootListAlive(object)
                    codes[i] = new CodeInstruction(OpCodes.Ldarg_0);
                    codes.Insert(i + 1, new CodeInstruction(OpCodes.Call, getLootList));
                    replaced = true;
                }
            }

            return codes;
        }

        // ---------------- Reflection helpers ----------------

        private static object GetMemberValue(object obj, string name)
        {
            if (obj == null || string.IsNullOrEmpty(name)) return null;
            var t = obj.GetType();

            // Exact-name lookup through AccessTools comes first, then a case-insensitive scan of
            // instance fields; properties are tried only when no field matches.
            var f = AccessTools.Field(t, name) ?? FindFieldCI(t, name);
            if (f != null) return f.GetValue(obj);

            var p = AccessTools.Property(t, name) ?? FindPropertyCI(t, name);
            if (p != null)
            {
                var getter = p.GetGetMethod(true);
                if (getter != null) return getter.Invoke(obj, null);
            }

            return null;
        }

        private static object GetDynamicProperties(object owner)
        {
            if (owner == null) return null;

            // Names are tried in order and the first non-null value wins, so a null "Properties"
            // still lets "DynamicProperties" be tried.
            string[] names = { "Properties", "properties", "DynamicProperties" };
            for (int i = 0; i < names.Length; i++)
            {
                object value = GetMemberValue(owner, names[i]);
                if (value != null) return value;
            }

            return null;
        }

        // dyn.GetString(key, null), then dyn.GetString(key); empty results fall through
        private static string DP_GetString(object dynProps, string key)
        {
            if (dynProps == null || string.IsNullOrEmpty(key)) return null;
            var t = dynProps.GetType();

            var m = AccessTools.Method(t, "GetString", new Type[] { typeof(string), typeof(string) });
            if (m != null)
            {
                string value = m.Invoke(dynProps, new object[] { key, null }) as string;
                if (!string.IsNullOrEmpty(value)) return value;
            }

            m = AccessTools.Method(t, "GetString", new Type[] { typeof(string) });
            if (m != null)
            {
                string value = m.Invoke(dynProps, new object[] { key }) as string;
                if (!string.IsNullOrEmpty(value)) return value;
            }

            return null;
        }

        /// <summary>
        /// Fallback when the exact-case lookup fails; returns the first instance field, public or
        /// not, whose name matches ignoring case.
        /// </summary>
        private static FieldInfo FindFieldCI(Type t, string name)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var f in t.GetFields(flags))
                if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        private static PropertyInfo FindPropertyCI(Type t, string name)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var p in t.GetProperties(flags))
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p;
            return null;
        }
    }
}
