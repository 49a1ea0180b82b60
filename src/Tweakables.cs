/*
 * Holds the game's tunable settings in one singleton component that persists across scenes,
 * grouped into nested serializable classes per area (UI, gameplay, loot, shields, match costs,
 * messaging and more), several with small helpers that look values up in per-stronghold-level
 * arrays using a clamped index. The conversion methods turn resource amounts and seconds into
 * crystal counts by piecewise linear interpolation over the GameplayTweaks tables. Overrides
 * arrive as JSON text: ApplyOverrides optionally checks its MD5 hex hash, parses it with MiniJSON
 * and walks the fields by reflection. Fields tagged AllowOverride are replaced with new values,
 * and class-typed fields are descended into with the matching sub-object. GetOverrides walks the
 * same tags in reverse to build the dictionary tree and its hash, so both sides share the
 * SerializeAs short keys.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using MiniJSON;
using GarleVel;

using BestHTTP.PlatformSupport.Cryptography;
using GarleVel.Realm;


/// <summary>
/// Settings are reached through Tweakables.Instance. The nested classes are plain data holders
/// whose public fields are the values being tuned.
/// </summary>
public class Tweakables : Singleton<Tweakables>
{
    #region Nested Classes

    [Serializable]
    public class CrystalConversionTableEntry
    {
        [Tweakables.AllowOverride(SerializeAs="r")]
        public float resource;
        [Tweakables.AllowOverride(SerializeAs="g")]
        public float gems;
        
        /// <summary>
        /// CreateObjectFromJson builds each element of an overridden array by calling the
        /// parameterless constructor and then applying the JSON keys. Without this constructor the
        /// element would come back null.
        /// </summary>
        public CrystalConversionTableEntry()
            : this(0f, 0f)
        {
        }

        public CrystalConversionTableEntry(float resource, float gems)
        {
            this.resource = resource;
            this.gems = gems;
        }
    }

    [Serializable]
    public class WorkshopLevelPrice
    {
        [Tweakables.AllowOverride(SerializeAs = "p")]
        public int price;

        [Tweakables.AllowOverride(SerializeAs = "r")]
        public GameData.ResourceCurrency resource;

        /// <summary>
        /// Parameterless constructor used when an override array of prices is rebuilt from JSON.
        /// Keys missing from an element keep these defaults of 250 crystals.
        /// </summary>
        public WorkshopLevelPrice() : this(250, GameData.ResourceCurrency.CRYSTAL) {}

        public WorkshopLevelPrice(int price, GameData.ResourceCurrency resource)
        {
            this.price = price;
            this.resource = resource;
        }
    };

    [Serializable]
    public class OrcUnitStorageCostTableEntry
    {
        public string template;
        public int storageCost;
        public OrcUnitStorageCostTableEntry()
            : this(string.Empty, 0)
        {
        }
        public OrcUnitStorageCostTableEntry(string template, int storageCost)
        {
            this.template = template;
            this.storageCost = storageCost;
        }
    }

    [Serializable]
    public class UITweaks
    {
        [Serializable]
        public class Buttons
        {
            public float pressScaleAmount = 0.9f;
            public float pressScaleDuration = 0.1f;
            public float holdRepeatTime = 0.25f;
            public string defaultMouseDownSound = string.Empty;
            public string defaultMouseUpSound = string.Empty;
            public string defaultMouseClickSound = string.Empty;
            public string defaultToggleActiveSound = string.Empty;
            public string defaultToggleInactiveSound = string.Empty;
        }

        [Serializable]
        public class DashboardItems
        {
            public float perButtonDelay = 0.05f;
            public float tweenDuration = 0.15f;
            public UITweener.Method posTweenIn = UITweener.Method.EaseInOut;
            public UITweener.Method posTweenOut = UITweener.Method.EaseInOut;
            public UITweener.Method alphaTweenIn = UITweener.Method.EaseOut;
            public UITweener.Method alphaTweenOut;
        }

        [Serializable]
        public class Dialogs
        {
            public float scaleTime = 0.25f;
            public float overshoot = 0.2f;
        }

        public enum ItemCardUnflipTrigger
        {
            AtMidpoint, AtStart, AtEnd
        }

        [Serializable]
        public class ItemCards
        {
            public ItemCardUnflipTrigger unflipTrigger = ItemCardUnflipTrigger.AtMidpoint;
            public float flipDuration = 0.25f;
            public string showFrontSound = string.Empty;
            public string showBackSound = string.Empty;
        }

        [Serializable]
        public class DeploymentVisualizerSettings
        {
            [Serializable]
            public class FactionColour
            {
                public GameData.Faction faction;
                public Color32 colour;
                public FactionColour() {}
                public FactionColour(GameData.Faction f, Color32 c) { faction = f; colour = c; }
            }

            public float fadeInTime = 1.0f;
            public float fadeOutTime = 1.0f;
            public float duration = 2.0f;
            public Color32 defaultRealmColour = new Color32(255, 255, 255, 32);
            public FactionColour[] RealmFactionColours = new FactionColour[]{
                new FactionColour(GameData.Faction.TEGU, new Color32(255, 255, 255, 32))
            };
            public Color32 defaultBattleColour = new Color32(255, 0, 0, 32);
            public FactionColour[] BattleFactionColours = new FactionColour[]{};

            /// <summary>
            /// Scans linearly and returns the colour of the first entry whose faction matches. An
            /// empty array, or no match, falls back to defaultRealmColour.
            /// </summary>
            public Color32 GetRealmFactionColour(GameData.Faction faction)
            {
                var colour = this.defaultRealmColour;
                for (int i = 0; i < this.RealmFactionColours.Length; ++i)
                {
                    if (this.RealmFactionColours[i].faction == faction)
                    {
                        colour = this.RealmFactionColours[i].colour;
                        break;
                    }
                }
                return colour;
            }
            /// <summary>
            /// Same first-match lookup as GetRealmFactionColour. BattleFactionColours starts empty,
            /// so until entries are configured every faction gets defaultBattleColour.
            /// </summary>
            public Color32 GetBattleFactionColour(GameData.Faction faction)
            {
                var colour = this.defaultBattleColour;
                for (int i = 0; i < this.BattleFactionColours.Length; ++i)
                {
                    if (this.BattleFactionColours[i].faction == faction)
                    {
                        colour = this.BattleFactionColours[i].colour;
                        break;
                    }
                }
                return colour;
            }
        }

        [Serializable]
        public class LangCodeToPrefabName
        {
            [Tweakables.AllowOverride(SerializeAs="l")]
            public string langCode;
            [Tweakables.AllowOverride(SerializeAs="p")]
            public string prefabName;

            public LangCodeToPrefabName(string langCode, string prefabName)
            {
                this.langCode = langCode;
                this.prefabName = prefabName;
            }
        }

        public Buttons button;
        public DashboardItems dashboard;
        public Dialogs dialog;
        public ItemCards itemCards;
        public DeploymentVisualizerSettings deploymentMask;
        public float minSplashScreenDisplayTime = 3.0f;
        public float endBattleLootTallyDuration = 3f;

        public Color canAffordColour = Color.white;
        public Color cantAffordColour = Color.red;

        public float passiveMessageFadeTime = 0.2f;
        public float passiveMessageHoldTime = 8.0f;
        public float passiveMessagePauseTime = 2.0f;
        public float passiveMessageClickWaitTime = 2.0f;
        public int passiveMessageMargin = 224;

        public float newItemBounceDurationSecs = 0.2f;
        public float newItemBounceAmountPixs = 20.0f;
        public float newItemBouncePauseSecs = 2.0f;

        [Tweakables.AllowOverride(SerializeAs = "shad")]
        public bool showAttackedDialogue = true;

        //Gold messages
        public float fulfillmentMessageDelay = 3.0f;

        public bool showTextStyleName = false;

        public bool enableGuildOptionsButton = false;

        //Time bonus
        public float timeBonusScaleTime = 1.0f;
        public float timeBonusScaleAmount = 1.5f;

        [Tweakables.AllowOverride(SerializeAs = "fnt")]
        public LangCodeToPrefabName[] bundledFontPrefabs = new LangCodeToPrefabName[] {
            new LangCodeToPrefabName("ko", "NotoKorean48"),
            new LangCodeToPrefabName("zh", "NotoChinese22")
        };

        /// <summary>
        /// Case-sensitive exact comparison against each langCode. A null array returns false, so
        /// for "ko" with the defaults this returns true and for "en" it returns false.
        /// </summary>
        public bool RequiresBundledBitmapFont(string lang)
        {
            if (this.bundledFontPrefabs == null) {
                return false;
            }
            
            for (int i=0; i<this.bundledFontPrefabs.Length; ++i) {
                if (this.bundledFontPrefabs[i].langCode.Equals(lang)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Companion to RequiresBundledBitmapFont. The static String.Equals tolerates a null
        /// langCode argument. When nothing matches the result is an empty string rather than null,
        /// so callers test for empty.
        /// </summary>
        public string GetBundledFontPrefabName(string langCode)
        {
            for (int i=0, n=this.bundledFontPrefabs.Length; i<n; ++i) {
                if (String.Equals(this.bundledFontPrefabs[i].langCode, langCode)) {
                    return this.bundledFontPrefabs[i].prefabName;
                }
            }
            return string.Empty;
        }
    }

    [Serializable]
    public class GameplayTweaks
    {
        public bool resetPlayerUnitsAfterBattle = false;
        public bool canTrainAllUnits = false;

        public bool alwaysIgnoreMaxResourceCheck = false;

        /// <summary>
        /// Unity's Range attribute only limits the inspector slider; values set in code or by
        /// overrides are not clamped by it.
        /// </summary>
        [Range(0.001f, 1.0f)]
        public float resourceBarPercentage = 0.05f;

        [Range(1, 10000)]
        public int resourceBarMinIncrease = 10;

        /// <summary>
        /// GetCrystalsForResource uses this as its ceiling. Amounts above it are priced as whole
        /// multiples of this value plus the remainder.
        /// </summary>
        public int maxResourceStorage = 8001000;
        
        /// <summary>
        /// Breakpoints must be in ascending resource order, and there must be at least two, for
        /// GetCrystalsForResource to interpolate. With fewer than two, every positive amount costs
        /// int.MaxValue.
        /// </summary>
        [Tweakables.AllowOverride(SerializeAs="rtct")]
        public CrystalConversionTableEntry[] resourceToCrystalsTable = new CrystalConversionTableEntry[] {
            new CrystalConversionTableEntry(100f, 1f),
            new CrystalConversionTableEntry(1000f, 5f),
            new CrystalConversionTableEntry(10000f, 25f),
            new CrystalConversionTableEntry(100000f, 125f),
            new CrystalConversionTableEntry(1000000f, 600f),
            new CrystalConversionTableEntry(10000000f, 3000f)
        };

        /// <summary>
        /// The resource column holds seconds here: 60 is one minute, 3600 one hour, 86400 one day,
        /// 604800 one week and 6048000 ten weeks. GetCrystalsForTime interpolates between
        /// neighbouring rows.
        /// </summary>
        [Tweakables.AllowOverride(SerializeAs="ttct")]
        public CrystalConversionTableEntry[] timeToCrystalsTable = new CrystalConversionTableEntry[] {
            new CrystalConversionTableEntry(60f, 1f),
            new CrystalConversionTableEntry(3600f, 20f),
            new CrystalConversionTableEntry(86400f, 260f),
            new CrystalConversionTableEntry(604800f, 1000f),
            new CrystalConversionTableEntry(6048000f, 10000f)
        };

        public bool validateTemplatesAtRuntime = false;
        
        public bool enableFacebookAuthInEditor = false;
        
        public bool overrideMovementModifier = false;

        [Tooltip("This value is only used if overrideMovementModifier is true")]
        [Range(0.0f, 2.0f)]
        public float debugMovementSpeedModifier = 1.0f;

        public bool enableLocalizationTestMode;
        public bool overrideLocale;

        public bool overrideQuality;
        public QualityManager.QualityLevel qualityOverride;

        //Download content
        public bool downloadGameContent = true;
        public string localOverride = string.Empty;

        /// <summary>
        /// Read by getOrcStorageCostForUnit, which matches the template string exactly. The field
        /// has no override tag, so a key naming it only logs the special-handling error in
        /// ApplyOverrides.
        /// </summary>
        public OrcUnitStorageCostTableEntry[] orcUnitStorageTable = new OrcUnitStorageCostTableEntry[] {
            new OrcUnitStorageCostTableEntry("kaibu_brawler", 1),
            new OrcUnitStorageCostTableEntry("kaibu_barbarian", 2),
            new OrcUnitStorageCostTableEntry("kaibu_assassin", 1),
            new OrcUnitStorageCostTableEntry("kaibu_specialist", 2),
            new OrcUnitStorageCostTableEntry("kaibu_wretched_curse", 6),
            new OrcUnitStorageCostTableEntry("kaibu_commander", 4),
            new OrcUnitStorageCostTableEntry("kaibu_ogre", 18)
        };

        [Tweakables.AllowOverride(SerializeAs="fsld")]
        public int fuxShieldLengthDays = 1;

        public float buildingHealingHPPerSecond = 100f;

        public bool matchAlgoTesting = true;

        /// <summary>
        /// One entry per workshop level, starting at level 2. Overriding wspr replaces the whole
        /// array, not single entries.
        /// </summary>
        [Tweakables.AllowOverride(SerializeAs="wspr")]
        public WorkshopLevelPrice[] workshopPrices = new WorkshopLevelPrice[] {
            new WorkshopLevelPrice(250, GameData.ResourceCurrency.CRYSTAL),
            new WorkshopLevelPrice(500, GameData.ResourceCurrency.CRYSTAL),
            new WorkshopLevelPrice(750, GameData.ResourceCurrency.CRYSTAL),
            new WorkshopLevelPrice(2000, GameData.ResourceCurrency.CRYSTAL),
            new WorkshopLevelPrice(4000, GameData.ResourceCurrency.CRYSTAL)
        };

        /// <summary>
        /// Maps workshop number n to index n - 2 and clamps it into the array. For example n = 2
        /// gives 250 crystals, n = 1 also clamps to index 0, and n = 9 clamps to index 4 and gives
        /// 4000.
        /// </summary>
        public GameData.ResourceCost GetWorkshopPrice(int n)
        {
            int index = Mathf.Clamp(n - 2, 0, workshopPrices.Length - 1);
            WorkshopLevelPrice price = workshopPrices[index];
            return new GameData.ResourceCost(price.resource, price.price);
        }

        [Tweakables.AllowOverride(SerializeAs="para")]
        public bool UseParallax = true;
    }

    [Serializable]
    public class HUDPopupTweaks
    {
        public float defaultFullYOffset = 0.75f;
        public float additionalYOffset = 0.4f;

        public string amountCollectedObject = "ResourceCollectedAmount";
        public float amountCollectedDuration = 2.0f;
        public float amountCollectedStartScale = 0.1f;
        public float amountCollectedEndScale = 2.0f;
        public float amountCollectedFromY = 0.5f;
        public float amountCollectedToY = 2.0f;
    }

    [Serializable]
    public class QuestMapTweaks
    {
        [Range(1.1f, 2f)]
        public float loadBorder = 1.3f;

        [Range(0, 2f)]
        public float cloudFadeTime = 0.25f;

        [Range(0f, 10f)]
        public float singlePlayerLabelFadeStart = 2.0f;

        [Range(0f, 2f)]
        public float singlePlayerLabelFadeTime = 0.25f;

        [Range(0f, 2f)]
        public float infoNodeLabelFadeTime = 0.25f;

        [Range(0f, 5f)]
        public float centreIconTime = 1f;

        public bool showAllQuests = true;
    }

    [Serializable]
    public class BattlegroundsTweaks {
        public bool inEditorShowReplayEveryTime = false;
        public bool useFakeData = false;
        public bool showAllTakenEffects = false;
        public bool showQuestMapLoadTime = false;

        [Range(-100f, 100.0f)]
        public float centeringOffset = 10f;

        public Color voteHighlightColor = new Color32(60, 228, 100, 168);
        public Color combatHighlightColor = new Color32(255, 28, 0, 255);

        public float combatLastCombatBufferSecs = 210.0f;
        public float replayMinTime = 4f;
        public float replayMaxTime = 48f;
        public int replayMaxReplays = 10;
        public float fightEffectWait = 0.25f;
        public float startOfReplayWait = 1f;
        public float endOfReplayWait = 2f;

        public float overviewFadeTime = 1.0f;

        public bool showDebugMessage = true;

        [Tweakables.AllowOverride(SerializeAs="gcpts")]
        public int guildCrestUnlockPointsRequiredBase = 5000;
    }

    [Serializable]
    public class ServerTweaks
    {
        public bool generateNewPlayerID = false;
        public string specifyPlayerUUID;
        public bool logServerUpdates = false;
        public bool fakeNoServerResponse = false;

        [Tweakables.AllowOverride(SerializeAs="rgz")]
        public bool compressRealmDataToServer = false;

        public List<string> fakePvpMatchTargets;

        public bool detailedLoggingEnabled = false;

        [Tweakables.AllowOverride(SerializeAs = "ssp")]
        public bool alwaysShowSalePopup = false;
        public float purchasePopupMinTime = 2f;
    }

    [Serializable]
    public class AudioTweaks
    {
        [Serializable]
        public class FactionVO
        {
            public GameData.Faction faction;
            public string defaultOrderVO;
        }
        public FactionVO[] defaultOrderVO;

        /// <summary>
        /// Returns the voice-over string of the first entry for the faction, or null when none
        /// matches, so callers must handle null.
        /// </summary>
        public string GetDefaultOrderVOForFaction(GameData.Faction faction)
        {
            string vo = null;
            for (int i=0, n=this.defaultOrderVO.Length; i<n; ++i)
            {
                var factionVO = this.defaultOrderVO[i];
                if (factionVO.faction == faction)
                {
                    vo = factionVO.defaultOrderVO;
                    break;
                }
            }
            return vo;
        }
    }

    [Serializable]
    public class ErrorTweaks
    {
        public bool forceNetworkFailOnStartup = false;
        public bool forceNetworkFailOnSession = false;
        public bool forceVersionLoadFailure = false;
        public bool forcePurchaseFailureItunes = false;
        public bool forcePurchaseFailureFulfillment = false;
        public bool forceSessionExpiry = false;
        public bool forceLockedRealm = false;
        public bool forceNoMatchFound = false;
        public bool forceRealmLoadTimeout = false;
        public bool forceRealmLoadError = false;
        public bool forceReplayDownloadError = false;
        public bool forceBannedPlayerDialog = false;
        public bool forceCrystalSpendResponseTimeout = false;
        public bool forceItunesProductInitFailure = false;
        public bool forceQuestRealmFail = false;
        public bool forceAssetBundleLoadFail = false;
        public bool forceRealmCreationFail = false;
        public bool forceAchievementClaimError = false;
        public bool forceInboxLoadError = false;
        public bool forceLeaderboardLoadError = false;
        public bool forceLocationServicesDisabledError = false;
    }

    [Serializable]
    public class TauntTweaks
    {
        public List<string> predefinedMessageLocalizationKeys;
        public List<string> dwarfCryLocalizationKeys;

        public List<string> humanCryLocalizationKeys;

        public List<string> teguCryLocalizationKeys;

        public List<string> nameTagLocalizationKeys;

        public int tauntBuildingTileSizeX = 2;
        public int tauntBuildingTileSizeY = 2;
        public int tauntBuildingTilePadding = 2;

        public int starsRequiredToTaunt = 3;
    }

    [Serializable]
    public class PVPLootingTweaks
    {
        [Tweakables.AllowOverride(SerializeAs="gsf")]
        public float[] goldStorageLootPercentAvailableBySHLevel = new float[]{0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f};
        [Tweakables.AllowOverride(SerializeAs="isf")]
        public float[] ironiteStorageLootPercentAvailableBySHLevel = new float[]{0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f};

        [Tweakables.AllowOverride(SerializeAs="gsc")]
        public int[] goldStorageLootAmountCapBySHLevel = new int[]{200000, 200000, 200000, 200000, 200000, 200000, 250000, 300000, 350000, 400000};
        [Tweakables.AllowOverride(SerializeAs="isc")]
        public int[] ironiteStorageLootAmountCapBySHLevel = new int[]{200000, 200000, 200000, 200000, 200000, 200000, 250000, 300000, 350000, 400000};

        [Tweakables.AllowOverride(SerializeAs="gmf")]
        public float[] goldMineLootPercentAvailableBySHLevel = new float[]{0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f};
        [Tweakables.AllowOverride(SerializeAs="imf")]
        public float[] ironiteMineLootPercentAvailableBySHLevel = new float[]{0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f};

        /// <summary>
        /// Indexed by defender level minus attacker level plus one, so index 1 is equal levels. A
        /// difference of 4 or more uses 0.05.
        /// </summary>
        [Tweakables.AllowOverride(SerializeAs="msh")]
        public float[] multiplierSHDiff = new float[]{1f, 1f, 0.6f, 0.4f, 0.2f, 0.05f};

        [Tweakables.AllowOverride(SerializeAs="zm")]
        public float[] zombieRealmMultiplierBySHLevel = new float[]{0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f};
        /// <summary>
        /// 14 * 24 * 60 * 60 = 1,209,600 seconds. A value of zero or less switches the zombie-realm
        /// reduction off in GetModifiedZombieRealmLootAmount.
        /// </summary>
        [Tweakables.AllowOverride(SerializeAs="zt")]
        public int zombieRealmSecsSinceLastLogin = 14 * 24 * 60 * 60; //14 days in seconds

        [Tweakables.AllowOverride(SerializeAs="bgm")]
        public float[] battlegroundsMultiplierBySHLevel = new float[]{0.6f, 0.6f, 0.6f, 0.6f, 0.6f, 0.6f, 0.6f, 0.6f, 0.6f, 0.6f};

        /// <summary>
        /// Gold and ironite take the configured share of the stored amount, capped per level; any
        /// other currency returns the amount unchanged. Example: level 7 gold with 1,000,000 stored
        /// gives index 6 and 0.2 * 1,000,000 = 200,000, under the 250,000 cap. With 2,000,000
        /// stored the 400,000 share is capped to 250,000.
        /// </summary>
        public int GetAvailableStorageLoot(int level, GameData.ResourceCurrency res, int amount)
        {
            float[] percentage = null;
            int[] cap = null;

            switch (res)
            {
            case GameData.ResourceCurrency.GOLD:
                percentage = this.goldStorageLootPercentAvailableBySHLevel;
                cap = this.goldStorageLootAmountCapBySHLevel;
                break;
            case GameData.ResourceCurrency.IRONITE:
                percentage = this.ironiteStorageLootPercentAvailableBySHLevel;
                cap = this.ironiteStorageLootAmountCapBySHLevel;
                break;
            default:
                return amount;
            }

            // The index is clamped to the shorter of the two arrays, so percentage and cap are
            // always read from the same level even if an override gives them different lengths.
            int index = Mathf.Clamp(level - 1, 0, Mathf.Min(percentage.Length, cap.Length) - 1);
            return Mathf.Clamp(Mathf.RoundToInt(percentage[index] * amount), 0, cap[index]);
        }

        /// <summary>
        /// Same per-level share as storage loot but with no cap. Mathf.RoundToInt sends halves to
        /// the even integer, so 1001 stored at 0.5 gives 500.5 and rounds to 500.
        /// </summary>
        public int GetAvailableMineLoot(int level, GameData.ResourceCurrency res, int amount)
        {
            float[] percentage = null;
            
            switch (res)
            {
            case GameData.ResourceCurrency.GOLD:
                percentage = this.goldMineLootPercentAvailableBySHLevel;
                break;
            case GameData.ResourceCurrency.IRONITE:
                percentage = this.ironiteMineLootPercentAvailableBySHLevel;
                break;
            default:
                return amount;
            }
            
            int index = Mathf.Clamp(level - 1, 0, percentage.Length - 1);
            return Mathf.RoundToInt(percentage[index] * amount);
        }

        /// <summary>
        /// Example: defender level 7, attacker level 5 and loot 10,000 give index 3 and a
        /// multiplier of 0.4, so 4,000 is returned. A defender two or more levels below the
        /// attacker clamps to index 0 and keeps the full loot.
        /// </summary>
        public int GetStrongholdDifferenceModifedLoot(int defenderLevel, int attackerLevel, int loot)
        {
            int index = Mathf.Clamp((defenderLevel - attackerLevel) + 1, 0, this.multiplierSHDiff.Length - 1);
            return Mathf.RoundToInt(loot * this.multiplierSHDiff[index]);
        }

        /// <summary>
        /// lastLogin is compared in seconds against the threshold. Example: level 3, loot 5,000 and
        /// lastLogin 2,000,000 pass the 1,209,600 threshold, use index 2 with multiplier 0.1, and
        /// return 500. Below the threshold the loot is returned untouched.
        /// </summary>
        public int GetModifiedZombieRealmLootAmount(int level, int loot, double lastLogin)
        {
            if (this.zombieRealmSecsSinceLastLogin > 0 &&
                lastLogin >= this.zombieRealmSecsSinceLastLogin)
            {
                int index = Mathf.Clamp(level - 1, 0, this.zombieRealmMultiplierBySHLevel.Length - 1);
                return Mathf.RoundToInt(this.zombieRealmMultiplierBySHLevel[index] * loot);
            }
            return loot;
        }

        /// <summary>
        /// Example: level 12 clamps to the last index, 9, so 10,000 loot becomes 6,000 with the
        /// default 0.6.
        /// </summary>
        public int GetModifiedBattlegroundsLoot(int level, int loot)
        {
            int index = Mathf.Clamp(level - 1, 0, this.battlegroundsMultiplierBySHLevel.Length - 1);
            return Mathf.RoundToInt(loot * this.battlegroundsMultiplierBySHLevel[index]);
        }
    }

    [Serializable]
    public class PVPTimeBonus
    {
        [Serializable]
        public class BonusLevel
        {
            [Tweakables.AllowOverride(SerializeAs="f")]
            public float fraction;
            [Tweakables.AllowOverride(SerializeAs="t")]
            public float time = float.MaxValue;
        }
        /// <summary>
        /// Tagged without SerializeAs, so its JSON key is the field name "levels". Overriding it
        /// replaces the whole array.
        /// </summary>
        [Tweakables.AllowOverride]
        public BonusLevel[] levels = new BonusLevel[] {new BonusLevel()};
    }

    [Serializable]
    public class PVPShieldTweaks
    {
        [Tweakables.AllowOverride(SerializeAs="st1s")]
        public int[] shieldTimeBySHLevelOneStar = new int[]{  6 * 3600,   6 * 3600,   6 * 3600,   6 * 3600,   6 * 3600,   6 * 3600,   6 * 3600,    6 * 3600,   6 * 3600,  6 * 3600};
        [Tweakables.AllowOverride(SerializeAs="st2s")]
        public int[] shieldTimeBySHLevelTwoStar = new int[]{12 * 3600,  12 * 3600,  12 * 3600,  12 * 3600,  12 * 3600,  12 * 3600,  12 * 3600,   12 * 3600,  12 * 3600, 12 * 3600};
        [Tweakables.AllowOverride(SerializeAs="st3s")]
        public int[] shieldTimeBySHLevelThreeStar = new int[]{18 * 3600,  18 * 3600,  18 * 3600,  18 * 3600,  18 * 3600,  18 * 3600,  18 * 3600,   18 * 3600,  18 * 3600, 18 * 3600};

        /// <summary>
        /// Fewer than one star gives no shield. Four or more stars fall through the default label
        /// to the three-star table. Example: level 0 with 2 stars clamps to index 0 and returns
        /// 43,200.
        /// </summary>
        public int GetShieldTime(int level, int stars)
        {
            if (stars < 1)
            {
                return 0;
            }

            int[] shieldsBySHLevel = null;
            switch (stars)
            {
                case 1:
                    shieldsBySHLevel = this.shieldTimeBySHLevelOneStar;
                    break;
                case 2:
                    shieldsBySHLevel = this.shieldTimeBySHLevelTwoStar;
                    break;
                case 3:
                default:
                    shieldsBySHLevel = this.shieldTimeBySHLevelThreeStar;
                    break;
            }

            int index = Mathf.Clamp(level - 1, 0, shieldsBySHLevel.Length - 1);
            return shieldsBySHLevel[index];
        }
    }

    [Serializable]
    public class SocialTweaks
    {
        public bool reviewShowPrompt = true;
        public float reviewShowPromptDelay = 10.0f;
        public bool reviewShowPromptAfterSuccessfulBattle = false;
        public bool reviewShowPromptOnFirstRealmView = true;
        public int reviewShowPromptBattleMinStars = 1;
        public int reviewMinStrongholdLevel = 3;
        public int reviewNumberOfSessions = 1;
        public float reviewHoursBetweenPrompts = 72f;

        public bool includeSelfInGuildMemberLists = false;

        public int guildRequestUnitsCooldownSeconds = 60;

        public int chatNotificationRefreshSeconds = 30;

        [Tweakables.AllowOverride(SerializeAs="gtReq")]
        public int[] guildStrongholdRequirementChoices = new int[]{1, 5, 8};

        [Tweakables.AllowOverride(SerializeAs="scReq")]
        public int[] guildTrophyRequirementChoices = new int[]{500, 1000, 2500};
    }

    [Serializable]
    public class PVPMatchCost
    {
        private const int DISABLE_GLOBAL_LEADERBOARD_ATTACKS = 1 << 0;
        private const int DISABLE_NATIONAL_LEADERBOARD_ATTACKS = 1 << 1;
        private const int DISABLE_FRIEND_LEADERBOARD_ATTACKS = 1 << 2;
        private const int DISABLE_WEEKLY_LEADERBOARD_ATTACKS = 1 << 3;

        [Tweakables.AllowOverride(SerializeAs="am")]
        public int attackModes = 0;

        public bool AllowGlobalLeaderboardAttacks { get { return (attackModes & DISABLE_GLOBAL_LEADERBOARD_ATTACKS) == 0; } }
        public bool AllowNationalLeaderboardAttacks { get { return (attackModes & DISABLE_NATIONAL_LEADERBOARD_ATTACKS) == 0; } }
        public bool AllowFriendLeaderboardAttacks { get { return (attackModes & DISABLE_FRIEND_LEADERBOARD_ATTACKS) == 0; } }
        public bool AllowWeeklyLeaderboardAttacks { get { return (attackModes & DISABLE_WEEKLY_LEADERBOARD_ATTACKS) == 0; } }

        /// <summary>
        /// Gold cost per stronghold level, where index 0 is level 1. GetPvPMatchCost picks one of
        /// these arrays according to the battle trigger.
        /// </summary>
        [Tweakables.AllowOverride(SerializeAs="m")]
        public int[] findAMatch = new int[] {100, 300, 450, 600, 750, 900, 1050, 1200, 1350, 3000};
        [Tweakables.AllowOverride(SerializeAs="b")]
        public int[] battleGrounds = new int[] {100, 300, 450, 600, 750, 900, 1050, 1200, 1350, 3000};
        [Tweakables.AllowOverride(SerializeAs="l")]
        public int[] leaderboard = new int[] {400, 900, 1500, 2500, 3500, 10000, 20000, 25000, 35000, 75000};
        [Tweakables.AllowOverride(SerializeAs="f")]
        public int[] friends = new int[] {100, 300, 450, 600, 750, 900, 1050, 1200, 1350, 3000};
    }

    [Serializable]
    public class StrongholdUpgradeReminderConditions
    {
        public int goldThreshold = int.MaxValue;
        public int sessionInterval = int.MaxValue;

        public StrongholdUpgradeReminderConditions(int minGold, int repeatPeriod)
        {
            this.goldThreshold = minGold;
            this.sessionInterval = repeatPeriod;
        }
    }

    [Serializable]
    public class LocalMessageSettings
    {
        /// <summary>
        /// Indexed by stronghold level minus one in GetUpgradeReminderSessionInterval. The default
        /// empty array makes that method return int.MaxValue for every level.
        /// </summary>
        public StrongholdUpgradeReminderConditions[] strongholdUpgrades = new StrongholdUpgradeReminderConditions[] {};
        public int buyWorkshopPopupInitialRequiredWorkerRequests = 2;

        /// <summary>
        /// Uses the first building carrying the stronghold tag. The result is false when there is
        /// no such building, when it is already upgrading, or when no attributes exist for the next
        /// level; otherwise it reports whether the realm can pay the next level's upgrade costs.
        /// </summary>
        public bool ShouldShowUpgradeReminder(GameData.RealmInstance data)
        {
            int level = data.GetStrongholdLevel();
            GameData.BuildingInstance instance = null;
            for (int i = 0; i < data.buildingInstances.Count; ++i)
            {
                var inst = data.buildingInstances[i];
                if (inst != null && inst.template.HasTag("stronghold"))
                {
                    instance = inst;
                    break;
                }
            }

            if(instance != null)
            {
                //Cannot show message if already upgrading
                if (instance.status == GameData.BuildingInstance.Status.Upgrading) {
                    return false;
                }

                // The next level is clamped to the template's maximum. For example, level 5 with
                // MaxLevel 10 checks the level 6 costs, while a stronghold already at level 10
                // checks the level 10 costs again.
                GameData.BuildingLevelAttributes attrs = instance.template.GetAttrsByLevel(Mathf.Clamp(level + 1, 1, instance.template.MaxLevel));
                if (attrs != null)
                {
                    List<GameData.ResourceCost> cost = attrs.upgradeCosts;
                    return data.CanSpendResources(cost);
                }
            }

            return false;
        }

        /// <summary>
        /// Example: stronghold level 1 reads strongholdUpgrades[0]. Level 0, or a level beyond the
        /// array, keeps int.MaxValue.
        /// </summary>
        public int GetUpgradeReminderSessionInterval(GameData.RealmInstance data)
        {
            int interval = int.MaxValue;
            int level = data.GetStrongholdLevel() - 1;
            if (level >= 0 && level < this.strongholdUpgrades.Length)
            {
                interval = this.strongholdUpgrades[level].sessionInterval;
            }
            return interval;
        }
    }

    [Serializable]
    public class DailyBonusPeriod
    {
        [Tweakables.AllowOverride(SerializeAs = "min")]
        public int minimumReward = 1;
    }

    [Serializable]
    public class DailyBonusSettings
    {
        [Tweakables.AllowOverride(SerializeAs="jt")]
        public int jackpotThreshold = 1000;

        [Tweakables.AllowOverride(SerializeAs="pd")]
        public int periodDuration = 86400;

        /// <summary>
        /// Seven periods with rising minimum rewards from 1 to 7. Overriding pers replaces the
        /// whole array; an element missing min gets the class default of 1.
        /// </summary>
        [Tweakables.AllowOverride(SerializeAs="pers")]
        public DailyBonusPeriod[] periods = new DailyBonusPeriod[] { 
            new DailyBonusPeriod() { minimumReward = 1 },
            new DailyBonusPeriod() { minimumReward = 2 },
            new DailyBonusPeriod() { minimumReward = 3 },
            new DailyBonusPeriod() { minimumReward = 4 },
            new DailyBonusPeriod() { minimumReward = 5 },
            new DailyBonusPeriod() { minimumReward = 6 },
            new DailyBonusPeriod() { minimumReward = 7 }
        };
    }

    [Serializable]
    public class RecruitUnitsEndBattleDiscount
    {
        [Tweakables.AllowOverride(SerializeAs="ruebd")]
        public float recruitUnitsEndBattleDiscount = 0.25f;

        /// <summary>
        /// Converts the discount fraction into a price multiplier, so 0.25 gives 0.75.
        /// </summary>
        public float GetDiscountMultiplier () {
            return 1 - this.recruitUnitsEndBattleDiscount;
        }

        /// <summary>
        /// Formats the fraction as a percentage number without a % sign, so 0.25 gives "25".
        /// </summary>
        public string GetDiscountPrintablePercentValue() {
            return "" + (this.recruitUnitsEndBattleDiscount * 100);
        }
    }

    [Serializable]
    public class TournamentTweaks
    {
        [Tweakables.AllowOverride(SerializeAs="tac")]
        public float targetAttackCooldownHours = 12f;

        [Tweakables.AllowOverride(SerializeAs="tatm")]
        public float targetAttackTrophyMultiplier = 2f;
    }

    #endregion //Nested Classes

    #region Attributes

    /// <summary>
    /// Marks fields that ApplyOverrides may replace wholesale and GetOverrides emits. SerializeAs
    /// gives a short JSON key; when it is empty the field name is used as the key. The class is
    /// private, so only this class can apply the tag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    private sealed class AllowOverrideAttribute : System.Attribute
    {
        public string SerializeAs { get; set; } 
    }

    #endregion //Attributes

    #region Public Members

    /// <summary>
    /// Tagged top-level groups are emitted by GetOverrides under their field names. Untagged groups
    /// can still receive values by name through ApplyOverrides, but they never appear in
    /// GetOverrides output.
    /// </summary>
    [Tweakables.AllowOverride]
    public UITweaks UI;

    [Tweakables.AllowOverride]
    public GameplayTweaks Gameplay;

    public HUDPopupTweaks HUDPopup;

    public QuestMapTweaks QuestMap;

    public BattlegroundsTweaks Battlegrounds;

    public ServerTweaks Server;

    public AudioTweaks Audio;

    public ErrorTweaks Errors;

    public TauntTweaks Taunts;

    [Tweakables.AllowOverride]
    public PVPLootingTweaks PVPLooting;
    
    public PVPTimeBonus PVPSpeedBonus;

    [Tweakables.AllowOverride]
    public PVPShieldTweaks PVPShield;

    [Tweakables.AllowOverride]
    public SocialTweaks Social;

    [Tweakables.AllowOverride]
    public PVPMatchCost PVPMatchCosts;

    public LocalMessageSettings Messaging;

    [Tweakables.AllowOverride]
    public DailyBonusSettings DailyBonus;

    [Tweakables.AllowOverride]
    public RecruitUnitsEndBattleDiscount recruitUnitsEBDiscount;

    [Tweakables.AllowOverride]
    public TournamentTweaks tournaments;

    #endregion //Public Members
    
    #region MonoBehaviour Methods 

    public Tweakables()
    {
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this object alive across scene loads, so overrides applied at
    /// runtime are not lost when a new scene replaces the current one.
    /// </summary>
    protected override void SingletonAwake()
    {
        base.SingletonAwake();
        DontDestroyOnLoad(this);
    }

    #endregion //MonoBehaviour Methods

    #region Conversion Methods 

    /// <summary>
    /// Amounts of zero or less cost 0 crystals, and a table with fewer than two rows makes every
    /// positive amount cost int.MaxValue. Otherwise the amount is priced from the first row, by
    /// interpolation between rows, by extrapolating the last segment up to maxResourceStorage, or
    /// by splitting it into whole multiples of that maximum.
    /// </summary>
    public int GetCrystalsForResource(int amount)
    {
        var table = this.Gameplay.resourceToCrystalsTable;
        var crystals = 0;
        if (amount > 0)
        {
            if (null != table && table.Length > 1)
            {
                if (amount <= table[0].resource)
                {
                    crystals = Mathf.RoundToInt(table[0].gems);
                }
                else if (amount <= table[table.Length-1].resource)
                {
                    var n = table.Length;
                    for (var i=1; i<n; ++i)
                    {
                        if (amount <= table[i].resource)
                        {
                            var winner = table[i];
                            var loser = table[i-1];
                            // Linear interpolation between the two bracketing rows. Example: 5,500
                            // lies between 1,000→5 and 10,000→25, so 20 * 4,500 / 9,000 + 5 = 15
                            // crystals.
                            crystals = Mathf.RoundToInt(((winner.gems - loser.gems) * (amount - loser.resource) / (winner.resource - loser.resource)) + loser.gems);
                            break;
                        }
                    }
                }
                else if (amount <= this.Gameplay.maxResourceStorage)
                {
                    var last = table[table.Length-1];
                    var secondLast = table[table.Length-2];
                    // Continues the slope of the last two rows past the final breakpoint, up to
                    // the storage maximum.
                    crystals = Mathf.RoundToInt(((last.gems - secondLast.gems) * (amount - secondLast.resource) / (last.resource - secondLast.resource)) + secondLast.gems);
                }
                else
                {
                    int max = this.Gameplay.maxResourceStorage;
                    // amount / max is integer division. Example with the defaults: 20,000,000
                    // splits into 2 * 8,001,000 plus 3,998,000. The full maximum prices at 2,467
                    // and the remainder at 1,399, for 1,399 + 2 * 2,467 = 6,333 crystals.
                    crystals = this.GetCrystalsForResource(amount % max) + GetCrystalsForResource(max) * Mathf.FloorToInt(amount / max);
                }
            }
            else
            {
                crystals = int.MaxValue;
            }
        }
        return crystals;
    }

    /// <summary>
    /// Zero or negative seconds cost 1 crystal, and a table with fewer than two rows costs
    /// int.MaxValue. Seconds beyond the last breakpoint also stay at int.MaxValue, because this
    /// method has no extrapolation. Unlike GetCrystalsForResource, the interpolated value is
    /// floored rather than rounded.
    /// </summary>
    public int GetCrystalsForTime(int seconds)
    {
        int crystals = int.MaxValue;

        var table = this.Gameplay.timeToCrystalsTable;

        if (seconds > 0)
        {
            if (null != table && table.Length > 1)
            {
                if (seconds <= table[0].resource)
                {
                    crystals = Mathf.RoundToInt(table[0].gems);
                }
                else if (seconds <= table[table.Length-1].resource)
                {
                    var n = table.Length;
                    for (var i=1; i<n; ++i)
                    {
                        if (seconds <= table[i].resource || i == (n-1))
                        {
                            var winner = table[i];
                            var loser = table[i-1];
                            // Example: 1,800 seconds lies between 60→1 and 3,600→20, so 19 * 1,740
                            // / 3,540 + 1 = 10.34, which floors to 10 crystals.
                            crystals = Mathf.FloorToInt(((winner.gems - loser.gems) * (seconds - loser.resource) / (winner.resource - loser.resource)) + loser.gems);
                            break;
                        }
                    }
                }
            }
            else
            {
                crystals = int.MaxValue;
            }
        }
        else
        {
            crystals = 1;
        }

        return crystals;
    }

    /// <summary>
    /// Convenience overload that prices an ordinary matchmaking battle.
    /// </summary>
    public IList<GameData.ResourceCost> GetPvPMatchCost(Realm realm)
    {
        return GetPvPMatchCost(realm, BattleTrigger.Match);
    }

    /// <summary>
    /// Returns a one-element list with a gold cost taken from the array chosen by trigger, indexed
    /// by stronghold level minus one. The arrays are read from Tweakables.Instance rather than from
    /// this object. When the realm or its building manager is missing, the cost stays int.MaxValue
    /// and an error is logged.
    /// </summary>
    public IList<GameData.ResourceCost> GetPvPMatchCost(Realm realm, BattleTrigger trigger)
    {
        int cost = int.MaxValue;

        if (null != realm && null != realm.BuildingManager)
        {
            int strongholdLevel = realm.BuildingManager.GetStrongholdLevel() - 1;
            int[] matchCosts = null;
            // Revenge, ViewRealm, Match and any trigger not listed share the findAMatch costs. In
            // C# the default label may come before another case, so BattleGrounds still gets its
            // own array.
            switch (trigger)
            {
            case BattleTrigger.Leaderboard:
                matchCosts = Tweakables.Instance.PVPMatchCosts.leaderboard;
                break;
            case BattleTrigger.Revenge:
            case BattleTrigger.ViewRealm:
            case BattleTrigger.Match:
            default:
                matchCosts = Tweakables.Instance.PVPMatchCosts.findAMatch;
                break;
            case BattleTrigger.BattleGrounds:
                matchCosts = Tweakables.Instance.PVPMatchCosts.battleGrounds;
                break;
            }
            
            // An out-of-range level is clamped and still priced, but it is also logged. For
            // example, level 12 uses index 9 (3,000 gold) and logs an error.
            if (null != matchCosts && strongholdLevel >= 0 && strongholdLevel < matchCosts.Length)
            {
                cost = matchCosts[strongholdLevel];
            }
             else
             {
                if (null != matchCosts)
                {
                    cost = matchCosts[Mathf.Clamp(strongholdLevel, 0, matchCosts.Length - 1)];
                }
                Debug.LogError(string.Format("Unable to resolve match cost with trigger={0} and level={1}", trigger, (strongholdLevel+1)));
            }
            
        }
        else
        {
            Debug.LogError("Realm or BuildingMananger not ready");
        }
        
        return new List<GameData.ResourceCost>(new GameData.ResourceCost[] { new GameData.ResourceCost(GameData.ResourceCurrency.GOLD, cost) });
    }

    #endregion //Conversion Methods

    #region Static Methods

    public static float GetButtonHoldRepeatTime(float totalTime)
    {
        return Tweakables.Instance.UI.button.holdRepeatTime;
    }

    /// <summary>
    /// Counts repeats in three phases after an initial delay of one hold interval. With
    /// holdRepeatTime 0.25, the repeat rate is 4 per second for 1 second, then accelerates by 16
    /// per second² for 2 seconds, then stays flat at 20 per second. So 1.0s gives 3 repeats, 2.25s
    /// gives 4 + 4 + 8 = 16, and 4.25s gives 4 + 40 + 20 = 64.
    /// </summary>
    public static int GetButtonHoldRepeatCount(float totalTime)
    {
        float constantTime = Tweakables.Instance.UI.button.holdRepeatTime * 4.0f;
        float holdRepeatDelta = 1.0f / Tweakables.Instance.UI.button.holdRepeatTime;
        float initialHoldRepeat = 5.0f * holdRepeatDelta;
        float acceleratedTime = 2.0f;
        float speedDelta = initialHoldRepeat - holdRepeatDelta;
        
        int constantTimeCount = Mathf.FloorToInt(constantTime * holdRepeatDelta);
        // This is the number of repeats completed by the end of the accelerating phase. It lets
        // the last branch pick up exactly where the middle branch ends: with the example numbers,
        // 4 + 8 + 32 = 44 in both.
        int acceleratedTimeCount = Mathf.FloorToInt((acceleratedTime * holdRepeatDelta) + (acceleratedTime * acceleratedTime * speedDelta) / 2.0f);
        
        if (totalTime <= Tweakables.Instance.UI.button.holdRepeatTime)
        {
            return 0;
        }
        else if (totalTime > Tweakables.Instance.UI.button.holdRepeatTime && totalTime <= (constantTime + Tweakables.Instance.UI.button.holdRepeatTime))
        {
            return Mathf.FloorToInt((totalTime - Tweakables.Instance.UI.button.holdRepeatTime) / Tweakables.Instance.UI.button.holdRepeatTime);
        }
        else if (totalTime > (constantTime + Tweakables.Instance.UI.button.holdRepeatTime) && totalTime <= (constantTime + acceleratedTime + Tweakables.Instance.UI.button.holdRepeatTime))
        {
            float time = (totalTime - constantTime - Tweakables.Instance.UI.button.holdRepeatTime);
            return Mathf.FloorToInt(constantTimeCount + (time * holdRepeatDelta) + (time * time * speedDelta) / 2.0f);
        }
        else
        {
            float timeMax = totalTime - Tweakables.Instance.UI.button.holdRepeatTime - constantTime - acceleratedTime;
            return constantTimeCount + acceleratedTimeCount + Mathf.FloorToInt(timeMax * initialHoldRepeat);
        }
    }

    /// <summary>
    /// Finds the first table entry whose template equals the id exactly. An unknown id logs an
    /// error and falls back to a cost of 1 instead of failing.
    /// </summary>
    public static int getOrcStorageCostForUnit( string templateId )
    {
        for ( int i = 0; i < Tweakables.Instance.Gameplay.orcUnitStorageTable.Length; ++i )
        {
            if ( Tweakables.Instance.Gameplay.orcUnitStorageTable[i].template.Equals(templateId) )
            {
                return Tweakables.Instance.Gameplay.orcUnitStorageTable[i].storageCost;
            }
        }

        Debug.LogError( "Failed to find storage cost for unit template: " + templateId );
        return 1;
    }

    #endregion //Static Methods

    /// <summary>
    /// Get trophy bonus amount based on elapsed time from start and the trophy count
    /// to be awarded for the current duel
    /// </summary>
    /// <returns>Rounded value of the bonus fraction for the elapsed time multiplied by the outcome trophy count</returns>
    /// <param name="elapsedTime">time since turn start</param>
    /// <param name="trophycount">trophy amount of winner trophy result</param>
    public static int GetPVPTrophySpeedBonus(float elapsedTime, int trophycount)
    {
        // Example: with levels {0.5, 30}, {0.25, 60} and {0, MaxValue}, an elapsed time of 45
        // selects index 1, and 10 trophies give 2.5, which rounds to the even 2. A fraction of
        // 0.05 on 10 trophies gives 0.5, which rounds to 0 but is raised to 1. Elapsed times past
        // every level use the last one.
        PVPTimeBonus.BonusLevel[] bonusLevels = (Tweakables.Instance.PVPSpeedBonus == null) ? null : Tweakables.Instance.PVPSpeedBonus.levels;
        float bonusValue = 0;
        if(bonusLevels != null && bonusLevels.Length > 0)
        {
            //Iterate the bonus levels array and find the fraction multiplier value of the item with the lowest passed time
            int index = 0;
            while(index < (bonusLevels.Length-1))
            {
                if(bonusLevels[index].time >= elapsedTime)
                {
                    break;
                }
                ++index;
            }
            //Set bonus value
            bonusValue = bonusLevels[index].fraction;
        }
        //Multiply fraction with trophy count
        bonusValue = bonusValue * trophycount;
        //Round up if needed
        return (bonusValue > 0) ? Math.Max(1, Mathf.RoundToInt(bonusValue)) : 0; 
    }

    /// <summary>
    /// When a hash is given, it must equal the lowercase hex MD5 of exactly this JSON text, or the
    /// whole override is skipped with a warning. A null or empty hash skips the check. The top
    /// level of the JSON must be an object whose keys name the groups, such as "Gameplay".
    /// </summary>
    public void ApplyOverrides(string json, string hash = null)
    {
        bool allowProcessing = true;
        if (string.IsNullOrEmpty(hash) == false)
        {
            var computedHash = GetHash(json);
            if ( computedHash != hash)
            {
                Debug.LogWarning("Ignoring Tweakables override because the hash does not match: " + json);
                allowProcessing = false;
            }
        }

        if (allowProcessing)
        {
            ApplyOverrides( Json.Deserialize(json) as Dictionary<string, object> );
        }
    }

    /// <summary>
    /// Builds a tree of dictionaries and lists holding only the tagged fields, ready for
    /// Json.Serialize.
    /// </summary>
    public object GetOverrides()
    {
        return GetOverrides(this);
    }

    /// <summary>
    /// The hash is taken over MiniJSON's serialized text of the returned tree. A receiver passing
    /// it to ApplyOverrides only matches if it hashes that exact text; any reformatting changes the
    /// MD5.
    /// </summary>
    public object GetOverrides(out string hash)
    {
        var json = GetOverrides(this);
        var data = Json.Serialize(json);
        hash = GetHash(data);
        return json;
    }

    private void ApplyOverrides(IDictionary<string, object> data)
    {
        ApplyOverrides(this, data);
    }

    /// <summary>
    /// Each JSON key is matched against the target's public fields. Keys that match no field are
    /// ignored without a message. Tagged fields become new values, while class-typed fields are
    /// updated in place, so only the keys present change.
    /// </summary>
    private static void ApplyOverrides(object target, IDictionary<string, object> data)
    {
        var type = target.GetType();
        var fields = type.GetFields();

        foreach (var kvp in data)
        {
            var key = kvp.Key;
            var value = kvp.Value;

            FieldInfo field = null;
            // Fields are tried in the order reflection returns them. Each field is checked by name
            // and then by its SerializeAs key, so the first field matching either way wins.
            for (int i=0; i<fields.Length; ++i)
            {
                var fld = fields[i];

                // match by name first
                if (fld.Name == key)
                {
                    field = fld;
                    break;
                }

                // then serialization name

                var attrs = fld.GetCustomAttributes(typeof(AllowOverrideAttribute), true);
                // Only a field with exactly one AllowOverride attribute can be matched by its
                // short key.
                if (null != attrs && attrs.Length == 1)
                {
                    var allowOverride = attrs[0] as Tweakables.AllowOverrideAttribute;
                    if ( !string.IsNullOrEmpty(allowOverride.SerializeAs) && allowOverride.SerializeAs == key)
                    {
                        field = fld;
                        break;
                    }
                }
            }
            if (null != field)
            {
                var fieldType = field.FieldType;
                var attrs = field.GetCustomAttributes(typeof(AllowOverrideAttribute), true);
                var allowOverride = (attrs != null && attrs.Length > 0);

                // Tagged strings, arrays and value-type fields are rebuilt from JSON and assigned
                // wholesale. For example, sending wspr with two entries leaves exactly two
                // workshop prices. If the conversion fails, CreateObjectFromJson returns null and
                // that null is what gets assigned.
                if (allowOverride && (fieldType == typeof(string) || fieldType.IsArray || !fieldType.IsClass))
                {
                    var val = Tweakables.CreateObjectFromJson(fieldType, value) as object;
                    field.SetValue(target, val);
                }
                else if(fieldType.IsClass)
                {
                    // Class fields, tagged or not, are updated in place when the JSON value is an
                    // object. Recursion into the existing instance keeps any fields that the JSON
                    // omits.
                    var childData = value as IDictionary<string, object>;
                    if (childData != null)
                    {
                        var childValue = field.GetValue(target);
                        Tweakables.ApplyOverrides(childValue, childData);
                    }
                    else if (fieldType != typeof(string))
                    {
                        // A class-typed field, such as an untagged array, whose JSON value is not
                        // an object cannot be merged, so it is only reported.
                        Debug.LogError(string.Format("Need special handling for {0}.{1}[{2}]", type.Name, field.Name, fieldType.Name));
                    }
                }
                else
                {
                    // Untagged value-type fields, such as the ErrorTweaks flags, end up here and
                    // are left unchanged.
                    Debug.LogError("Unhandled field type" + fieldType.Name);
                }
            }
        }
    }

    /// <summary>
    /// Converts one parsed MiniJSON value into the given type, recursing for arrays and classes.
    /// Any exception is logged and the result is null.
    /// </summary>
    private static object CreateObjectFromJson(Type type, object json)
    {
        object target = null;
        try
        {
            if (type.IsPrimitive)
            {
                // MiniJSON yields long or double for numbers, and ChangeType narrows them to the
                // field's type, so a long 500 becomes an int and a double 0.3 becomes a float.
                target = Convert.ChangeType(json, type);
            }
            else if (type.IsEnum)
            {
                try
                {
                    // Enum values are parsed from their name string, such as "CRYSTAL". A bad name
                    // is logged here and leaves the result null.
                    target = Enum.Parse(type, json.ToString());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else if (type == typeof(string))
            {
                target = json.ToString();
            }
            else if (type.IsArray)
            {
                // The JSON must be a list; anything else gives null. A new array of the list's
                // length is created through its int constructor and filled element by element.
                var jsonArray = json as List<object>;
                if (jsonArray != null)
                {
                    var objectType = type.GetElementType();
                    var array = type.GetConstructor( new Type[] { typeof(int) } ).Invoke(new object[] { (int)jsonArray.Count } ) as System.Array;
                    var count = jsonArray.Count;
                    for (int i=0; i<count; ++i)
                    {
                        var tgt = CreateObjectFromJson(objectType, (object)jsonArray[i]);
                        array.SetValue(tgt, i);
                    }
                    target = array;
                }
            }
            else if (type.IsClass)
            {
                // Classes need a parameterless constructor. The JSON keys are then applied to the
                // fresh instance, so keys left out keep their constructor and initializer
                // defaults. Without such a constructor the result is null.
                var ctor = type.GetConstructor(Type.EmptyTypes);
                if (null != ctor)
                {
                    target = ctor.Invoke(new object[0]);
                    ApplyOverrides(target, json as IDictionary<string, object>);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return target;
    }
    /// <summary>
    /// Mirror of ApplyOverrides: primitives, enums and strings are returned as they are, arrays
    /// become List&lt;object&gt;, and classes become dictionaries of their tagged fields, keyed by
    /// SerializeAs or the field name. A struct such as Color matches none of these branches and
    /// yields null.
    /// </summary>
    private static object GetOverrides(object source)
    {
        object target = null;
        var type = source.GetType();
        if (type.IsPrimitive || type.IsEnum || type == typeof(string))
        {
            target = source;
        }
        else if (type.IsArray)
        {
            var array = source as System.Array;
            var helper = new List<object>(array.Length);
            for (int i=0; i < array.Length; ++i)
            {
                helper.Add( Tweakables.GetOverrides(array.GetValue(i)) );
            }
            target = helper;
        }
        else if (type.IsClass)
        {
            var helper = new Dictionary<string, object>();

            var fields = type.GetFields();
            for (int i=0; i<fields.Length; ++i)
            {
                var attrs = fields[i].GetCustomAttributes(typeof(AllowOverrideAttribute), true);
                var allowOverride = (attrs != null && attrs.Length > 0);

                if (allowOverride)
                {
                    var key = (attrs[0] as Tweakables.AllowOverrideAttribute).SerializeAs;
                    if (string.IsNullOrEmpty(key))
                    {
                        key = fields[i].Name;
                    }
                    var value = fields[i].GetValue(source);
                    // The value is recursed into whatever its type, so a tagged array of class
                    // instances becomes a list of dictionaries using the element classes' own
                    // tags.
                    helper[key] = GetOverrides(value);
                }
            }
            target = helper;
        }
        return target;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes with MD5 and writes each of the 16 bytes as two lowercase hex digits,
    /// giving a 32-character string in the format ApplyOverrides compares against.
    /// </summary>
    private static string GetHash(string data)
    {
        var hashString = string.Empty;
        using (var md5 = MD5.Create())
        {
            var hash = md5.ComputeHash( Encoding.UTF8.GetBytes(data) );
            
            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            hashString = sb.ToString();
        }
        return hashString;
    }
}
