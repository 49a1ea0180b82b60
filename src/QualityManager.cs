using System.Collections.Generic;
using UnityEngine;

using GameData;

//! Tracks the platform settings required for optimal game performance
public class QualityManager : ELNERO_MonoBehaviour
{
	/// <summary>
	/// Order matters: comparisons with &gt;= and &lt; treat Unsupported as below Low.
	/// </summary>
	public enum QualityLevel
	{
		Low,
		High,
		Unsupported = -1,
	}
	
	private static QualityManager instance = null;
	
	public static QualityManager Instance
	{
		get
		{
			// Create an instance if there isn't one
			if(instance == null)
			{
				// Created on demand and kept across scene loads; Init must still be called to set
				// Level.
				GameObject go = new GameObject("_QualityManager");
				
				DontDestroyOnLoad(go);
				
				instance = go.AddComponent<QualityManager>();
			}
			
			return instance;
		}
	}

	public static bool Exists()
	{
		return instance != null;
	}
	
	/// <summary>
	/// Defaults to Low until Init sets it.
	/// </summary>
	public static QualityLevel Level { get; private set; }
	
	/// <summary>
	/// Screens of at least 260 dpi count as retina.
	/// </summary>
	public bool IsRetina { get { return Screen.dpi >= 260.0f; } }

	public static bool ShouldShowRealmUnits()
	{
		// Realm units show only in the two base tilemap states, once FUXManager is absent or
		// complete, and on High quality.
		if ( (GameManager.Instance.CurrentState == GameStates.tilemap_view_base || GameManager.Instance.CurrentState == GameStates.tilemap_base_building) && (!FUXManager.Exists() || FUXManager.Instance.IsComplete) )
			return (QualityManager.Level == QualityManager.QualityLevel.High);
		
		return false;
	}

	public static bool BastionUnitsInRealm()
	{
		return false;
	}

	/// <summary>
	/// Order: tweakable override, then known handheld model table, then fallbacks; non-handhelds
	/// get High.
	/// </summary>
	public void Init()
	{
		// Force quality level?
		if(Singleton<Tweakables>.Instance.Gameplay.overrideQuality)
		{
			SetPlatform(Singleton<Tweakables>.Instance.Gameplay.qualityOverride);
		}

		
		else if(SystemInfo.deviceType == DeviceType.Handheld)
		{
			// If it's a mobile device, go by device model.
			var dict = new Dictionary<string, int>(26)
			{
				// REGION: Mobile - Defaults (Unsupported)
				{ "i386", 0 },
				{ "iPod1,1", 0 },
				{ "iPod2,1", 0 },
				{ "iPod3,1", 0 },
				{ "iPhone1,1", 0 },
				{ "iPhone1,2", 0 },
				{ "iPhone2,1", 0 },
				{ "iPad1,1", 0 },
				
				// REGION: Mobile - Low
				{ "iPod5,1", 1 },
				{ "iPod4,1", 1 },
				{ "iPad2,1", 1 },
				{ "iPhone3,1", 1 },
				{ "iPhone4,1", 1 },
				{ "iPad2,5", 1 },
				
				// REGION: Mobile - High
				{ "iPhone5,1", 2 },
				{ "iPhone5,2", 2 },
				{ "iPhone5,3", 2 },
				{ "iPhone5,4", 2 },
				{ "iPhone6,1", 2 },
				{ "iPhone6,2", 2 },
				{ "iPad3,1", 2 },
				{ "iPad3,4", 2 },
				{ "iPad4,1", 2 },
				{ "iPad4,2", 2 },
				{ "iPad4,4", 2 },
				{ "iPad4,5", 2 },
			};

			int level;
			if(SystemInfo.deviceModel != null && dict.TryGetValue(SystemInfo.deviceModel, out level))
			{
				switch(level)
				{
					case 0: // Defaults
					{
						SetPlatform(QualityLevel.Unsupported);
						break;
					}
					
					case 1: // Low
					{
						SetPlatform(QualityLevel.Low);
						break;
					}
					
					case 2: // High
					{
						SetPlatform(QualityLevel.High);
						break;
					}
				}
			}
			else
			{
				// REGION: Mobile - Unknown fallbacks
				
				// Unknown iOS models are newer devices
				if ( Application.platform == RuntimePlatform.IPhonePlayer )
				{
					Level = QualityLevel.High;
					tk2dSystem.CurrentPlatform = "2x";
				}
				else
				{
					// Detect the performance based on RAM values
					if(SystemInfo.systemMemorySize <= 1000) // If RAM is at most 1 GB, then that platform is unsupported
					{
						Level = QualityLevel.Unsupported;
						tk2dSystem.CurrentPlatform = "1x";
					}
					else if(SystemInfo.systemMemorySize <= 1500) // If RAM is at most 1.5 GB, then that platform is low quality
					{
						Level = QualityLevel.Low;
						tk2dSystem.CurrentPlatform = "1x";
					}
					else // Otherwise, we are high quality
					{
						Level = QualityLevel.High;
						tk2dSystem.CurrentPlatform = "2x";
					}
				}
			}
		}
		else
		{
			// Otherwise (non-handheld devices), default to the high quality level
			SetPlatform(QualityLevel.High);
		}
	}
	
	/// <summary>
	/// Sets Level and the tk2d platform together: 2x assets for High, 1x otherwise.
	/// </summary>
	private void SetPlatform(QualityLevel level)
	{
		if(level == QualityLevel.Unsupported)
		{
			Debug.LogError("Platform unsupported: " + SystemInfo.deviceModel);
		}
		
		switch(level)
		{
			case QualityLevel.Unsupported:
			{
				Level = QualityLevel.Unsupported;
				tk2dSystem.CurrentPlatform = "1x";
				break;
			}
			
			case QualityLevel.Low:
			{
				Level = QualityLevel.Low;
				tk2dSystem.CurrentPlatform = "1x";
				break;
			}
			
			case QualityLevel.High:
			{
				Level = QualityLevel.High;
				tk2dSystem.CurrentPlatform = "2x";
				break;
			}
		}
	}
}
