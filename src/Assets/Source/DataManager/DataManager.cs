/*
 * Keeps one static DataManager instance that owns every data-access object, the device UUID and
 * the offset between the device and server clocks, and exposes them through static properties.
 * CreateInstance must run first, because every property and method that reads _inst throws
 * NullReferenceException before it. ClearProgress resets user, map, battle, quest, raid, cover and
 * mission progress together. The time helpers convert between Unix seconds, server time and
 * display strings.
 */
using UnityEngine;
using System;

using MiniJSON;
using Ionic.Zlib;


public class DataManager : ScriptableObject
{
	// インスタンス
	private static DataManager	_inst = null;
	/// <summary>
	/// Holds the DataAccessor component and is marked DontDestroyOnLoad, so it outlives scene
	/// changes.
	/// </summary>
	private static GameObject	_accessorObj = null;

	public static readonly DateTime unixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

	// システム管理用
	private DataAccessor	_accessorInst = null;
	private daSession		_session = null;					// セッション情報アクセス用
	private daConfig		_config = null;						// 初期設定情報アクセス用
	private daUser			_user = null;						// ユーザ情報アクセス用
	private daFile			_file = null;						// ファイル情報アクセス用
	private daBattle		_battle = null;						// バトル情報アクセス用
	private daCharacter		_chara = null;						// キャラクタ関連情報アクセス用
	private daWeapon		_weapon = null;						// 武器付加素材関連情報アクセス用
	private daItem			_item = null;						// アイテムデータアクセス用
	private daSkill			_skill = null;						// スキルデータアクセス用
	private daEpisode		_episode = null;					// エピソード情報アクセス用
	private daMap			_map = null;						// マップ情報アクセス用
	private daQuest			_quest = null;						// クエスト情報アクセス用
	private daRaid			_raid = null;						// レイド情報アクセス用
	private daCover			_cover = null;						// 降臨情報アクセス用
	private daGameInfo		_gameinfo = null;					// ゲームインフォアクセス用
	private daShopItem		_shop = null;						// ショップアイテムインフォ
	private daBookMaster	_booklist = null;					// 書物リストアクセス用
	private daCharaMotion	_motionlist = null;					// モーションリストアクセス用
	private daMission		_missionlist = null;				// ミッションリストアクセス用
	private daBattleInfo	_battleinfo = null;					// バトル情報(Player)アクセス用
	private daVarious		_various = null;					// 雑多なデータ取得用
	private FileConfig		_fileConfig = null;					// サーバへの接続文字列用
	private daDailyLogin	_dailyLogin = null;					// ログインボーナスアクセス用
	private daBattleBossParameter _bossParameter = null;		// バトルボスパラメーターアクセス用
	private daSale			_sale = null;						// セール情報アクセス用
	/// <summary>
	/// Device Unix time minus server Unix time in seconds, set by setServerTime and zero until
	/// then.
	/// </summary>
	private int				_serverTimeDiff = 0;				// サーバと端末の誤差時間

	/// <summary>
	/// pvp情報を取り扱う
	/// </summary>
	private daPVP _pvpInfo;
	public static daPVP pvpInfo
	{
		get { return _inst._pvpInfo; }
		set { _inst._pvpInfo = value; }
	}
	/// <summary>
	/// pvpバトル情報を取り扱う
	/// </summary>
	private daPVPBattle _pvpBattle;
	public static daPVPBattle pvpBattle
	{
		get { return _inst._pvpBattle; }
		set { _inst._pvpBattle = value; }
	}

	/// <summary>
	/// 祈り情報を取りあつかう
	/// </summary>
	private daCraftingInfo _craftingInfo;
	public static daCraftingInfo craftingInfo
	{
		get { return _inst._craftingInfo; }
		set { _inst._craftingInfo = value; }
	}

	/// <summary>
	/// 武闘会情報を取りあつかう
	/// </summary>
	private daArena _arenaInfo;

	public static daArena arenaInfo
	{
		get { return _inst._arenaInfo; }
		set { _inst._arenaInfo = value; }
	}

	/// <summary>
	/// VIP情報を取りあつかう
	/// </summary>
	private daVIPInfo _vipInfo;

	public static daVIPInfo vipInfo
	{
		get { return _inst._vipInfo; }
		set { _inst._vipInfo = value; }
	}

	/// <summary>
	/// 限定販売情報を取り扱う
	/// </summary>
	private LimitedDealCondition[] _limitedDealConditions;

	/// <summary>
	/// If unset, it is created on first read with six empty LimitedDealCondition entries;
	/// CreateInstance fills it the same way, so a null assigned through the setter is replaced on
	/// the next read.
	/// </summary>
	public static LimitedDealCondition[] limitedDealConditions {
		get { 
			if(_inst._limitedDealConditions == null)
			{
				_inst._limitedDealConditions = new LimitedDealCondition[6];
				for(int i = 0; i < 6; i++)
				{
					_inst._limitedDealConditions[i] = new LimitedDealCondition();
				}
			}

			return _inst._limitedDealConditions; }
		set { _inst._limitedDealConditions = value; }
	}
	private FBInviteInfo _fbInviteInfo;
	public static FBInviteInfo fbInviteInfo
	{
		get { return _inst._fbInviteInfo; }
		set { _inst._fbInviteInfo = value; }
	}
	// 各管理クラスへのアクセサ
	public static DataAccessor	accessor { get { return _inst._accessorInst; } }
	public static daConfig		config { get { return _inst._config; } }
	public static daUser		user { get { return _inst._user; } }
	public static daFile		file { get { return _inst._file; } }
	public static daSession		session { get { return _inst._session; } }
	public static daBattle		battle { get { return _inst._battle; } }
	public static daGameInfo	gameinfo { get { return _inst._gameinfo; } }
	public static daCharacter	chara { get { return _inst._chara; } }
	public static daWeapon		weapon { get { return _inst._weapon; } }
	public static daSkill		skill { get { return _inst._skill; } }
	public static daMap			map { get { return _inst._map; } }
	public static daEpisode		episode { get { return _inst._episode; } }
	public static daQuest		quest { get { return _inst._quest; } }
	public static daItem		item { get { return _inst._item; } }
	public static daRaid		raid { get { return _inst._raid; } }
	public static daCover		cover { get { return _inst._cover; } }
	public static daShopItem	shop { get { return _inst._shop; } }
	public static daBookMaster	booklist { get { return _inst._booklist; } }
	public static daDailyLogin	dailylogin { get { return _inst._dailyLogin; } }
	public static daCharaMotion	motionlist { get { return _inst._motionlist; } }
	public static daMission		missionlist { get { return _inst._missionlist; } }
	public static daBattleInfo	battleinfo { get { return _inst._battleinfo; } }
	public static daVarious		various { get { return _inst._various; } }
	public static daSale		sale { get { return _inst._sale; } }
	public static FileConfig	fileConfig { get { return _inst._fileConfig; } }
	public static daBattleBossParameter bossparameter { get { return _inst._bossParameter; } }

	// 消費AP/BP
	public static int	gp_battlecontinue = 10;
	public static int	gp_recoverap = 10;
	public static int	gp_recoverbp = 10;
	public static int	gp_cardextend = 10;
	public static int	gp_gachaone = 10;
	public static int	gp_gachaten = 10;

	// UUID
	private static string	UUID = null;
	private static bool		EnableUUID = false;

	/// <summary>
	/// マスターのバージョンが一致するか調べる
	/// </summary>
	public static bool MasterDataVersionValid
	{
		// True only when game info carries a version block and all ten master tables match the
		// versions stored locally; a table never stored reads as 0.
		get {
			bool ret =
				gameinfo.version != null &&
				gameinfo.version.charainfo   == GetLocalMasterVersion( "charainfo" )   &&
				gameinfo.version.weaponlist  == GetLocalMasterVersion( "weaponlist" )  &&
				gameinfo.version.skilllist   == GetLocalMasterVersion( "skilllist" )   &&
				gameinfo.version.episodeinfo == GetLocalMasterVersion( "episodeinfo" ) &&
				gameinfo.version.questdigest == GetLocalMasterVersion( "questdigest" ) &&
				gameinfo.version.itemlist    == GetLocalMasterVersion( "itemlist" )    &&
				gameinfo.version.booklist    == GetLocalMasterVersion( "booklist" )    &&
				gameinfo.version.motionlist  == GetLocalMasterVersion( "motionlist" )  &&
				gameinfo.version.missionlist == GetLocalMasterVersion( "missionlist" ) &&
				gameinfo.version.worldinfo   == GetLocalMasterVersion( "worldinfo" );
			
			return ret;
		}
	}

	public static int GetLocalMasterVersion( string key )
	{
		// Stored in PlayerPrefs under "MST" followed by the table key, for example "MSTcharainfo".
		return PlayerPrefs.GetInt( "MST" + key, 0 );
	}

	public static void SetLocalMasterVersion( string key, int version )
	{
		PlayerPrefs.SetInt( "MST" + key, version );
	}

	/// <summary>
	/// Asks the native layer for the UUID without forcing a new one. On failure it shows an error
	/// window whose close callback calls InitUUID again, so it keeps retrying until a UUID arrives.
	/// EnableUUID stays false until the callback succeeds.
	/// </summary>
	public static void InitUUID()
	{
		EnableUUID = false;
		NativePlugin.GetUUID( false, ( bool result, string ret_id ) =>
		{
			if( result ) {
				UUID = ret_id;
				EnableUUID = result;
			} else {
				string mes;
				if( ret_id == "MAINTENANCE" ) {
					mes = Text.Get( "DataManager_1196" );
				} else {
					mes = Text.Get( "DataManager_1197" );
				}
				SequenceManager.SetErrorWindow(
					( bool res ) => {
						InitUUID();
					},
					mes, Text.Get( "PanelHelperSelect_711" ),
					null );
			}
		} );
	}
	// UUIDの再取得
	public static void IssueUUID()
	{
		EnableUUID = false;
		// Forces a new UUID; unlike InitUUID, a failure is stored as it comes, leaving EnableUUID
		// false with no retry.
		NativePlugin.GetUUID( true, ( bool result, string ret_id ) =>
		{
			UUID = ret_id;
			EnableUUID = result;
		} );
	}
	public static string GetUUID()
	{
		return UUID;
	}
	public static bool IsEnableUUID()
	{
		return EnableUUID;
	}

	// インスタンスの生成
	public static void CreateInstance()
	{
		// Uses the UnityEngine.Object bool conversion, so a second call does nothing while the
		// instance is alive.
		if( _inst ) return;
		_inst = ScriptableObject.CreateInstance( "DataManager" ) as DataManager;
		// FileConfig and the UUID request start before the data objects; the daBattle constructor
		// below reads helper.data3 from disk.
		_inst._fileConfig = new FileConfig( "server.ini" );

		InitUUID();

		_inst._session = new daSession();
		_inst._config = new daConfig();
		_inst._file = new daFile();
		_inst._user = new daUser();
		_inst._map = new daMap();
		_inst._quest = new daQuest();
		_inst._battle = new daBattle();	
		_inst._chara = new daCharacter();
		_inst._weapon = new daWeapon();
		_inst._item = new daItem();
		_inst._skill = new daSkill();
		_inst._episode = new daEpisode();
		_inst._gameinfo = new daGameInfo();
		_inst._raid = new daRaid();
		_inst._cover = new daCover();
		_inst._shop = new daShopItem();
		_inst._booklist = new daBookMaster();
		_inst._motionlist = new daCharaMotion();
		_inst._bossParameter = new daBattleBossParameter();
		_inst._missionlist = new daMission();
		_inst._battleinfo = new daBattleInfo();
		_inst._various = new daVarious();
		_inst._dailyLogin = new daDailyLogin();
		_inst._sale = new daSale();
		_inst._limitedDealConditions = new LimitedDealCondition[6];
		for(int i = 0; i < 6; i++)
		{
			_inst._limitedDealConditions[i] = new LimitedDealCondition();
		}
		_inst._serverTimeDiff = 0;

		// A static GameObject carries DataAccessor; the string-based AddComponent returns null if
		// the type cannot be found, which the assert reports.
		_accessorObj = new GameObject();
		_accessorObj.name = "DataManager Accessor";
		_accessorObj.isStatic = true;
		_inst._accessorInst = _accessorObj.AddComponent( "DataAccessor" ) as DataAccessor;
		DebugUtils.Assert( _inst._accessorInst != null, "DataAccessor Instanciate Failed!!" );

		DontDestroyOnLoad( _accessorObj );
	}

	public static void ClearProgress()
	{
		_inst._user.ClearProgress();
		_inst._map.ClearProgress();
		_inst._battle.ClearProgress();
		_inst._quest.ClearProgress();
		_inst._raid.ClearProgress();
		_inst._cover.ClearProgress();
		_inst._missionlist.ClearProgress();
	}

	#region serverTime and dateTime system
	/// <summary>
	/// Device time corrected by the stored offset. Example: setServerTime(990) while the device
	/// reads 1000 stores 10, so when the device later reads 1005 this returns 995.
	/// </summary>
	public static int getServerTime()
	{
		return getUnixTime() - _inst._serverTimeDiff;
	}

	public static long getServerTimeMsec()
	{
		// The offset is widened to long before multiplying by 1000, so large offsets do not
		// overflow int.
		return getUnixTimeMsec() - _inst._serverTimeDiff * 1000L;
	}

	public static int getServerTimeDiff()
	{
		return _inst._serverTimeDiff;
	}

	public static int setServerTime( int svrTime )
	{
		// Zero means no server time was given: the offset becomes 0 and server time equals device
		// time.
		if ( svrTime == 0 )
			svrTime = getUnixTime();
		_inst._serverTimeDiff = getUnixTime() - svrTime;
		return _inst._serverTimeDiff;
	}

	public static int getUnixTime()
	{
		// Seconds since the Unix epoch in UTC, truncated to int.
		return (int)(DateTime.UtcNow - unixEpoch).TotalSeconds;
	}

	public static long getUnixTimeMsec()
	{
		return (long)(DateTime.UtcNow - unixEpoch).TotalMilliseconds;
	}

	public static int getUnixTime( DateTime dt )
	{
		return (int)(dt - unixEpoch).TotalSeconds;
	}

	public static DateTime getDateTime( int unixTime )
	{
		return unixEpoch.AddSeconds( unixTime );
	}

	public static string getTimeString( int unixTime, bool showSecond )
	{
		// Converted to the device's local time zone before formatting, giving yyyy/MM/dd HH:mm,
		// with :ss appended when showSecond is set.
		DateTime date = getDateTime( unixTime ).ToLocalTime();
		string str = string.Format( "{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}", date.Year, date.Month, date.Day, date.Hour, date.Minute );
		if ( showSecond ) {
			str += string.Format( ":{0:D2}", date.Second );
		}
		return str;
	}

	public static string getDiffTime( int unixTime, bool isFuture )
	{
		// A diff of zero or more means unixTime is now or in the past by server time. A future
		// time gets 60 extra seconds so partial minutes round up: 90 seconds ahead gives -150, or
		// 2 minutes.
		int diff = getServerTime() - unixTime;
		if ( diff < 0 )
			diff -= 60;

		string str;
		// Over 1440 minutes counts whole days; otherwise whole hours, and any span under 60
		// minutes is shown as 1 paired with a different unit text than the hour count.
		int minutes = Mathf.Abs( diff ) / 60;
		if ( minutes > 60 * 24 )
			str = (minutes / (60 * 24)) + " " + Text.Get( "DataManager_1198" );
		else
			str = ((minutes / 60) <= 0 ? 1 : (minutes / 60)) + " " + ((minutes >= 60) ? Text.Get( "PanelItemList_925" ) : Text.Get( "DataManager_1199" ));

		// Past times with isFuture set, and future times without it, return fixed texts with no
		// count.
		if ( diff >= 0 ) {
			if ( isFuture )
				return Text.Get( "DataManager_1200" );
			else
				return str + " " + Text.Get( "DataManager_1201" );
		} else {
			if ( isFuture )
				return Text.Get( "DataManager_1202" ) + " " + str;
			else
				return Text.Get( "DataManager_1203" );
		}
	}

	public static string getDiffTimeLocal(int unixTime)
	{
		// Uses device time, not server time. Returns null once unixTime has passed, whole days as
		// a string when a day or more remains, and otherwise hh:mm:ss; for example 3725 seconds
		// gives 01:02:05.
		int diff = unixTime - getUnixTime();
		if(diff < 0)
			return null;
		System.TimeSpan time = System.TimeSpan.FromSeconds(diff);
		if(time.Days > 0)
			return time.Days.ToString();
		return String.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
	}
	#endregion
}
