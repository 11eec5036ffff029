// Stand-in for the game's API: workstations, weather, dialogs and quests, buff actions.
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

public class GameTimer
{
    public static readonly GameTimer Instance = new GameTimer();

    /// <summary>
    /// The game's tick count, 20 a second; the host sets it.
    /// </summary>
    public ulong ticks;
}

public class Recipe
{
}

public class RecipeQueueItem
{
    public Recipe Recipe;
    public int Multiplier;
    public float CraftingTimeLeft;
}

public class TileEntityWorkstation
{
    public Vector3i worldPos;
    public ulong lastTickTime;
    public RecipeQueueItem[] queue = new RecipeQueueItem[0];

    /// <summary>
    /// The last slot of the queue is the one being crafted.
    /// </summary>
    public bool IsCrafting => queue.Length > 0 && queue[queue.Length - 1]?.Recipe != null && queue[queue.Length - 1].Multiplier > 0;

    public Vector3i ToWorldPos() => worldPos;

    /// <summary>
    /// Advances the running craft by the seconds since the last tick and stamps this tick.
    /// </summary>
    public void UpdateTick(World world)
    {
        ulong now = GameTimer.Instance.ticks;
        float dt = (now - lastTickTime) / 20f;
        if (IsCrafting)
        {
            queue[queue.Length - 1].CraftingTimeLeft -= dt;
        }
        lastTickTime = now;
    }
}

public static class SkyManager
{
    public static void SetFogDebugColor(Color _color)
    {
        Log.Out($"Fog colour {_color}");
    }
}

public static class WeatherManager
{
    public static float forceWind;
    public static float forceRain;
    public static float forceClouds;
}

public class Dialog
{
}

public class Quest
{
    /// <summary>
    /// The game's quests by id; the host fills it.
    /// </summary>
    public static readonly Dictionary<string, Quest> list = new Dictionary<string, Quest>();

    public string POIName;

    public string GetPOIName() => POIName;
}

public class DialogResponseQuest
{
    public string Text;
    public Quest Quest;

    public DialogResponseQuest(string _questId, string _nextStatementId, string _returnStatementId, string _text, Dialog _ownerDialog, int _listIndex, int _tier)
    {
        Text = _text;
        Quest = Quest.list.TryGetValue(_questId, out var q) ? q : null;
    }
}

public class MinEventParams
{
}

public class MinEventActionRemoveBuff
{
    private string buffName;

    public virtual void Execute(MinEventParams _params)
    {
        Log.Out($"Buff removed: {buffName}");
    }

    public virtual bool ParseXmlAttribute(XAttribute _attribute)
    {
        if (_attribute.Name == "buff")
        {
            buffName = _attribute.Value;
            return true;
        }
        return false;
    }
}

namespace XMLData
{
    /// <summary>
    /// The game's namespace of XML data classes; the mod only imports it.
    /// </summary>
    internal static class XmlData
    {
    }
}
