/*
 * An attribute level control whose buy button spends one $RemainingSpifsal point to raise the
 * current skill by one level. The skill is capped at level 10.
 */
using Audio;
using UnityEngine;

public class XUiC_SkillSPIFSALLevel : XUiC_SkillAttributeLevel
{
    public override void Init()
	{
		base.Init();
		this.btnBuy = (XUiV_Button)base.GetChildById("btnBuy").ViewComponent;
		this.btnBuy.Controller.OnPress += this.btnBuy_OnPress;
	}

	private void btnBuy_OnPress(XUiController _sender, int _mouseButton)
	{
		EntityPlayerLocal entityPlayer = base.xui.playerUI.entityPlayer;
		float activePoints = entityPlayer.Buffs.GetCustomVar("$RemainingSpifsal");
		// The cap here is the fixed value 10, not the skill's MaxLevel.
		if (base.CurrentSkill.Level == 10)
			return;
		// A balance under one point, fractional or negative, cannot buy a level.
		if (activePoints < 1f)
			return;
		// The level is raised before the server request, so the package carries the already
		// incremented level.
		base.CurrentSkill.Level++;
		entityPlayer.Buffs.SetCustomVar("$RemainingSpifsal", activePoints - 1f, true);
		if(!ConnectionManager.Instance.IsServer)
        {
			ConnectionManager.Instance.SendToServer(NetPackageManager.GetPackage<NetPackageEntitySetSkillLevelServer>().Setup(entityPlayer.entityId, base.CurrentSkill.Name, base.CurrentSkill.Level), false);
		}
        QuestEventManager.Current.SpendSkillPoint(base.CurrentSkill);
		Manager.PlayInsidePlayerHead("ui_skill_purchase", -1, 0f, false, false);
		// The whole window group is refreshed so other controls showing the point balance or level
		// update too.
		base.WindowGroup.Controller.RefreshBindingsSelfAndChildren();
		base.WindowGroup.Controller.SetAllChildrenDirty(false);
		entityPlayer.bPlayerStatsChanged = true;
		
	}
}
