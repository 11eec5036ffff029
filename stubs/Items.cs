// Stand-in for the game's API: items, inventories, item actions and properties.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class ItemClass
{
    /// <summary>
    /// The game's item table; the host fills it.
    /// </summary>
    public static readonly List<ItemClass> list = new List<ItemClass>();

    public int Id;
    public string Name;
    public bool UsableUnderwater;
    public DynamicProperties Properties = new DynamicProperties();
    public ItemAction[] Actions = new ItemAction[0];

    public static ItemClass GetItemClass(string _name, bool _caseInsensitive) =>
        list.FirstOrDefault(c => string.Equals(c.Name, _name, _caseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

    public static ItemValue GetItem(string _name, bool _caseInsensitive) =>
        new ItemValue { type = GetItemClass(_name, _caseInsensitive)?.Id ?? 0 };
}

public class ItemClassWaterContainer : ItemClass
{
}

public class ItemValue
{
    public int type;
    public int Meta;
    public byte SelectedAmmoTypeIndex;

    /// <summary>
    /// The mods installed on the item.
    /// </summary>
    public ItemValue[] Modifications = new ItemValue[0];

    public ItemClass ItemClass => ItemClass.list.FirstOrDefault(c => c.Id == type);

    /// <summary>
    /// The first installed mod whose item class sets the property answers; else the default.
    /// </summary>
    public string GetPropertyOverride(string _propertyName, string _default)
    {
        foreach (var mod in Modifications)
        {
            var value = mod.ItemClass?.Properties.GetString(_propertyName);
            if (value != null)
            {
                return value;
            }
        }
        return _default;
    }
}

public class ItemStack
{
    public ItemValue itemValue;
    public int count;
}

public class ItemInventoryData
{
    public ItemClass item;
    public ItemValue itemValue;
    public EntityAlive holdingEntity;
    public List<ItemActionData> actionData = new List<ItemActionData>();
}

public class Inventory
{
    public ItemInventoryData holdingItemData;
    public readonly List<ItemStack> items = new List<ItemStack>();

    public ItemValue holdingItemItemValue => holdingItemData?.itemValue;

    public ItemAction GetHoldingGun() => holdingItemData?.item?.Actions.FirstOrDefault();

    /// <summary>
    /// Counts every stack of the same type and ignores the other four arguments, whereas the game
    /// uses them to filter what it counts, such as leaving out the held item.
    /// </summary>
    public int GetItemCount(ItemValue _item, bool _doNotCountHolding, int _seed, int _meta, bool _ignoreModdedItems) =>
        items.Where(s => s.itemValue.type == _item.type).Sum(s => s.count);
}

public class Bag
{
    public readonly List<ItemStack> items = new List<ItemStack>();

    public int GetItemCount(ItemValue _item, int _seed, int _meta, bool _ignoreModdedItems) =>
        items.Where(s => s.itemValue.type == _item.type).Sum(s => s.count);
}

public class ItemActionData
{
    public ItemInventoryData invData;

    public ItemActionData(ItemInventoryData _invData, int _indexInEntityOfAction)
    {
        invData = _invData;
    }
}

public class ItemAction
{
    public virtual void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
    }
}

public class ItemActionDumpWater : ItemAction
{
    public override void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        Log.Out($"Dumped {_actionData.invData.itemValue.Meta} water");
        _actionData.invData.itemValue.Meta = 0;
    }
}

public class ItemActionSpawnTurret : ItemAction
{
    public int entityClassId;
    public string entityToSpawn;

    public override void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        Log.Out($"Spawned entity class {entityClassId} ({entityToSpawn})");
    }
}

public class DynamicProperties
{
    public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

    public bool Contains(string _name) => Values.ContainsKey(_name);

    public string GetString(string _name) => Values.TryGetValue(_name, out var v) ? v : null;

    public float GetFloat(string _name) => StringParsers.ParseFloat(Values[_name], 0, -1, NumberStyles.Any);
}

public static class StringParsers
{
    /// <summary>
    /// Parses the invariant way from _start to _end (exclusive; -1 is the end of the text).
    /// </summary>
    public static float ParseFloat(string _input, int _start, int _end, NumberStyles _style)
    {
        int end = _end < 0 ? _input.Length : _end;
        return float.Parse(_input.Substring(_start, end - _start), _style, CultureInfo.InvariantCulture);
    }
}

public static class Localization
{
    /// <summary>
    /// Key to text; the host fills it. A key without text is given back as it is.
    /// </summary>
    public static readonly Dictionary<string, string> dictionary = new Dictionary<string, string>();

    public static string Get(string _key) => Get(_key, false);

    /// <summary>
    /// _caseInsensitive is ignored, so lookups are always case-sensitive here, unlike the game,
    /// which can match keys without regard to case.
    /// </summary>
    public static string Get(string _key, bool _caseInsensitive) => dictionary.TryGetValue(_key, out var text) ? text : _key;

    public static bool Exists(string _key, bool _caseInsensitive) => dictionary.ContainsKey(_key);
}
