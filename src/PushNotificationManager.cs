using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel.Realm;

public class PushNotificationManager : ELNERO_MonoBehaviour
{
    private class NotificationReference
    {
        public NotificationType     type;

        public RealmItemTemplate    template;
        public BuildingTemplate     bldg;
        public UnitTemplate         unit;
        public SpellTemplate        spell;
        public ResearchTemplate     researchItem;
        public int                  level;
        public ResourceCurrency     resourceType;

        public int                  notificationId;

        public static NotificationReference CreateForBuildingCompletion( BuildingTemplate bldg )
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.BuildingComplete;
            nr.template = bldg;
            nr.bldg = bldg;
            return nr;
        }

        public static NotificationReference CreateForBuildingUpgrade( BuildingTemplate bldg, int level )
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.BuildingUpgrade;
            nr.template = bldg;
            nr.bldg = bldg;
            nr.level = level;
            return nr;
        }

        public static NotificationReference CreateForUnitUpgrade( UnitTemplate unit, ResearchTemplate researchItem )
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.UnitUpgrade;
            nr.template = unit;
            nr.unit = unit;
            nr.researchItem = researchItem;
            return nr;
        }

        public static NotificationReference CreateForSpellUpgrade( SpellTemplate spell, ResearchTemplate researchItem )
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.SpellUpgrade;
            nr.template = spell;
            nr.spell = spell;
            nr.researchItem = researchItem;
            return nr;
        }

        public static NotificationReference CreateForBarracksFill()
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.BarracksComplete;
            return nr;
        }

        public static NotificationReference CreateForDailyBonus()
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.DailyBonus;
            return nr;
        }

        public static NotificationReference CreateForMineFull( ResourceCurrency type )
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.MineFull;
            nr.resourceType = type;
            return nr;
        }

        public static NotificationReference CreateForShieldExpiry()
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.ShieldExpiry;
            return nr;
        }

        public static NotificationReference CreateForStartBuildingSpells()
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.StartBuildSpells;
            return nr;
        }

        public static NotificationReference CreateForAcademyBuildReminder()
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.StartBuildAcademy;
            return nr;
        }


        public static NotificationReference CreateForTrainHallBuildReminder()
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.StartBuildTrainHall;
            return nr;
        }

        public static NotificationReference CreateForNewUnitAvailableReminder( BuildingTemplate bldg, int upgradeLevel )
        {
            NotificationReference nr = new NotificationReference();
            nr.type = NotificationType.NewUnitsAvailable;
            nr.level = upgradeLevel;
            nr.bldg = bldg;
            return nr;
        }
    }

    private enum NotificationType
    {
        BuildingUpgrade,
        BuildingComplete,
        UnitUpgrade,
        SpellUpgrade,
        BarracksComplete,
        MineFull,
        DailyBonus,
        ShieldExpiry,
        ShieldExpired,
        StartBuildSpells,
        StartBuildTrainHall,
        StartBuildAcademy,
        NewUnitsAvailable,
    }

    // Notifications with a duration less than this will not be scheduled
    public const int                            MIN_LOCAL_PN_TIME_SEC       = 900;
    private const int                           HOURS_TO_SECONDS            = 3600;

    private const string                        NOTIFICATION_ICON_SML       = "notification_icon_small";
    private const string                        NOTIFICATION_ICON_LRG       = "notification_icon";

    private static PushNotificationManager      instance;

    private IList< NotificationReference >      notifications               = new ELNERO_List< NotificationReference >();
    private List<int>                           androidNotificationIds;

    public static PushNotificationManager Instance
    {
        get
        {
            if ( instance == null )
            {
                GameObject go = new GameObject( "_PushNotificationManager" );
                DontDestroyOnLoad( go );

                instance = go.AddComponent< PushNotificationManager >();
            }

            return instance;
        }
    }

    public static bool Exists()
    {
        return ( instance != null );
    }

    public void Init()
    {
        debugLoggingEnabled = true;

        Prime31.EtceteraAndroid.cancelAllNotifications();
        StartCoroutine( RegisterForPushNotifications() );

        androidNotificationIds = GameData.PlayerPrefsKeys.GetIntListWithDefault("notificationIdList", new List<int>());

        if (androidNotificationIds != null)  // persisted list, kill all persisted androidNotificationIds
        {
            for (int i = 0; i < androidNotificationIds.Count; i++)
            {
                Prime31.EtceteraAndroid.cancelNotification(androidNotificationIds[i]);
            }
            androidNotificationIds.Clear();
        }
        else
        {
            androidNotificationIds = new List<int>();
        }


        ScheduleGameReminderNotifications();

        Dispatcher.Subscribe< BuildingConstructionCompleteEventArgs >( OnBuildingComplete );
        Dispatcher.Subscribe< BuildingUpgradedEventArgs >( OnBuildingUpgrade );
        Dispatcher.Subscribe< UnitUpgradedEventArgs >( OnUnitUpgrade );
        Dispatcher.Subscribe< SpellUpgradedEventArgs >( OnSpellUpgrade );
    }

    private void pushRegistrationSuccessful(string token)
    {
    }

    private void pushRegistrationFailure(string err)
    {
    }

    private IEnumerator RegisterForPushNotifications()
    {
        bool error = false;
        bool done = false;
        string token = string.Empty;


        Prime31.GoogleCloudMessagingManager.registrationSucceededEvent     += (string id) => {
            Debug.Log("Push Notification registration successful " + id);
            token = id;
            done = true;
        };
        Prime31.GoogleCloudMessagingManager.registrationFailedEvent        += (string e) => {
            Debug.Log("Push Notification registration failed " + e);
            error = true;
            done = true;
        };

        Prime31.GoogleCloudMessaging.register( "YOUR_GCM_SENDER_ID" );

        // Wait until the registration process completes
        while ( done == false )
        {
            yield return null;
        }

        if ( error == false )
        {
#if UNITY_ANDROID
            using( RegisterPushTokenRequest request = new RegisterPushTokenRequest( token ) )
            {
                request.SendToServer();

                while ( request.IsComplete == false )
                {
                    yield return null;
                }

                bool success = request.response != null && request.response.success;

                if ( success == true )
                {
                    Debug.Log( "Device token " + token + " successfully registered with game server" );
                    Prime31.GoogleCloudMessaging.checkForNotifications();
                }
                else
                {
                    Debug.Log( "Failed to register Device token: " + request.GetErrorMessage() );
                }
            }
#endif
        }
    }

    public void OnDisable()
    {
        Dispatcher.Unsubscribe< BuildingConstructionCompleteEventArgs >( OnBuildingComplete );
        Dispatcher.Unsubscribe< BuildingUpgradedEventArgs >( OnBuildingUpgrade );
        Dispatcher.Unsubscribe< UnitUpgradedEventArgs >( OnUnitUpgrade );
        Dispatcher.Unsubscribe< SpellUpgradedEventArgs >( OnSpellUpgrade );
    }

    private void ClearMatchingNotifications( NotificationType[] types )
    {
        for ( int i = notifications.Count - 1; i >= 0; --i )
        {
            NotificationReference reference = notifications[ i ];

            bool typeMatched = false;

            for ( int n = 0; (typeMatched == false) && n < types.Length; ++n )
            {
                if ( types[ n ] == reference.type )
                {
                    typeMatched = true;
                }
            }

            if ( typeMatched == true )
            {
                notifications.RemoveAt( i );
                Prime31.EtceteraAndroid.cancelNotification(reference.notificationId);
                androidNotificationIds.Remove(reference.notificationId);
            }
        }
    }

    private void OnBuildingComplete( object sender, BuildingConstructionCompleteEventArgs ev )
    {
        for ( int i = notifications.Count - 1; i >= 0; --i )
        {
            NotificationReference reference = notifications[ i ];

            if ( reference.type == NotificationType.BuildingComplete )
            {
                if ( reference.bldg.id.Equals( ev.bldg.templateId ) == true )
                {
                    debug( "Found notication " + reference.type.ToString() );
                    notifications.RemoveAt( i );
                    Prime31.EtceteraAndroid.cancelNotification(reference.notificationId);
                    androidNotificationIds.Remove(reference.notificationId);
                }
            }
            else if ( (reference.type == NotificationType.StartBuildAcademy) || (reference.type == NotificationType.StartBuildTrainHall ) )
            {
                if ( ev.bldg.template.HasTag( "stronghold" ) == true )
                {
                    debug( "Found notication " + reference.type.ToString() );
                    notifications.RemoveAt( i );
                    Prime31.EtceteraAndroid.cancelNotification(reference.notificationId);
                    androidNotificationIds.Remove(reference.notificationId);
                }
            }
        }
    }

    private void OnBuildingUpgrade( object sender, BuildingUpgradedEventArgs ev )
    {
        for ( int i = notifications.Count - 1; i >= 0; --i )
        {
            NotificationReference reference = notifications[ i ];

            if ( reference.type == NotificationType.BuildingUpgrade )
            {
                if ( (reference.bldg.id.Equals( ev.template.id ) == true) && (ev.newLevel == reference.level) )
                {
                    debug( "Found notication " + reference.type.ToString() );
                    notifications.RemoveAt( i );
                    Prime31.EtceteraAndroid.cancelNotification(reference.notificationId);
                    androidNotificationIds.Remove(reference.notificationId);
                }
            }
            else if ( reference.type == NotificationType.NewUnitsAvailable )
            {
                if ( (reference.bldg.id.Equals( ev.template.id ) == true) && (ev.newLevel == reference.level) )
                {
                    debug( "Found notication " + reference.type.ToString() );
                    notifications.RemoveAt( i );
                    Prime31.EtceteraAndroid.cancelNotification(reference.notificationId);
                    androidNotificationIds.Remove(reference.notificationId);
                }
            }
        }
    }

    private void OnUnitUpgrade( object sender, UnitUpgradedEventArgs ev )
    {
        for ( int i = notifications.Count - 1; i >= 0; --i )
        {
            NotificationReference reference = notifications[ i ];

            if ( (reference.type == NotificationType.UnitUpgrade) && (reference.unit != null) && (reference.unit.id.Equals( ev.template.id ) == true) )
            {
                notifications.RemoveAt( i );
                Prime31.EtceteraAndroid.cancelNotification(reference.notificationId);
                androidNotificationIds.Remove(reference.notificationId);
            }
        }
    }

    private void OnSpellUpgrade( object sender, SpellUpgradedEventArgs ev )
    {
        for ( int i = notifications.Count - 1; i >= 0; --i )
        {
            NotificationReference reference = notifications[ i ];

            if ( (reference.type == NotificationType.SpellUpgrade) && (reference.spell.id.Equals( ev.template.id ) == true) )
            {
                debug( "Found notication " + reference.type.ToString() );
                notifications.RemoveAt( i );
                Prime31.EtceteraAndroid.cancelNotification(reference.notificationId);
                androidNotificationIds.Remove(reference.notificationId);
            }
        }
    }

    public void ScheduleGameReminderNotifications()
    {
        const int dayInSeconds = 60 * 60 * 24;

        {
            string msg = LanguageManager.TryAndGetLocString( "pn.reminder.24h.msg", null );
            string action = LanguageManager.TryAndGetLocString( "pn.reminder.button", null );

            ScheduleNotification( dayInSeconds, msg, action );
        }
        {
            string msg = LanguageManager.TryAndGetLocString( "pn.reminder.48h.msg", null );
            string action = LanguageManager.TryAndGetLocString( "pn.reminder.button", null );

            ScheduleNotification( (int)(dayInSeconds * 2f), msg, action );
        }
        {
            string msg = LanguageManager.TryAndGetLocString( "pn.reminder.72h.msg", null );
            string action = LanguageManager.TryAndGetLocString( "pn.reminder.button", null );

            ScheduleNotification( (int)(dayInSeconds * 3f), msg, action );
        }
    }

    public void ScheduleBuildingUpgradeNotification( BuildingTemplate bldg, int level )
    {
        if ( bldg == null )
        {
            return;
        }
        if ( (level < 2) || (level > bldg.MaxLevel) )
        {
            return;
        }
        int upgradeTimeSeconds = bldg.GetAttrsByLevel( level ).upgradeTime;

        if ( upgradeTimeSeconds < MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        NotificationReference reference = NotificationReference.CreateForBuildingUpgrade( bldg, level );
        string msg = string.Format( LanguageManager.TryAndGetLocString( "pn.bldgupgrade.msg", null ), bldg.name, level );
        string action = LanguageManager.TryAndGetLocString( "pn.bldgupgrade.button", null );
        ScheduleNotification( upgradeTimeSeconds, msg, action, reference );

        // If this is the stronghold, check academy/training hall levels and schedule them
        if ( bldg.HasTag( "stronghold" ) == true )
        {
            // Academy
            {
                BuildingTemplate academy = ResourceManager.Instance.TemplateDatabase.LookupBuilding(bldg.faction, "academy");
                if ( academy != null )
                {
                    int srongholdLevelRequired = academy.GetAttrsByLevel( 1 ).requirements.strongholdLevel;

                    if ( level == srongholdLevelRequired )
                    {
                        msg = LanguageManager.TryAndGetLocString( "pn.academy.reminder." + bldg.faction.ToString() + ".msg", null );
                        action = LanguageManager.TryAndGetLocString( "pn.academy.reminder.button", null );
                        reference = NotificationReference.CreateForAcademyBuildReminder();

                        ScheduleNotification( upgradeTimeSeconds + 300 /*5m*/, msg, action, reference );
                    }
                }
            }
            // Training Hall
            {
                BuildingTemplate trainHall = ResourceManager.Instance.TemplateDatabase.LookupBuilding(bldg.faction, "training_center");
                if ( trainHall != null )
                {
                    int srongholdLevelRequired = trainHall.GetAttrsByLevel( 1 ).requirements.strongholdLevel;

                    if ( level == srongholdLevelRequired )
                    {
                        msg = LanguageManager.TryAndGetLocString( "pn.trainhall.reminder." + bldg.faction.ToString() + ".msg", null );
                        action = LanguageManager.TryAndGetLocString( "pn.trainhall.reminder.button", null );
                        reference = NotificationReference.CreateForTrainHallBuildReminder();

                        ScheduleNotification( upgradeTimeSeconds + 600 /*10m*/, msg, action, reference );
                    }
                }
            }
        }
        // If this is a barracks, check for new units
        else if ( bldg.HasTag( "barracks" ) == true )
        {
            msg = LanguageManager.TryAndGetLocString( "pn.newunits.reminder." + bldg.faction.ToString() + "." + level + ".msg", null );
            action = LanguageManager.TryAndGetLocString( "pn.newunits.reminder.button", null );
            reference = NotificationReference.CreateForNewUnitAvailableReminder( bldg, level );

            bool foundReference = false;
            for ( int i = 0; i < notifications.Count; ++i )
            {
                if ( (notifications[ i ].type == reference.type) && (notifications[ i ].bldg.id.Equals( reference.bldg.id ) == true) && (notifications[ i ].level == reference.level) )
                {
                    foundReference = true;
                }
            }

            if ( foundReference == false )
            {
                ScheduleNotification( upgradeTimeSeconds + 300 /*5m*/, msg, action, reference );
            }
        }   // if ( bldg.HasTag( "barracks" ) == true )
    }

    public void ScheduleBuildingCompletionNotification( BuildingTemplate bldg )
    {
        if ( bldg == null )
        {
            return;
        }
        int buildTimeSeconds = bldg.BuildTime;

        if ( buildTimeSeconds < MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        NotificationReference reference = NotificationReference.CreateForBuildingCompletion( bldg );
        string msg = string.Format( LanguageManager.TryAndGetLocString( "pn.bldgcomplete.msg", null ), bldg.name );
        string action = LanguageManager.TryAndGetLocString( "pn.bldgcomplete.button", null );
        ScheduleNotification( buildTimeSeconds, msg, action, reference );

        // If this is the academy, schedule for building spells
        if ( bldg.HasTag( "academy" ) == true )
        {
            msg = LanguageManager.TryAndGetLocString( "pn.buildspells." + bldg.faction.ToString() + ".msg", null );
            action = LanguageManager.TryAndGetLocString( "pn.buildspells.button", null );
            reference = NotificationReference.CreateForStartBuildingSpells();
            ScheduleNotification( buildTimeSeconds + 300 /*5m*/, msg, action, reference );
        }
    }

    private void ScheduleShieldExpiryNotification( int shieldExpirySecondsFromNow, bool postExpired )
    {
        if ( shieldExpirySecondsFromNow <= MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        string msg = string.Empty;
        string action = string.Empty;

        if ( postExpired == true )
        {
            msg = LanguageManager.TryAndGetLocString( "pn.shieldpastexpired.msg", null );
            action = LanguageManager.TryAndGetLocString( "pn.shieldpastexpired.button", null );
        }
        else
        {
            msg = LanguageManager.TryAndGetLocString( "pn.shieldexpiry.msg", null );
            action = LanguageManager.TryAndGetLocString( "pn.shieldexpiry.button", null );
        }

        NotificationReference reference = NotificationReference.CreateForShieldExpiry();
        ScheduleNotification( shieldExpirySecondsFromNow, msg, action, reference );
    }

    public void ScheduleMineFillNotification( int timeFullSecondsFromNow, ResourceCurrency mineType )
    {
        if ( timeFullSecondsFromNow < MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        string resourceStr = LanguageManager.TryAndGetResourceString( mineType );
        string msg = string.Format( LanguageManager.TryAndGetLocString( "pn.minefull.msg", null ), resourceStr.ToLower() );
        string action = string.Format( LanguageManager.TryAndGetLocString( "pn.minefull.button", null ), resourceStr );

        NotificationReference reference = NotificationReference.CreateForMineFull( mineType );
        ScheduleNotification( timeFullSecondsFromNow, msg, action, reference );
    }

    private void ScheduleBarracksCompleteTrainingNotification( int timeSecondsFromNow )
    {
        if ( timeSecondsFromNow < MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        string msg = string.Format( LanguageManager.TryAndGetLocString( "pn.barrackscomplete.msg", null ) );
        string action = LanguageManager.TryAndGetLocString( "pn.barrackscomplete.button", null );

        NotificationReference reference = NotificationReference.CreateForBarracksFill();
        ScheduleNotification( timeSecondsFromNow, msg, action, reference );
    }

    public void ScheduleUnitUpgradeNotification( UnitTemplate unit, ResearchTemplate researchItem )
    {
        if ( unit == null )
        {
            return;
        }
        if ( researchItem == null )
        {
            return;
        }
        if ( researchItem.researchTime < MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        NotificationReference reference = NotificationReference.CreateForUnitUpgrade( unit, researchItem );
        string msg = string.Format( LanguageManager.TryAndGetLocString( "pn.unitupgrade.msg", null ), unit.name );
        string action = LanguageManager.TryAndGetLocString( "pn.unitupgrade.button", null );
        ScheduleNotification( researchItem.researchTime, msg, action, reference );
    }

    public void ScheduleSpellUpgradeNotification( SpellTemplate spell, ResearchTemplate researchItem )
    {
        if ( spell == null )
        {
            return;
        }
        if ( researchItem == null )
        {
            return;
        }
        if ( researchItem.researchTime < MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        NotificationReference reference = NotificationReference.CreateForSpellUpgrade( spell, researchItem );
        string msg = string.Format( LanguageManager.TryAndGetLocString( "pn.unitupgrade.msg", null ), spell.name );
        string action = LanguageManager.TryAndGetLocString( "pn.unitupgrade.button", null );
        ScheduleNotification( researchItem.researchTime, msg, action, reference );
    }

    private void ScheduleDailyBonusNotification( int secondsFromNow )
    {
        if ( secondsFromNow <= MIN_LOCAL_PN_TIME_SEC )
        {
            return;
        }

        string msg = LanguageManager.TryAndGetLocString( "pn.dailybonus.msg", null );
        string action = LanguageManager.TryAndGetLocString( "pn.dailybonus.button", null );

        NotificationReference reference = NotificationReference.CreateForDailyBonus();
        ScheduleNotification( secondsFromNow, msg, action, reference );
    }

    private void ScheduleNotification( int seconds, string msg, string action, NotificationReference reference = null )
    {
        int pnNotificationId = -1;
        pnNotificationId = Prime31.EtceteraAndroid.scheduleNotification( seconds, msg, action, msg, msg, NOTIFICATION_ICON_SML, NOTIFICATION_ICON_LRG, -1 );
        androidNotificationIds.Add(pnNotificationId);

        if ( reference != null )
        {
            reference.notificationId = pnNotificationId;
            notifications.Add( reference );
        }
    }

    private void OnApplicationPause( bool pausedOrExited )
    {
        if ( pausedOrExited == true )
        {
            if ( BaseBuildingManager.Exists() && ( BaseBuildingManager.Instance.trainer != null ) )
            {
                // Firing off notifications when pausing the application

                // Check if there are any barracks training
                BuildQueue longestQueue = BaseBuildingManager.Instance.trainer.GetLongestBuildQueue( false );

                if ( longestQueue != null )
                {
                    ScheduleBarracksCompleteTrainingNotification( longestQueue.TotalRemainingTime );
                }

                // Check if there are any resource collectors and find the longest one
                IList< Collector > collectors = BaseBuildingManager.Instance.resources.AllCollectors;

                int maxTimeToCollect = -1; // In seconds
                ResourceCurrency maxResource = ResourceCurrency.UNDEFINED;

                for ( int i = 0; i < collectors.Count; ++i )
                {
                    int timeToCollect = collectors[ i ].SecondsUntilFull();

                    if ( (timeToCollect > 0) && (timeToCollect > maxTimeToCollect) )
                    {
                        maxTimeToCollect = timeToCollect;
                        maxResource = collectors[ i ].Resource;
                    }
                }

                if ( maxTimeToCollect > 0 )
                {
                    ScheduleMineFillNotification( maxTimeToCollect, maxResource );
                }
            }

            // Notification reminders if shield will be running out while player is away
            if ( PlayerDataManager.Exists() == true )
            {
                GarleVel.Realm.Realm currentRealm = PlayerDataManager.Instance.GetActiveRealm();
                if ( (currentRealm != null) && ( currentRealm.data != null ) && ( currentRealm.data.shieldExpiry > DateTime.UtcNow ) )
                {
                    // remaining time for shield 
                    TimeSpan timeLeftForShield = currentRealm.data.shieldExpiry - DateTime.UtcNow;

                    int shieldExpirySecondsFromNow = (int)Math.Floor( timeLeftForShield.TotalSeconds );

                    // Notification is schedule to arrive at same time as shield expires
                    ScheduleShieldExpiryNotification( shieldExpirySecondsFromNow, true );

                    shieldExpirySecondsFromNow = shieldExpirySecondsFromNow - 5 * 60 /*5m*/;

                    // Notification is schedule to arrive 5 mins before shield expires
                    if ( (shieldExpirySecondsFromNow) > 0 )
                    {
                        ScheduleShieldExpiryNotification( shieldExpirySecondsFromNow, false );
                    }
                }
            }

            // Daily bonus
            if ( DailyBonusManager.Exists() == true )
            {
                long nextClaimTicks = DailyBonusManager.Instance.GetNextClaimTimeTicks();

                if ( nextClaimTicks > 0 )
                {
                    long ticksFromNow = nextClaimTicks - DateTime.UtcNow.Ticks;

                    if ( ticksFromNow > 0 )
                    {
                        int dailyBonusSecondsFromNow = (int)Math.Floor( TimeSpan.FromTicks( ticksFromNow ).TotalSeconds );
                        ScheduleDailyBonusNotification( dailyBonusSecondsFromNow );
                    }
                }
            }

            if (androidNotificationIds != null)
            {
                GameData.PlayerPrefsKeys.StoreIntList ("notificationIdList", androidNotificationIds);
            }
        }
        else if (pausedOrExited == false)
        {
            NotificationType[] typeRemoveArr = new NotificationType[] { NotificationType.MineFull, NotificationType.DailyBonus, NotificationType.BarracksComplete, NotificationType.ShieldExpiry, NotificationType.ShieldExpired }; // Would be stupid if the app was running and a push notification trigger for these
            ClearMatchingNotifications(typeRemoveArr);
        }
    }
}
