/*
 * Checks several world patches in turn: a radiation marker on quest responses, the amount a water
 * container dumps, forced weather from a min-event, biome distance tracking with its cap, dropped
 * item lifetimes, outside temperature and workstation craft speed. The biome tracker keeps its
 * state in static fields, so StartTracking resets them through Traverse before each test. MoveAt
 * drives the tracker by setting the time and position and calling Update.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
    private static World world => GameManager.Instance.World;

    /// <summary>
    /// A POI with a location name and quest tags parsed from a comma list.
    /// </summary>
    private static PrefabInstance Poi(string _name, string _questTags) =>
        new PrefabInstance { location = { Name = _name }, prefab = { questTags = FastTags<TagGroup.Global>.Parse(_questTags) } };

    /// <summary>
    /// Builds a quest response and returns its text, where any marker appears.
    /// </summary>
    private static string Response(string _questId) => new DialogResponseQuest(_questId, "", "", "Go", new Dialog(), 0, 1).Text;

    [Fact]
    public void QuestToARadiationPoiIsMarkedOnce()
    {
        Localization.dictionary.Clear();
        Localization.dictionary["poi_factory"] = "Old Factory";
        Quest.list.Clear();
        Quest.list["q1"] = new Quest { POIName = "Old Factory" };
        Quest.list["q2"] = new Quest { POIName = "Old School" };
        var pois = world.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator().allPrefabs;
        pois.Add(Poi("Old School", "clear, fetch"));
        // The POI of q1 matches by its localized name and by its own name; tags match ignoring
        // case, yet the marker is added only once.
        pois.Add(Poi("poi_factory", "clear, radpoi"));
        pois.Add(Poi("Old Factory", "RADPOI"));

        Assert.Equal("[2CFA1F][☢][-]Go", Response("q1"));
        // The POI of q2 has no radpoi tag, and an unknown quest id is left alone.
        Assert.Equal("Go", Response("q2"));
        Assert.Equal("Go", Response("none"));
    }

    [Fact]
    public void WaterContainerUnder195DumpsAsFull()
    {
        void Dump(ItemClass _item, int _meta) => new ItemActionDumpWater()
            .ExecuteAction(new ItemActionData(new ItemInventoryData { item = _item, itemValue = new ItemValue { Meta = _meta } }, 0), true);
        // A water container below 195 dumps 19500, as if full; at 195, and for any other item, the
        // dump is the meta itself.
        Dump(new ItemClassWaterContainer(), 194);
        Dump(new ItemClassWaterContainer(), 195);
        Dump(new ItemClass(), 10);
        Assert.Contains("Dumped 19500 water", Log);
        Assert.Contains("Dumped 195 water", Log);
        Assert.Contains("Dumped 10 water", Log);
    }

    [Fact]
    public void ChangeWeatherForcesWhatItWasGiven()
    {
        // A locale with a decimal comma still reads the XML's decimal points.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        // Dispose puts the culture back for later tests.
        CultureInfo.CurrentCulture = comma;
        var storm = new MinEventActionChangeWeather();
        foreach (var (name, value) in new[] { ("fogColor", "0.1,0.2,0.3"), ("windForce", "250"), ("rain", "0.5"), ("clouds", "2"), ("buff", "b") })
        {
            Assert.True(storm.ParseXmlAttribute(new XAttribute(name, value)));
        }
        // snow is not an attribute this action accepts.
        Assert.False(storm.ParseXmlAttribute(new XAttribute("snow", "1")));
        storm.Execute(new MinEventParams());
        Assert.Contains("Fog colour RGB(0.1, 0.2, 0.3)", Log);
        // Wind 250 is held to 200 and clouds 2 to 1, while rain 0.5 is taken as given.
        Assert.Equal((200f, 0.5f, 1f), (WeatherManager.forceWind, WeatherManager.forceRain, WeatherManager.forceClouds));

        var clear = new MinEventActionChangeWeather();
        clear.ParseXmlAttribute(new XAttribute("fogColor", "clear"));
        clear.ParseXmlAttribute(new XAttribute("rain", "-1"));
        clear.Execute(new MinEventParams());
        new MinEventActionChangeWeather().Execute(new MinEventParams());
        GameManager.IsDedicatedServer = true;
        storm.Execute(new MinEventParams());
        Assert.Contains("Fog colour RGB(0.5, 0.5, 0.5)", Log);
        // Only the storm and the clear action logged a fog colour, and the forced values still
        // match the storm's after the clear action, an empty action and the storm on a dedicated
        // server; GameTest does not reset these statics.
        Assert.Equal(2, Logged("Fog colour"));
        Assert.Equal((200f, 0.5f, 1f), (WeatherManager.forceWind, WeatherManager.forceRain, WeatherManager.forceClouds));
    }

    private EntityPlayerLocal StartTracking(float _savedMetres, float _savedFlag)
    {
        // Puts the tracker's static state back to first use, including re-enabling its first
        // tracked entry.
        var tracker = Traverse.Create(typeof(Patch_BiomeDistanceTracker_OncePerSecond_PerBiomeShutdown));
        tracker.Field("_initChecked").SetValue(false);
        tracker.Field("_hasLastPos").SetValue(false);
        tracker.Field("_lastSampleTime").SetValue(0f);
        Traverse.Create(tracker.Field("Tracked").GetValue<Array>().GetValue(0)).Field("disabled").SetValue(false);
        // x below 1000 is desert, and anything else is forest.
        world.BiomeAt = (_x, _z) => new BiomeDefinition { m_sBiomeName = _x < 1000 ? "desert" : "forest" };
        var player = new EntityPlayerLocal();
        player.SetCVar("player_m_desert", _savedMetres);
        player.SetCVar("biome_disabled_desert", _savedFlag);
        return player;
    }

    private static void MoveAt(EntityPlayerLocal _player, float _time, float _x, float _y, float _z)
    {
        Time.time = _time;
        _player.position = new Vector3(_x, _y, _z);
        _player.Update();
    }

    [Fact]
    public void DesertDistanceCountsWholeMetresUpToTheCap()
    {
        var player = StartTracking(5040f, 0f);
        // The first update sets the baseline at the origin and marks the stats changed.
        MoveAt(player, 1000f, 0f, 0f, 0f);
        Assert.True(player.bPlayerStatsChanged);
        MoveAt(player, 1000.5f, 2f, 0f, 0f);
        MoveAt(player, 1001f, 2.7f, 0f, 0f);
        // The 2.7 m covered by 1001 adds 2 whole metres to 5040, and 0.7 is carried.
        Assert.Equal(5042f, player.GetCVar("player_m_desert"));
        // The 50 m climb is not counted: only the 0.6 m along z adds, so 0.7 + 0.6 = 1.3 gives one
        // more metre with 0.3 carried, and 0.02 more at 1003 adds nothing.
        MoveAt(player, 1002f, 2.7f, 50f, 0.6f);
        MoveAt(player, 1003f, 2.7f, 50f, 0.62f);
        Assert.Equal(5043f, player.GetCVar("player_m_desert"));

        // The 0.3 m left over is dropped on leaving the desert, so 0.8 m back in it adds nothing.
        MoveAt(player, 1004f, 1000.2f, 0f, 0.62f);
        MoveAt(player, 1005f, 999.4f, 0f, 0.62f);
        Assert.Equal(5043f, player.GetCVar("player_m_desert"));
        // 10 m more would reach 5053, but the count stops at 5050 and the disabled flag is set to
        // 1; after that, moving writes nothing and the stats stay unchanged.
        MoveAt(player, 1006f, 989.4f, 0f, 0.62f);
        Assert.Equal((5050f, 1f), (player.GetCVar("player_m_desert"), player.GetCVar("biome_disabled_desert")));
        player.bPlayerStatsChanged = false;
        MoveAt(player, 1007f, 979.4f, 0f, 0.62f);
        Assert.Equal(5050f, player.GetCVar("player_m_desert"));
        Assert.False(player.bPlayerStatsChanged);
    }

    [Fact]
    public void SavedCapStopsTheCountAtTheFirstUpdate()
    {
        var player = StartTracking(5050f, 0f);
        MoveAt(player, 1000f, 0f, 0f, 0f);
        // Saved at the cap, the first update disables counting at once, so a later change to the
        // cvar is left alone.
        Assert.Equal(1f, player.GetCVar("biome_disabled_desert"));
        player.SetCVar("player_m_desert", 10f);
        MoveAt(player, 1001f, 5f, 0f, 0f);
        Assert.Equal(10f, player.GetCVar("player_m_desert"));

        // The player of another save is read afresh and starts a new baseline.
        var next = new EntityPlayerLocal();
        next.SetCVar("player_m_desert", 10f);
        // The first update of the new player sets its baseline at x 500, then 5 m adds 5 to its
        // 10.
        MoveAt(next, 1002f, 500f, 0f, 0f);
        MoveAt(next, 1003f, 505f, 0f, 0f);
        Assert.Equal(15f, next.GetCVar("player_m_desert"));
    }

    [Fact]
    public void DroppedItemLivesAsLongAsItsClassSays()
    {
        ItemClass.list.Clear();
        foreach (var (id, stay) in new[] { (1, "900.5"), (2, "0"), (3, "-5"), (4, null) })
        {
            var item = new ItemClass { Id = id };
            if (stay != null)
            {
                item.Properties.Values["TimeStayAfterDrop"] = stay;
            }
            ItemClass.list.Add(item);
        }
        float Lifetime(int _type, bool _fromCache)
        {
            // The type picks the item class by id; lifetime is a private field, read through
            // Traverse.
            var drop = new EntityItem { itemStack = new ItemStack { itemValue = new ItemValue { type = _type } } };
            if (_fromCache)
            {
                drop.OnLoadedFromEntityCache();
            }
            else
            {
                drop.PostInit();
            }
            return Traverse.Create(drop).Field("lifetime").GetValue<float>();
        }
        // A positive TimeStayAfterDrop is used on both init paths; zero, negative or missing
        // values keep DefaultLifetime.
        Assert.Equal(900.5f, Lifetime(1, false));
        Assert.Equal(900.5f, Lifetime(1, true));
        Assert.Equal(EntityItem.DefaultLifetime, Lifetime(2, false));
        Assert.Equal(EntityItem.DefaultLifetime, Lifetime(3, false));
        Assert.Equal(EntityItem.DefaultLifetime, Lifetime(4, true));
    }

    [Fact]
    public void OutsideTemperatureSwingsBy15()
    {
        // The swing moves 15 either way from the base: 50 + 15 and 50 - 15.
        Assert.Equal(65f, new PlayerEntityStats { BaseTemperature = 50f, Swing = 1f }.GetOutsideTemperature());
        Assert.Equal(35f, new PlayerEntityStats { BaseTemperature = 50f, Swing = -1f }.GetOutsideTemperature());
    }

    [Fact]
    public void WorkstationCraftsFasterByItsBlocksMultiplier()
    {
        GameTimer.Instance.ticks = 1000;
        float CraftLeft(string _mult, Recipe _recipe)
        {
            var pos = new Vector3i(1, 2, 3);
            var block = new Block();
            block.Properties.Values["CraftSpeedMult"] = _mult;
            world.Blocks[pos] = new BlockValue { Block = block };
            var craft = new RecipeQueueItem { Recipe = _recipe, Multiplier = 1, CraftingTimeLeft = 10f };
            // lastTickTime 990 against 1000 ticks makes a 10-tick step, and the empty first queue
            // entry does not keep the craft behind it from advancing.
            var station = new TileEntityWorkstation { worldPos = pos, lastTickTime = 990, queue = new[] { new RecipeQueueItem(), craft } };
            station.UpdateTick(world);
            return craft.CraftingTimeLeft;
        }
        // At multiplier 1 the step takes 0.5 off the 10 left; at 2.5 it takes 2.5 × 0.5 = 1.25,
        // leaving 8.75. An unparsable multiplier counts as 1, and a craft without a recipe is not
        // advanced.
        Assert.Equal(8.75f, CraftLeft("2.5", new Recipe()));
        Assert.Equal(9.5f, CraftLeft("1", new Recipe()));
        Assert.Equal(9.5f, CraftLeft("fast", new Recipe()));
        Assert.Equal(10f, CraftLeft("2.5", null));
    }
}
