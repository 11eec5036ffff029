using HarmonyLib;
using System.Collections.Generic;



namespace Harmony
{
    [HarmonyPatch(typeof(XUiC_SkillCraftingInfoWindow))]
    [HarmonyPatch("Init")]
    public class SkillCraftingInfoWindowScroll_Patch
    {
        /// <summary>
        /// ___levelEntries is the window's private levelEntries field, injected by Harmony.
        /// </summary>
        public static void Postfix(List<XUiC_SkillCraftingInfoEntry> ___levelEntries)
        {
            //Entry is a .cs controller fired after the PUI xml is processed, this code is fired after the code run for the PUI entries.
            foreach (XUiC_SkillCraftingInfoEntry entry in ___levelEntries)
            {
                // Subscribed once per entry when the window initializes.
                entry.OnScroll += Entry_OnScroll;

            }
        }

        private static void Entry_OnScroll(XUiController _sender, float _delta)
        {
            var w = _sender.GetParentByType<XUiC_SkillCraftingInfoWindow>();
            var p = w.GetChildByType<XUiC_Paging>();
            // A positive wheel delta calls PageDown and any other delta calls PageUp, including
            // zero.
            if (_delta > 0)
            {
                p?.PageDown();
            }
            else
            {
                p?.PageUp();
            }
            // Selection is cleared after every scroll so no stale entry from the previous page
            // stays selected.
            w.SelectedData = null;
            w.SelectedEntry = null;
        }                
    }
}
