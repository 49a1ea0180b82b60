/*
 * Wraps MasterAudio behind a lazily created singleton that persists across scenes and holds the
 * sound and music mute state. It plays one-shot sounds and switches or fades music. Init loads
 * both mute flags from the PlayMusic and PlaySounds PlayerPrefs keys and applies them through
 * SetVolumes, and the property setters write those keys back with 0 for muted and 1 for unmuted.
 * Music calls share mLastMusicPlayed, which suppresses repeats. They also share a fade flag: while
 * it is set, any new track or playlist is queued and then played when OnFadeComplete runs.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class SoundManager : ELNERO_MonoBehaviour
{
	#region Public Constants

	public const string GLOBAL_MAGICBUILDING_SHIELD = "global_magicbuilding_shield";

	// Building Sounds
	public const string GLOBAL_MAGICBUILDING_OFFENSIVE = "global_magicbuilding_offensive";

	public const string BV_STRUCTURE_DAMAGE = "BV_Structure_Damage";
	public const string BV_STRUCTURE_DAMAGE_SMALL = "BV_Structure_Damage_Small";
	public const string BV_STRUCTURE_DAMAGE_LARGE = "BV_Structure_Damage_Large";

	public const string BV_REWARD_1_STAR = "BV_Reward_1Star";
	public const string BV_REWARD_2_STAR = "BV_Reward_2Star";
	public const string BV_REWARD_3_STAR = "BV_Reward_3Star";
	public const string BV_HEAL = "BV_Spell_Heal";
	public const string BV_POISON = "BV_Spell_Poison";
	public const string  BV_MAGIC_BUILDING_FREEZE = "global_magicbuilding_shield";
	public const string  BV_MAGIC_BUILDING_LIGHTNING = "bv_human_magicbuilding_lightning";
	public const string BV_MAGIC_BUILDING_DWARF_BUFF = "bv_dwarf_buff";
	

	public const string RV_RESOURCE_COLLECTION_CRYSTAL = "RV_Resource_Collection_Crystal";
	public const string RV_RESOURCE_COLLECTION_LEVELUP = "RV_Resource_Collection_LevelUp";
	public const string RV_STRUCTURE_SELECT = "RV_Structure_Select";
	public const string RV_STRUCTURE_SELECT_BARRACKS = "RV_Structure_Select_Barracks";
	public const string RV_STRUCTURE_SELECT_GOLD_MINE = "RV_Structure_Select_GoldMine";
	public const string RV_STRUCTURE_SELECT_GOLD_STORAGE = "RV_Structure_Select_GoldStorage";
	public const string RV_STRUCTURE_SELECT_HERO = "RV_Structure_Select_Hero";
	public const string RV_STRUCTURE_SELECT_IRONITE_MINE = "RV_Structure_Select_IroniteMine";
	public const string RV_STRUCTURE_SELECT_IRONITE_STORAGE = "RV_Structure_Select_IroniteStorage";
	public const string RV_STRUCTURE_SELECT_MAGIC_ACADEMY = "RV_Structure_Select_MagicAcademy";
	public const string RV_STRUCTURE_SELECT_STRONGHOLD = "RV_Structure_Select_Stronghold";
	public const string RV_STRUCTURE_SELECT_SUMMON_GATE = "RV_Structure_Select_SummonGate";
	public const string RV_STRUCTURE_SELECT_TRAINING_CENTER = "RV_Structure_Select_TrainingCenter";
	public const string RV_STRUCTURE_SELECT_WALL = "RV_Structure_Select_Wall";
	public const string RV_REALMBUILDER_BUILDINGCREATE = "RV_Structure_Select_Wall";
	public const string RV_STRUCTURE_PLACE = "RV_Structure_Place";
	public const string RV_STRUCTURE_PLACE_STRONGHOLD = "RV_Structure_Place_Stronghold";
	public const string RV_STRUCTURE_PLACE_WALL = "RV_Structure_Place_Wall";

	public const string BG_PODIUM_SLAM = "RV_Structure_Place";

	// Music
	public const string GLOBAL_PLAYLIST = "Global";

	public const string MUSIC_SILENCE = "";
	public const string MUSIC_REALM = "Music/Music_Realm";
	public const string MUSIC_BATTLE = "Music/Music_Battle";
	public const string MUSIC_BATTLE_VICTORY = "Music/Music_Battle_Victory";
	public const string MUSIC_BATTLE_DEFEAT = "Music/Music_Battle_Defeat";
	public const string MUSIC_INTRO = "Music/Music_Intro";
	public const string MUSIC_MAP = "Music/Music_Map";
	
	/// <summary>
	/// Stored values for the PlayMusic and PlaySounds keys; in Init, any value other than 0 reads
	/// as unmuted.
	/// </summary>
	const int MUTED = 0;
	const int UNMUTED = 1;

	#endregion

	#region Public Static Member Variables

	/// <summary>
	/// On first access, creates a _SoundManager object that survives scene loads. A newly made
	/// instance has both mute flags false until Init runs.
	/// </summary>
	public static SoundManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject managerObject = new GameObject("_SoundManager");
				DontDestroyOnLoad(managerObject);
				instance = managerObject.AddComponent<SoundManager>();
			}
			return instance;
		}
	}

	static SoundManager instance = null;

	#endregion

	#region Unity Event Handlers
	/// <summary>
	/// Clearing the static lets the next Instance access build a new manager.
	/// </summary>
	void OnDestroy()
	{
		instance = null;
	}
	#endregion

	#region Public Instance Member Variables

	public bool IsSoundMuted
	{
		get 
		{
			return mSoundMuted;
		}
		set
		{
			mSoundMuted = value;
			PlayerPrefs.SetInt("PlaySounds", mSoundMuted ? MUTED : UNMUTED);
			SetVolumes();
		}
	}

	public bool IsMusicMuted
	{
		get 
		{
			return mMusicMuted;
		}
		set
		{
			mMusicMuted = value;
			PlayerPrefs.SetInt("PlayMusic", mMusicMuted ? MUTED : UNMUTED);
			SetVolumes();

			// Unmuting restarts the realm music with forceRestart, since the last track name is
			// still stored and would otherwise be skipped as a repeat.
			if (!mMusicMuted)
				RestartMusic();
		}
	}

	void RestartMusic()
	{
		PlayMusic(MUSIC_REALM, true);
	}

	#endregion

	#region Public Instance Methods

	/// <summary>
	/// Switches the playlist controller to the Global playlist without starting it, then reads both
	/// mute flags with UNMUTED as the default.
	/// </summary>
	public void Init () 
	{
		debugLoggingEnabled = false;

		MasterAudio.OnlyPlaylistController.ChangePlaylist(GLOBAL_PLAYLIST, false);
		
		int val = GameData.PlayerPrefsKeys.GetIntWithDefault("PlayMusic", UNMUTED);
		mMusicMuted = val == MUTED;
		val = GameData.PlayerPrefsKeys.GetIntWithDefault("PlaySounds", UNMUTED);
		mSoundMuted = val == MUTED;

		SetVolumes();
	}

	#region Sound Control

	/// <summary>
	/// Sound mute maps to the mixer and music mute to the playlists; muting music also stops every
	/// playlist.
	/// </summary>
	void SetVolumes()
	{
		MasterAudio.MixerMuted = mSoundMuted;
		MasterAudio.PlaylistsMuted = mMusicMuted;

		if (mMusicMuted)
		{
			MasterAudio.StopAllPlaylists();
		}
	}

	public float SoundVolume
	{
		get
		{
			return MasterAudio.MasterVolumeLevel;
		}

		private set
		{
			MasterAudio.MasterVolumeLevel = value;
		}
	}

	public float MusicVolume
	{
		get
		{
			return MasterAudio.PlaylistMasterVolume;
		}

		private set
		{
			MasterAudio.PlaylistMasterVolume = value;
		}
	}

	/// <summary>
	/// Pausing or unpausing affects everything MasterAudio plays; the stored flag only records the
	/// last value set.
	/// </summary>
	public bool Pause
	{
		get { return _pause; }
		set {
			if(value)
			{
				MasterAudio.PauseEverything();
			}
			else
			{
				MasterAudio.UnpauseEverything();
			}
			_pause = value;
		}
	}

	#region Sounds

	/// <summary>
	/// Does nothing when sound is muted or when the group name is null or empty.
	/// </summary>
	void PlaySoundAndForgetInt(
		string soundGroup, 
		float volumePercentage = 1f,
		float? pitch = null,
		float delaySoundTime = 0f,
		string variationName = null)
	{
		if (mSoundMuted)
			return;

		if (!string.IsNullOrEmpty(soundGroup))
			MasterAudio.PlaySoundAndForget(
				soundGroup, 
				volumePercentage,
				pitch,
				delaySoundTime,
				variationName);
	}

	/// <summary>
	/// Play a "fire and forget" sound.
	/// </summary>
	/// <param name="soundGroup">Sound group.</param>
	/// <param name="volumePercentage">Volume percentage.</param>
	/// <param name="pitch">Pitch.</param>
	/// <param name="delaySoundTime">Delay sound time.</param>
	/// <param name="variationName">Variation name.</param>
	public static void PlaySoundAndForget(
		string soundGroup, 
		float volumePercentage = 1f,
		float? pitch = null,
		float delaySoundTime = 0f,
		string variationName = null)
	{
		Instance.PlaySoundAndForgetInt(soundGroup,volumePercentage,pitch,
                                    delaySoundTime,variationName);
	}

	#endregion

	#region Music
	/// <summary>
	/// Playing after the preload passes forceRestart false, so a track that is already the last one
	/// played is not restarted.
	/// </summary>
	public static void PreloadMusic(string resourceName, bool playAfterLoad = false)
	{
		Stopwatch timer = Stopwatch.StartNew();
		// it's just nice to have the prefab loaded into memory
		AudioResourceOptimizer.PreloadMusicClip(resourceName);
		timer.Stop();
		if (playAfterLoad)
			PlayMusic(resourceName, false);
	}

	public static void PlayMusic(string music, bool forceRestart = false)
	{
		Instance.PlayMusicInt(music, forceRestart);
	}

	/// <summary>
	/// The checks run in this order. During a fade the track is only queued, even when music is
	/// muted. Next, muted calls return. Then a repeat of the last track returns unless forceRestart
	/// is set, in which case the playlist is stopped first. For example, PlayMusic(MUSIC_REALM)
	/// twice in a row triggers the clip once.
	/// </summary>
	void PlayMusicInt(string music, bool forceRestart = false)
	{
		if (mIsFadingOutMusic)
		{
			mQueuedMusicToPlayAfterFade = music;
			return;
		}

		if (mMusicMuted)
		{
			return;
		}
		
		if (string.Equals(mLastMusicPlayed, music))
		{
			if (forceRestart)
			{
				// stop the playlist, will restart after stop.
				MasterAudio.StopPlaylist();
			}
			else
			{
				return;
			}
		}
		mLastMusicPlayed = music;

		Stopwatch timer = Stopwatch.StartNew();
		MasterAudio.TriggerPlaylistClip(music);
		timer.Stop();
	}

	public void PlayChainedMusicFromPlaylist(string playlist, bool forceRestart = false)
	{
		// too many calls up do not use overload
		PlayChainedMusicFromPlaylistInt(playlist, forceRestart);	
		
	}

	/// <summary>
	/// Follows the same queue, mute and repeat rules as PlayMusicInt and shares its last-played and
	/// queued names. A playlist name queued during a fade is later played through PlayMusic.
	/// </summary>
	void PlayChainedMusicFromPlaylistInt(string playlist, bool forceRestart = false)

	{
		if (mIsFadingOutMusic)
		{
			mQueuedMusicToPlayAfterFade = playlist;
			return;
		}
		if (mMusicMuted)
		{
			return;
		}

		if (string.Equals(mLastMusicPlayed, playlist))
		{
			if (forceRestart)
			{
				// stop the playlist, will restart after stop.
				MasterAudio.StopPlaylist();
			}
			else
			{
				return;
			}
		}
		mLastMusicPlayed = playlist;

		MasterAudio.ChangePlaylistByName(playlist, true);
		
	}
	/// <summary>
	/// Only this overload completes through OnFadeComplete, which clears the fade flag and plays
	/// any queued track.
	/// </summary>
	public static void FadeOutMusic(float fadeTime = 0.2f) 
	{
		Instance.FadeOutMusicInt(fadeTime, new Action(OnFadeComplete));
	}
	
	public static void FadeOutMusic(float fadeTime, Action fadeComplete) 
	{
		Instance.FadeOutMusicInt(fadeTime, fadeComplete);
	}
	
	/// <summary>
	/// Returns at once when music is muted. Below 0.2 seconds the playlist stops immediately, the
	/// fade flag stays unset and fadeComplete is not called. Otherwise the volume fades to zero,
	/// the playlist stops and the pre-fade volume is restored, so the next track starts at the old
	/// level.
	/// </summary>
	void FadeOutMusicInt(float fadeTime, Action fadeComplete)
	{
		if (mMusicMuted) 
		{
			return;
		}
		
		if (fadeTime < 0.2f)
		{
			MasterAudio.StopPlaylist();
		}
		else
		{
			PlaylistController controller = MasterAudio.OnlyPlaylistController;

			float currentVolume = controller.PlaylistVolume;
			
			mIsFadingOutMusic = true;
			controller.FadeToVolume(0f, fadeTime,
				() => {
				controller.StopPlaylist(false);
				controller.PlaylistVolume = currentVolume;
				if (fadeComplete != null) fadeComplete();
			});
		}
	}
	
	public static void OnFadeComplete()
	{
		Instance.OnFadeCompleteInt();
	}
	
	/// <summary>
	/// Clears the fade flag, then either plays a queued track with forceRestart or, when none is
	/// queued, forgets the last track so the same music can start again. The queue is emptied
	/// either way.
	/// </summary>
	void OnFadeCompleteInt()
	{
		mIsFadingOutMusic = false;
		
		if (!string.Equals(mQueuedMusicToPlayAfterFade, string.Empty))
		{
			PlayMusic(mQueuedMusicToPlayAfterFade, true);
		}
		else
		{
			mLastMusicPlayed = string.Empty;
		}
		mQueuedMusicToPlayAfterFade = string.Empty;
	}

	#endregion

	#endregion

	#endregion

	#region Private Instance Member Variables

	bool mSoundMuted;
	bool mMusicMuted;
	bool mIsFadingOutMusic;
	bool _pause;

	/// <summary>
	/// Checks if last music played if the same.
	/// </summary>
	string mLastMusicPlayed		= string.Empty;
	string mQueuedMusicToPlayAfterFade = string.Empty;
	
	#endregion
}
