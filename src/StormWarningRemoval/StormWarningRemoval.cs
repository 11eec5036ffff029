/*
 * Suppresses the local player's storm warning. The prefix returns the static enable_warning flag,
 * which starts false, so WeatherStatusFrameUpdate is skipped every frame until the flag is turned
 * on. The stormwarningremoval console command reads or sets that flag at runtime.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StormWarningRemoval
{
    public class CustomVarCommand : ConsoleCmdAbstract
	{
		public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
		{
			if (_params.Count < 1)
			{
				SdtdConsole.Instance.Output("Usage: stormwarningremoval <varName> [value]");
				return;
			}

			// Only enable_warning is recognized. Any other variable name produces no output.
			switch (_params[0])
			{
				case "enable_warning":
					if (_params.Count == 1)
                    {
						SdtdConsole.Instance.Output($"Patch_WeatherStatusFrameUpdate.flag = {Patch_WeatherStatusFrameUpdate.enable_warning}");
						return;
					}
					// bool.TryParse accepts true or false in any letter case, so "True" works but
					// "1" is rejected.
					if (bool.TryParse(_params[1], out bool result))
						Patch_WeatherStatusFrameUpdate.enable_warning = result;
					else
						SdtdConsole.Instance.Output("Invalid bool value, could not set 'enable_warning'");
					break;
			}
		}

		public override string[] getCommands()
		{
			return new string[]
			{
				"stormwarningremoval"
			};
		}

		public override string getDescription()
		{
			return "Gets or sets stormwarningremoval variables.";
		}
	}


	[HarmonyPatch(typeof(EntityPlayerLocal), nameof(EntityPlayerLocal.WeatherStatusFrameUpdate))]
	public class Patch_WeatherStatusFrameUpdate
	{
		public static bool enable_warning = false;

		static bool Prefix(EntityPlayerLocal __instance)
		{
			return enable_warning;
		}
	}
}
