/*
 * At mod load, loads the MainMenu_lp clip from the mod's asset bundle and makes it the background
 * music clip. If loading fails, it only writes a log line.
 */
using UnityEngine;

public class WastelandMenuMusic : IModApi
{
	public void InitMod(Mod _modInstance)
	{
		this.LoadAudioClip();
	}

	private void LoadAudioClip()
	{
		string respath = "#@modfolder(The_Wasteland):Resources/MainMenuMusic.unity3d?MainMenu_lp";
		Debug.Log("Loading Asset for Menu Music...");
		AudioClip ac = DataLoader.LoadAsset<AudioClip>(respath);
		if (ac != null)
		{
			Debug.Log("Loaded Game Menu music.");
			GameManager.Instance.BackgroundMusicClip = ac;
		}
		else
		{
			Debug.Log("Clip Name Not found: " + respath);
		}
	}
}
