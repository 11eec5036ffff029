/*
 * Checks that loading the mod patches exactly the expected methods and that its entry points
 * behave. The example program is run as a separate process and fed console commands. The menu
 * music loads only when the mod folder holds its bundle, and the storm warning update is gated by
 * the console flag.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

public class LoadingTests : GameTest
{
    /// <summary>
    /// Lists every method patched by the given Harmony owner as Type.Method, each name once and
    /// sorted, so the result can be compared with a fixed array.
    /// </summary>
    private static string[] PatchedBy(string _owner) => HarmonyLib.Harmony.GetAllPatchedMethods()
        .Where(m => HarmonyLib.Harmony.GetPatchInfo(m).Owners.Contains(_owner))
        .Select(m => m.DeclaringType.Name + "." + m.Name).Distinct().OrderBy(n => n).ToArray();

    [Fact]
    public void EveryPatchIsApplied()
    {
        // All 19 methods of the mod's own Harmony id, no more and no fewer; a constructor appears
        // as ..ctor.
        Assert.Equal(new[]
        {
            "DialogResponseQuest..ctor", "Entity.DamageEntity", "EntityDrone.InitDynamicSpawn", "EntityDrone.IsValidForPlayer",
            "EntityDrone.LoadMods", "EntityDrone.OnClientSpawnRemote", "EntityItem.OnLoadedFromEntityCache", "EntityItem.PostInit",
            "EntityPlayerLocal.Update", "EntityPlayerLocal.WeatherStatusFrameUpdate", "ItemActionDumpWater.ExecuteAction",
            "ItemActionSpawnTurret.ExecuteAction", "PlayerEntityStats.GetOutsideTemperature", "TileEntityWorkstation.UpdateTick",
            "XUiC_SkillCraftingInfoWindow.Init", "XUiC_SkillWindowGroup.Init", "XUiC_SkillWindowGroup.OnOpen",
            "XUiC_SkillWindowGroup.Update", "XUiC_SubtitlesDisplay.DisplaySubtitle",
        }, PatchedBy("Harmony.Wasteland"));
        var magazine = PatchedBy("yourname.dynamic_magazine_items_from_mods.heldscope");
        Assert.Equal(14, magazine.Length);
        Assert.Contains("GameManager.ItemReloadServer", magazine);
        // Counts prefixes from every owner on SwapSelectedAmmo, not only those of the magazine id.
        Assert.Equal(2, HarmonyLib.Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemActionRanged), "SwapSelectedAmmo")).Prefixes.Count);
    }

    [Fact]
    public void ExampleLoadsTheModAndRunsTheStormWarningCommand()
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Metadata("Example"));
        start.ArgumentList.Add(ModFolder);
        using var process = Process.Start(start);
        // The input is a bare command, a valid set, an unparsable value and a read. Closing stdin
        // lets the example finish, and reading all output before WaitForExit keeps a full pipe
        // from stalling it.
        process.StandardInput.Write("stormwarningremoval\nstormwarningremoval enable_warning true\n" +
            "stormwarningremoval enable_warning maybe\nstormwarningremoval enable_warning\n");
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Contains("Loading Patch: Harmony.Wasteland", output);
        Assert.Contains("Loaded Game Menu music.", output);
        Assert.Contains("Usage: stormwarningremoval <varName> [value]", output);
        Assert.Contains("Invalid bool value, could not set 'enable_warning'", output);
        // The last command has no value and prints the flag, still True because "maybe" was
        // rejected.
        Assert.EndsWith("Patch_WeatherStatusFrameUpdate.flag = True\n", output);
    }

    [Fact]
    public void MenuMusicIsSetOnlyWhenTheBundleIsThere()
    {
        new WastelandMenuMusic().InitMod(LoadedMod);
        Assert.Equal("MainMenu_lp", GameManager.Instance.BackgroundMusicClip.name);

        // A fresh GameManager, so the clip set above cannot satisfy the null check below.
        GameManager.Instance = new GameManager();
        var bare = new Mod { Name = "The_Wasteland", Path = Directory.CreateTempSubdirectory().FullName };
        // Inserted ahead of the real mod, which has the same name, and taken out in finally so
        // that later tests see the real one again.
        Mod.Loaded.Insert(0, bare);
        try
        {
            new WastelandMenuMusic().InitMod(bare);
        }
        finally
        {
            Mod.Loaded.Remove(bare);
        }
        Assert.Null(GameManager.Instance.BackgroundMusicClip);
        Assert.Contains("Clip Name Not found: #@modfolder(The_Wasteland):Resources/MainMenuMusic.unity3d?MainMenu_lp", Log);
    }

    [Fact]
    public void StormWarningUpdateRunsOnlyOnceEnabled()
    {
        var player = new EntityPlayerLocal();
        player.WeatherStatusFrameUpdate();
        Assert.DoesNotContain("Weather warning updated", Log);

        SdtdConsole.Instance.ExecuteSync("stormwarningremoval enable_warning true");
        player.WeatherStatusFrameUpdate();
        // GameTest does not reset this flag, so it is switched back off for later tests.
        SdtdConsole.Instance.ExecuteSync("stormwarningremoval enable_warning false");
        Assert.Contains("Weather warning updated", Log);
    }
}
