/*
 * Before ItemActionDumpWater runs, a water container whose Meta is below 195 has its Meta set to
 * 19500. Other items, and larger values, pass through unchanged.
 */
using HarmonyLib;

[HarmonyPatch(typeof(ItemActionDumpWater))]
[HarmonyPatch("ExecuteAction")]
public class ExecuteAction_ItemActionDumpWater
{
    public static void Prefix(ItemActionData _actionData)
    {
        if (_actionData.invData.item is ItemClassWaterContainer && _actionData.invData.itemValue.Meta < 195)
        {
            _actionData.invData.itemValue.Meta = 19500;
        }
    }
}
