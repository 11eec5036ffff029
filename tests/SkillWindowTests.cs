/*
 * Checks the buy buttons and other skill window behaviour on a client. Pressing btnBuy spends
 * points from a cvar, raises the level, sends the new level to the server and marks the affected
 * controllers dirty. Page scrolling, perk visibility and subtitle timing are each checked on their
 * own controllers. Window registers a window by ID in xui.Windows, so lookups by name find it.
 */
using UnityEngine;
using Xunit;

public class SkillWindowTests : GameTest
{
    private readonly EntityPlayerLocal player = new EntityPlayerLocal { entityId = 3 };
    private readonly XUi xui = new XUi();

    public SkillWindowTests()
    {
        xui.playerUI = new LocalPlayerUI { xui = xui, entityPlayer = player };
        player.PlayerUI = xui.playerUI;
        GameManager.Instance.World.AddEntity(player);
        // As a client, each purchase is sent to the server as a package, which the log records.
        ConnectionManager.Instance.IsServer = false;
    }

    /// <summary>
    /// Gives the row a child whose view is a button with ID btnBuy, and returns that child so a
    /// test can press it.
    /// </summary>
    private static XUiController BuyButton(XUiController _row)
    {
        var button = _row.AddChild(new XUiController());
        button.ViewComponent = new XUiV_Button { ID = "btnBuy", Controller = button };
        return button;
    }

    private XUiController Window(string _name)
    {
        var window = new XUiController();
        window.ViewComponent = new XUiView { ID = _name, Controller = window };
        xui.Windows[_name] = window.ViewComponent;
        // Returns a child of the window, which the test later checks was marked dirty.
        return window.AddChild(new XUiController());
    }

    [Fact]
    public void BuyButtonBuysACraftingLevel()
    {
        var info = Window("windowSkillCraftingInfo");
        var list = Window("windowSkillList");
        var skill = new ProgressionValue { Name = "craftingGuns", Level = 2, ProgressionClass = { IsCrafting = true, MaxLevel = 3 } };
        var row = new XUiC_SkillEntrySPIFSAL { xui = xui, currentSkill = skill };
        var button = BuyButton(row);
        row.Init();
        // 1.5 points buy one level at a cost of 1, leaving 0.5.
        player.Buffs.SetCustomVar("$CraftingPoints", 1.5f, true);
        button.Pressed(0);

        Assert.Equal(3, skill.Level);
        Assert.Equal(0.5f, player.Buffs.GetCustomVar("$CraftingPoints"));
        Assert.True(player.bPlayerStatsChanged && row.IsDirty && info.IsDirty && list.IsDirty);
        foreach (var line in new[] { "Sent to server: NetPackageEntitySetSkillLevelServer(3, craftingGuns, 3)", "Skill point spent on craftingGuns",
            "Sound ui_skill_purchase", "Bindings refreshed: XUiC_SkillEntrySPIFSAL", "Bindings refreshed: windowSkillCraftingInfo",
            "Bindings refreshed: windowSkillList" })
        {
            Assert.Contains(line, Log);
        }

        // Each press below must fail, so only one purchase is logged. The first finds 0.5 points
        // too few, the second finds level 5 already at the max of 5, and the third has a
        // non-crafting skill.
        skill.ProgressionClass.MaxLevel = 5;
        button.Pressed(0);
        player.Buffs.SetCustomVar("$CraftingPoints", 5f, true);
        skill.Level = 5;
        button.Pressed(0);
        skill.Level = 2;
        skill.ProgressionClass.IsCrafting = false;
        button.Pressed(0);
        Assert.Equal(1, Logged("Skill point spent"));
        // A row with no skill and no button must still initialise without throwing.
        new XUiC_SkillEntrySPIFSAL { xui = xui }.Init();
    }

    [Fact]
    public void SpifsalButtonBuysALevel()
    {
        var group = new XUiController { xui = xui };
        group.WindowGroup = new XUiWindowGroup { Controller = group };
        var skill = new ProgressionValue { Name = "perkSpifsal", Level = 9 };
        var level = group.AddChild(new XUiC_SkillSPIFSALLevel { CurrentSkill = skill });
        var button = BuyButton(level);
        group.Init();
        player.Buffs.SetCustomVar("$RemainingSpifsal", 1.5f, true);
        // 1.5 remaining points take the level from 9 to 10 and leave 0.5; the refresh logged is
        // the group's, a plain XUiController.
        button.Pressed(0);

        Assert.Equal(10, skill.Level);
        Assert.Equal(0.5f, player.Buffs.GetCustomVar("$RemainingSpifsal"));
        Assert.True(player.bPlayerStatsChanged && level.IsDirty);
        foreach (var line in new[] { "Sent to server: NetPackageEntitySetSkillLevelServer(3, perkSpifsal, 10)", "Skill point spent on perkSpifsal",
            "Sound ui_skill_purchase", "Bindings refreshed: XUiController" })
        {
            Assert.Contains(line, Log);
        }

        button.Pressed(0);
        // The 0.5 left cannot buy a level.
        skill.Level = 4;
        // Level stays 4, since the 0.5 left is under the 1 point the first purchase cost.
        button.Pressed(0);
        Assert.Equal(4, skill.Level);
    }

    [Fact]
    public void ScrollOnALevelEntryTurnsThePage()
    {
        var window = new XUiC_SkillCraftingInfoWindow();
        window.AddChild(new XUiC_Paging());
        var grid = window.AddChild(new XUiController());
        var first = grid.AddChild(new XUiC_SkillCraftingInfoEntry());
        var second = grid.AddChild(new XUiC_SkillCraftingInfoEntry());
        window.Init();
        // A selection is set so that the scroll can be seen to clear it.
        window.SelectedData = "recipe";
        window.SelectedEntry = first;

        // A positive scroll on either entry pages down and clears the selection; negative and zero
        // both page up, giving two Page up lines.
        second.Scrolled(1f);
        Assert.Contains("Page down", Log);
        Assert.Null(window.SelectedData);
        Assert.Null(window.SelectedEntry);
        first.Scrolled(-1f);
        first.Scrolled(0f);
        Assert.Equal(2, Logged("Page up"));
    }

    [Fact]
    public void PerkIsHiddenUntilLearned()
    {
        var perk = new ProgressionValue { Name = "PERKWASTELANDSURVIVOR" };
        player.Progression.Values.Add(perk);
        var group = new XUiC_SkillWindowGroup();
        // The time is read from realtimeSinceStartup, so the test sets it by hand.
        Time.realtimeSinceStartup = 10f;
        group.Init();
        Assert.True(perk.ProgressionClass.Hidden);

        // Learned at 10.2, only 0.2 s after Init, the perk stays hidden; at 10.25 it shows.
        perk.Level = 1;
        Time.realtimeSinceStartup = 10.2f;
        group.Update(0.1f);
        Assert.True(perk.ProgressionClass.Hidden);
        Time.realtimeSinceStartup = 10.25f;
        group.Update(0.1f);
        Assert.False(perk.ProgressionClass.Hidden);

        // An update at 10.7 leaves the perk shown after its level drops to 0; the next OnOpen
        // hides it.
        perk.Level = 0;
        Time.realtimeSinceStartup = 10.7f;
        group.Update(0.1f);
        Assert.False(perk.ProgressionClass.Hidden);
        group.OnOpen();
        Assert.True(perk.ProgressionClass.Hidden);
        group.OnOpen();
        // Three refreshes in all, across Init, the three updates and both OnOpen calls.
        Assert.Equal(3, Logged("Skill list refreshed"));
    }

    [Fact]
    public void SubtitlesLastAMinimumTime()
    {
        xui.Windows["SubtitlesDisplay"] = new XUiView { Controller = new XUiC_SubtitlesDisplay() };
        // A 0 s subtitle is shown for 0.002 s and a 3 s one for 3.001 s, and each clears the
        // current tooltip.
        XUiC_SubtitlesDisplay.DisplaySubtitle(xui.playerUI, "Trader", "Hello", 0f, true);
        XUiC_SubtitlesDisplay.DisplaySubtitle(xui.playerUI, "Radio", "Storm", 3f, false);
        Assert.Contains("Window opened: SubtitlesDisplay", Log);
        Assert.Contains("Subtitle Trader: Hello for 0.002s, centered True", Log);
        Assert.Contains("Subtitle Radio: Storm for 3.001s, centered False", Log);
        Assert.Equal(2, Logged("Tooltip cleared"));

        // Without a SubtitlesDisplay window nothing is shown, and the count of subtitle lines
        // stays at 2.
        var bare = new LocalPlayerUI { xui = new XUi() };
        XUiC_SubtitlesDisplay.DisplaySubtitle(bare, "Trader", "Hello", 1f, true);
        Assert.Equal(2, Logged("Subtitle "));
    }
}
