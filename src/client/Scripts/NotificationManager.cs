/*
 * Queues notification records in a static list. ManageNotifications turns the relogin-bonus and
 * shard-crafted entries into Android local notifications through static methods on the app's main
 * activity, then schedules full-recovery notices. Relogin entries get ids 1070, 1071… in list
 * order, and ClearAllNotifications recomputes those ids the same way to cancel them. The list
 * therefore needs the same relogin entries in the same order between scheduling and clearing.
 * Craft entries use the weapon id as their notification id, so they can be cancelled one weapon at
 * a time.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationBase
{
    public int type;
}

public class ReloginBonusNotification : NotificationBase
{
    /// <summary>
    /// Kept as text and parsed with int.Parse when scheduling, so it must hold digits by then; the
    /// constructor leaves it null.
    /// </summary>
    public string numday;
    public string message;           // 時間に合わせたメッセージを作る必要有り
    public int timeunit;             // 何秒 o 何日

    public ReloginBonusNotification()
    {
        type = (int)NotificationManager.NotifyType.RELOGIN_BONUS; 
        numday = null;
        message = null;
    }
}

public class FragmentCraftNotification : NotificationBase
{
    public string message;           // 時間に合わせたメッセージを作る必要有り
    public int weaponId;
    public int time;

    public FragmentCraftNotification()
    {
        type = (int)NotificationManager.NotifyType.SHARD_CRAFTED; 
        message = null;
    }
}

public class NotificationManager
{
    private static List<NotificationBase> _notifications = new List<NotificationBase>();
    public static List<NotificationBase> Notifications{
        get{
            return _notifications;
        }
        set{
            _notifications = value;
        }
    }

    /// <summary>
    /// AP_FULL and SOUL_FULL also serve directly as the Android notification ids for the recovery
    /// notices.
    /// </summary>
    public enum NotifyType {
        AP_FULL			= 105, //停止しているから使えないけれども作り直したら使える
        SOUL_FULL		= 106, //停止しているから使えないけれども作り直したら使える
        RELOGIN_BONUS	= 107, //報酬時間が来た時に通知
        SHARD_CRAFTED   = 108, //Shardが完成した時に通知
    }

    ///Notificationを全て処理する流れ
    ///リリース通知は行わない
    public static void ManageNotifications(){

        // Nothing is queued when the push option is off or no player is loaded. Recovery notices
        // are still handled below, under their own option flag.
        if( _notifications.Count > 0 && DataManager.user != null && DataManager.user.player != null && DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY)) {
            int cnt = 0;
            foreach (NotificationBase notification in _notifications){
                if(notification.type == (int)NotifyType.RELOGIN_BONUS) {
                    ReloginBonusNotification notice = (ReloginBonusNotification)notification;

                    // Delay in seconds. For example, numday "2" with timeunit 86400 gives 172800.
                    int interval         = int.Parse(notice.numday) * notice.timeunit;
                    int notificationTime = interval + DataManager.getUnixTime();
                    // cnt counts only relogin entries, so craft entries in between do not shift
                    // these ids.
                    int notificationId  = 1070 + cnt;
                    ++cnt;

                    CreateLocalNotification(notificationId, notificationTime, notice.message);
                }
                else if(notification.type == (int)NotifyType.SHARD_CRAFTED) {
                    FragmentCraftNotification notice = (FragmentCraftNotification)notification;
                    // time is a delay from now, turned into an absolute device Unix time here.
                    CreateLocalNotification(notice.weaponId, notice.time + DataManager.getUnixTime(), notice.message);
                }
            }
        }

        ManageRecoverNotification();
    }

    public static void ClearCraftNotification(int id)
    {
		// Drops every queued craft entry for this weapon, then cancels the scheduled notification
		// with the same id.
		_notifications.RemoveAll((notification) => {
			return notification.type == (int)NotifyType.SHARD_CRAFTED && ((FragmentCraftNotification)notification).weaponId == id;
		});
        DeleteLocalNotification(id);
    }

    /// <summary>
    /// time is an absolute device Unix time in seconds. It is converted back into a delay in
    /// milliseconds for the Java side. The title comes from the text table, and the message serves
    /// as both body and ticker.
    /// </summary>
    public static void CreateLocalNotification(int id, int time, string message)
    {
        AndroidJavaClass entryActivity = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
        AndroidJavaObject entryActivityInstance = entryActivity.GetStatic<AndroidJavaObject>("instance");

        string header = Text.Get("AppInit_1190");
        string body = message;
        string ticker = message;
        int targetTime = time;

        int unixTime = DataManager.getUnixTime();
        // The cast happens before multiplying by 1000, so delays beyond about 24.8 days (2,147,483
        // s) do not overflow int. For example, time = now + 600 gives 600000 ms.
        long triggerAtMillis = (long)(targetTime - unixTime) * 1000;

        entryActivityInstance.CallStatic<int>("localPushNotification", header, body, ticker, triggerAtMillis, id);
    }

    public static void DeleteLocalNotification(int id)
    {
        AndroidJavaClass entryActivity = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
        AndroidJavaObject entryActivityInstance = entryActivity.GetStatic<AndroidJavaObject>("instance");
        
        entryActivityInstance.CallStatic<int>("cancelLocalPushNotification", id);
    }

    private static void ClearRecoverNotification()
    {
        AndroidJavaClass entryActivity = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
        AndroidJavaObject entryActivityInstance = entryActivity.GetStatic<AndroidJavaObject>("instance");
        entryActivityInstance.CallStatic<int>("cancelLocalPushNotification", (int) NotifyType.AP_FULL);
        entryActivityInstance.CallStatic<int>("cancelLocalPushNotification", (int) NotifyType.SOUL_FULL);
    }

    public static void ClearAllNotifications()
    {
        AndroidJavaClass entryActivity = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
        AndroidJavaObject entryActivityInstance = entryActivity.GetStatic<AndroidJavaObject>("instance");
        // Cancels the fixed ids 105, 106 and 107 first, then every 1070+n id derived from the
        // current list.
        entryActivityInstance.CallStatic<int>("cancelLocalPushNotification", (int)NotifyType.AP_FULL);
        entryActivityInstance.CallStatic<int>("cancelLocalPushNotification", (int)NotifyType.SOUL_FULL);

        entryActivityInstance.CallStatic<int>("cancelLocalPushNotification", (int)NotifyType.RELOGIN_BONUS);

        if( _notifications.Count > 0 ) {
            int cnt = 0;
            foreach (NotificationBase notification in _notifications){
                if(notification.type == (int)NotifyType.RELOGIN_BONUS) {
                    int notificationId  = 1070 + cnt;
                    ++cnt;
                    entryActivityInstance.CallStatic<int>("cancelLocalPushNotification", notificationId);
                }
            }
        }
    }

    /// <summary>
    /// Refill times are compared against server time. A refill time in the past means nothing is
    /// scheduled.
    /// </summary>
    private static void ManageRecoverNotification()
    {
        if (DataManager.user != null && DataManager.user.player != null  ) {
            int now = DataManager.getServerTime();

            if( DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER)) {

                int apFillTime = DataManager.user.player.stmRefillTime;
                if (apFillTime > now) {
                    SetRecoverNotification(apFillTime, NotifyType.AP_FULL);
                }

                if (DataManager.gameinfo.raid != null) {
                    int bpFillTime = DataManager.user.player.pwrRefillTime;
                    // The raid notice is scheduled only if the refill lands before the raid
                    // closes.
                    if (bpFillTime > now && bpFillTime < DataManager.gameinfo.raid.close) {
                        SetRecoverNotification(bpFillTime, NotifyType.SOUL_FULL);
                    }
                }
            }
        }
    }


    private static void SetRecoverNotification(int refillTime, NotifyType mode)
    {

        string message = (mode == NotifyType.AP_FULL) ? Text.Get("AppInit_1188") : Text.Get("AppInit_1189");
        // Converts from server time to device time through a relative offset, so a skewed device
        // clock does not move the moment it fires. For example, refill at 5000 with server now
        // 4400 gives 600 s; device time 10000 gives 10600, which CreateLocalNotification turns
        // into 600000 ms.
        int secondsToRefill = refillTime - DataManager.getServerTime();
        int time            = secondsToRefill + DataManager.getUnixTime();
        CreateLocalNotification((int)mode, time, message);
    }
}
