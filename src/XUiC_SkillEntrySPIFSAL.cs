/*
 * A skill row whose buy button raises a crafting skill by one level for one $CraftingPoints point.
 * Init wires the btnBuy press to OnBuyPressed. That method checks the skill, balance and level
 * cap, and on a client sends the new level to the server. It then applies the level and cost
 * locally, records the spend for quests, plays a sound, and refreshes this row and the
 * crafting-info and skill-list windows.
 */
using Audio;
using UnityEngine;

public class XUiC_SkillEntrySPIFSAL : XUiC_SkillEntry
{
    private XUiV_Button buyButton;

    public override void Init()
    {
        base.Init();
        // Without a btnBuy button child, no handler is attached and the row cannot buy.
        if (GetChildById("btnBuy") is XUiController c && c.ViewComponent is XUiV_Button b)
        {
            buyButton = b;
            buyButton.Controller.OnPress += OnBuyPressed;
        }
    }

    private void OnBuyPressed(XUiController sender, int mouseButton)
    {
        if (currentSkill == null || !currentSkill.ProgressionClass.IsCrafting)
            return;

        var player = xui.playerUI.entityPlayer;
        float points = player.Buffs.GetCustomVar("$CraftingPoints");
        // A balance under one, such as 0.5, buys nothing.
        if (points < 1f) return;
        if (currentSkill.Level >= currentSkill.ProgressionClass.MaxLevel) return;

        int nextLevel = currentSkill.Level + 1;

        // Client path – also ask the server to set the level
        if (!ConnectionManager.Instance.IsServer)
        {
            ConnectionManager.Instance.SendToServer(
                NetPackageManager.GetPackage<NetPackageEntitySetSkillLevelServer>().Setup(player.entityId, currentSkill.Name, nextLevel), false
            );
        }

        // apply locally
        currentSkill.Level = nextLevel;
        player.Buffs.SetCustomVar("$CraftingPoints", points - 1f, true);
        player.bPlayerStatsChanged = true;

        QuestEventManager.Current.SpendSkillPoint(currentSkill);
        Manager.PlayInsidePlayerHead("ui_skill_purchase");

        IsDirty = true;
        RefreshBindings(true);      // row bindings
        xui.GetWindow("windowSkillCraftingInfo")?.Controller?.SetAllChildrenDirty(true);
        xui.GetWindow("windowSkillCraftingInfo")?.Controller?.RefreshBindings(true);
        xui.GetWindow("windowSkillList")?.Controller?.SetAllChildrenDirty(true);
        xui.GetWindow("windowSkillList")?.Controller?.RefreshBindings(true);
    }
}
