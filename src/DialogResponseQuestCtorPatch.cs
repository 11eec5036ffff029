/*
 * Puts a radiation marker in front of a quest dialog response when the quest's location is a
 * prefab tagged radpoi. After the seven-argument constructor runs, the postfix takes the quest's
 * POI name and looks through the world's prefab instances for one with a matching localized name
 * and that tag.
 */
using HarmonyLib;
using System;


//Patching DialogResponseQuest constructors requires manually setting the types we want patched
//An empty [HarmonyPatch()] won't cut it here
[HarmonyPatch(typeof(DialogResponseQuest), MethodType.Constructor)]
[HarmonyPatch("DialogResponseQuest")]
[HarmonyPatch(new System.Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(Dialog), typeof(int), typeof(int) } )]
public class DialogResponseQuestCtorPatch
{
    public static void Postfix(DialogResponseQuest __instance)
    {
        Quest quest = __instance.Quest;
        if (quest != null)
        {
            string questPoiName = quest.GetPOIName();
            foreach (PrefabInstance poi in GameManager.Instance.World.ChunkCache.ChunkProvider.GetDynamicPrefabDecorator().allPrefabs)
            {
                // Names are compared after localization, so several prefabs may share a display
                // name. Untagged matches are passed over, and the first match that is tagged wins.
                if (Localization.Get(poi.location.Name) == questPoiName)
                {
                    if (poi.prefab.GetQuestTags().Test_AnySet(FastTags<TagGroup.Global>.Parse("radpoi")))
                    {
                        __instance.Text = "[2CFA1F][☢][-]" + __instance.Text;
                        // Stopping at the first hit means the marker is added only once.
                        break;
                    }
                }
            }
        }
    }
}
