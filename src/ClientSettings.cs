/*
 * Stores the sound and music on/off flags in DrillPlayerPrefs as 1 or 0 under SOUND_KEY and
 * MUSIC_KEY, treating an unset flag as on. Each change is reported through OnSettingsChange as a
 * name, "sound" or "music", plus the new flag.
 */
using UnityEngine;

public class ClientSettings 
{
	public SettingsChange OnSettingsChange;
	
	public static string SOUND_KEY = "client_sound";
	public static string MUSIC_KEY = "client_music";
	
	/// <summary>
	/// The getter always returns false, so the flag getters never return early here; setting it,
	/// whatever the value, only re-sends both current flags to listeners.
	/// </summary>
	public bool IPodPlaying
	{
		get
		{	
			return false;
		}
		
		set
		{
			if(OnSettingsChange != null)
			{
				OnSettingsChange("sound", SoundOn);
				OnSettingsChange("music", MusicOn);
			}
		}
	}
	
	public bool SoundOn
	{
		get
		{	
			if(IPodPlaying == true)
				return false;
			
			int soundSetting = DrillPlayerPrefs.GetInt(SOUND_KEY, 1);
			
			if(soundSetting == 1)
				return true;
			else
				return false;
		}
		
		set
		{
			if(value == true)
				DrillPlayerPrefs.SetInt(SOUND_KEY, 1);
			else
				DrillPlayerPrefs.SetInt(SOUND_KEY, 0);
			
			if(OnSettingsChange != null)
			{
				OnSettingsChange("sound", value);
			}

		}
	}
	
	public bool MusicOn
	{
		get
		{	
			if(IPodPlaying == true)
				return false;
			
			int music = DrillPlayerPrefs.GetInt(MUSIC_KEY, 1);
			
			if(music == 1)
				return true;
			else
				return false;
		}
		
		set
		{
			if(value == true)
				DrillPlayerPrefs.SetInt(MUSIC_KEY, 1);
			else
				DrillPlayerPrefs.SetInt(MUSIC_KEY, 0);
			
			if(OnSettingsChange != null)
			{
				OnSettingsChange("music", value);
			}
		}
	}
}
