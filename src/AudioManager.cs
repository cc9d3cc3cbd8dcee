using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects and its ambient music on AudioSources of its own object. It lives
/// in the Audio scene; effects play only while sound is on, ambient music only while music is on
/// (ClientSettings).
/// </summary>
public class AudioManager : MonoBehaviour
{
	public static AudioManager instance { get; protected set; }

	public AudioClip[] ButtonPress;

	public AudioClip RaidClip;
	public AudioClip TownClip;
	public AudioClip TownAtmosphere;
	public AudioClip AttackMusic;
	public AudioClip VictoryMusic;
	public AudioClip DefeatMusic;
	public AudioClip IntroAntheme;
	public AudioClip SuccessJingle;
	public AudioClip AddingCoins;
	public AudioClip AddingGoods;
	public AudioClip AddingSteel;
	public AudioClip AddingStars;
	public AudioClip AddingTime;
	public AudioClip UseDiamonds;
	public AudioClip DiamondBagOpen;
	public AudioClip MenuAppear;
	public AudioClip AdditionalInfoAppear;
	public AudioClip AdditionalInfoDisappear;
	public AudioClip CardMerge;
	public AudioClip ClickBuildingUpgrade;
	public AudioClip ClickMap;
	public AudioClip ConnectRailroad;
	public AudioClip ConstructionPlacement;
	public AudioClip FanOutCards;
	public AudioClip MapExplore;
	public AudioClip OilDerrickCollapse;
	public AudioClip OpenPremiumPack;
	public AudioClip OpenRegularPack;
	public AudioClip OpenTrainPack;
	public AudioClip PickCard;
	public AudioClip SelectTrainStation;
	public AudioClip TrainArrives;
	public AudioClip TrainLeaving;
	public AudioClip TrainMoving;
	public AudioClip TrainStopping;
	public AudioClip TurnCards;
	public AudioClip UpgradeComplete;
	public AudioClip DoneDrawing;

	private AudioSource ambientSource;
	private List<AudioSource> effectSources = new List<AudioSource>();

	void Awake()
	{
		instance = this;
		ambientSource = gameObject.AddComponent<AudioSource>();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Switching sound or music off silences what is still playing.
	/// </summary>
	void Update()
	{
		if (!SoundOn)
		{
			for (int i = 0; i < effectSources.Count; i++)
			{
				if (effectSources[i].isPlaying)
					effectSources[i].Stop();
			}
		}
		if (!MusicOn && ambientSource.isPlaying)
			ambientSource.Stop();
	}

	private static bool SoundOn
	{
		get { return GameManager.instance == null || GameManager.instance.Settings.SoundOn; }
	}

	private static bool MusicOn
	{
		get { return GameManager.instance == null || GameManager.instance.Settings.MusicOn; }
	}

	/// <summary>
	/// Returns the source the clip plays on, or null when nothing plays (no manager, no clip, sound
	/// off). An exclusive effect first stops the other effects still playing.
	/// </summary>
	public static AudioSource PlayEffect(AudioClip clip, bool loop = false, bool exclusive = false)
	{
		if (instance == null || clip == null || !SoundOn)
			return null;

		AudioSource source = null;
		for (int i = 0; i < instance.effectSources.Count; i++)
		{
			if (exclusive)
				instance.effectSources[i].Stop();
			if (source == null && !instance.effectSources[i].isPlaying)
				source = instance.effectSources[i];
		}
		if (source == null)
		{
			source = instance.gameObject.AddComponent<AudioSource>();
			instance.effectSources.Add(source);
		}

		source.clip = clip;
		source.loop = loop;
		source.volume = 1f;
		source.Play();
		return source;
	}

	public void PlayAmbient(AudioClip clip, bool loop)
	{
		if (clip == null || !MusicOn)
			return;
		if (ambientSource.clip == clip && ambientSource.isPlaying)
			return;

		ambientSource.clip = clip;
		ambientSource.loop = loop;
		ambientSource.Play();
	}

	public void StopAmbient()
	{
		ambientSource.Stop();
	}
}
