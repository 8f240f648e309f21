/*
 * A mission panel for event missions. Initialize shows a banner row at the top of the table only
 * while a Mission-type banner is within its server-time window, then builds the list. The banner
 * starts with a blank placeholder texture while an asset-bundle request runs, and a coroutine
 * polls each frame until the texture arrives. Each rebuild reuses existing list items by index,
 * adds missing ones, trims extras, and marks new missions for the base panel's slide-in.
 * IsMissionOpen reports true when a valid banner or any event mission exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelMissionEvent : PanelMissionBase
{
	/// <summary>
	/// The banner row is a child of the table but is not kept in _missionItem, so list rebuilds and
	/// trims never touch it.
	/// </summary>
	private GameObject	_bannerObj;						// バナー用オブジェクト.
	private UITexture	_eventBanner;					// 画像伝達用.
	private Texture2D	_dummyBanner;					// 通信前のダミー.

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		
		// キャンセル処理.
		StopCoroutine( "LoadEventBanner" );

		//バナーチェック.
		string bannerName = GetBannerName();

		if( bannerName.Length > 0 )
		{
			// バナー生成.
			if( _bannerObj == null )
			{
				_bannerObj = NGUITools.AddChild( _uiTable.gameObject,
									Resources.Load("2D/Prefab/Map/EventMissionItem") as GameObject
									);
				
				_bannerObj.name = "0_EventMissionBanner";
				
				UITexture[] texs = _bannerObj.transform.GetComponentsInChildren<UITexture>( true );
				if( texs != null && texs.Length > 0 )
				{
					// The first UITexture among the children, including inactive ones, receives
					// the banner image.
					_eventBanner = texs[0];
				}
			}

			// 貼り付け.
			if( _eventBanner.mainTexture != null
			   && _eventBanner.mainTexture.name == bannerName
			)
			{
				_eventBanner.enabled = true;
			}
			else
			{
				if( _dummyBanner == null )
				{
					_dummyBanner = Resources.Load( "2D/Texture/Common/banner_Blank" ) as Texture2D;
				}

				// ダミー設定.
				_eventBanner.mainTexture = _dummyBanner;
				_eventBanner.MarkAsChangedLite();

				// バナー取得.
				AssetBundleManager.Get().LoadRequest( typeof(Texture2D), "Bundle/Banner", bannerName );
				
				// キャンセル処理. 頼りない.
				StartCoroutine( "LoadEventBanner", bannerName );
			}
		}
		// いらない場合は消しておく.
		else if( _bannerObj != null )
		{
			// Without a valid banner, the row is removed and both references are cleared, so a
			// later banner recreates it.
			_bannerObj.SetActive( false );
			NGUITools.Destroy( _bannerObj );
			_bannerObj = null;
			_eventBanner = null;
		}

		// The list is built after the banner is decided.
		CreateMissionList();
	}

	/// <summary>
	/// ミッション(アイテム)が使用可能かどうか.期間が有効かどうか.
	/// </summary>
	public override bool IsMissionOpen()
	{
		// BannerInfoからイベントバーナーのチェック.
		BannerInfo[] list = DataManager.gameinfo.banner;
		if( list != null )
		{
			for (int i = 0; i < list.Length; i++)
			{
				if( list[i].type == BannerType.Mission
				   && IsValidTime( list[i].start, list[i].end )
				){
					return true;
				}
			}
		}

		// ミッションリストにイベントがあるか.
		List<MissionDigest> eventList = DataManager.missionlist.GetEventMissionList();
		if( eventList != null && eventList.Count > 0 )
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// イベントバナー用のバナー名を取得.
	/// </summary>
	/// <returns>The banner name.</returns>
	private string GetBannerName()
	{
		// BannerInfoからイベントバーナーの特定.
		BannerInfo[] list = DataManager.gameinfo.banner;
		if( list != null )
		{
			for (int i = 0; i < list.Length; i++)
			{
				if( list[i].type == BannerType.Mission
				   && IsValidTime( list[i].start, list[i].end )
				   ){
					return list[i].name;
				}
			}
		}

		return string.Empty;
	}
	
	/// <summary>
	/// サーバ時間とバナーの期間を比較.
	/// </summary>
	/// <returns><c>true</c>, if valid time was ised, <c>false</c> otherwise.</returns>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	private bool IsValidTime(long start, long end)
	{
		// どちらも指定されていないので絶対に有効.
		if( start == 0 && end == 0 )
		{
			// Zero on either side means that side is unbounded. Example: start 100, end 0 and now
			// 150 is valid. Start 100, end 200 and now 200 is not, because end is exclusive.
			return true;
		}
		else
		{
			//現在時刻取得と期間で計算.
			int nowServerTime = DataManager.getServerTime();
			if(	(start == 0 && nowServerTime < end ) ||
			    (start <= nowServerTime && end == 0)) {

				// 片方のみ指定.
				return true;
			} 
			else if( start <= nowServerTime && nowServerTime < end )
			{
				// 期間内.
				return true;
			}
		}

		// それ以外は期間外.
		return false;
	}

	/// <summary>
	/// ミッションリストの作成.
	/// </summary>
	protected override void CreateMissionList()
	{
		List<MissionDigest> list = DataManager.missionlist.GetEventMissionList();
		
		List<int> newList = DataManager.missionlist.GetNewMissionList( MissionType.EventMission );
		
		// Existing items are reused by index and missing ones are instantiated, so item i always
		// shows list[i].
		int listNum = list.Count;
		int currentNum = _missionItem.Count;
		
		GameObject tmpObj = null;
		MissionListItem listItem = null;

		int layerNum = 0;
		for( int i = 0; i < listNum; i++ )
		{
			// 同じなら上書き.
			if( i >= currentNum )
			{
				// 足りないなら追加.
				tmpObj = NGUITools.AddChild( _uiTable.gameObject,
					                              Resources.Load("2D/Prefab/Map/MissionItem") as GameObject
					                              );
				
				listItem = tmpObj.GetComponent<MissionListItem>();
				
				_missionItem.Add( listItem );
			}
			else
			{
				listItem = _missionItem[i];
			}
			
			// 完了状態で色味が変わるお.
			if( list[i].status == MissionStatus.Cleared )
			{
				listItem.Initialize( this, i, list[i], MissionListItem.ClearState.Cleared );
				// Cleared uses layer 1, Challenge uses 2, and every other status uses 3. Example:
				// layer 2 with id 345 gives the name "02_MissionItem_000345".
				layerNum = 1;
			}
			else if( list[i].status == MissionStatus.Challenge )
			{
				listItem.Initialize( this, i, list[i], MissionListItem.ClearState.Active );
				layerNum = 2;
			}
			else
			{
				listItem.Initialize( this, i, list[i], MissionListItem.ClearState.Finished );
				layerNum = 3;
			}

			listItem.gameObject.name = string.Format( "{0:D2}_MissionItem_{1:D6}", layerNum, list[i].id );
			
			// 新規なら徐々に表示させる.
			bool isNew = false;
			if( newList != null )
			{
				for( int j = 0; j < newList.Count; j++ )
				{
					if( newList[j] == list[i].id )
					{
						isNew = true;
						
						break;
					}
				}
			}
			
			if( isNew )
			{
				// SetReady is called only for ids in the new-mission list.
				listItem.SetReady();
			}
		}
		
		_uiTable.repositionNow = true;
		
		// いらないのは消去.
		for( int i = currentNum - 1; i >= listNum; i-- )
		{
			_missionItem[i].DestroyItem();
			_missionItem.RemoveAt( i );
		}
		
		//新規ミッションを消去.
		DataManager.missionlist.ClearNewMissionList( MissionType.EventMission );
	}
	

	/// <summary>
	/// 自身がリストの子要素で最後に入ってる君だったらtrue(下限でスクロールしてない子).
	/// </summary>
	protected override bool IsLastItem( MissionListItem item )
	{
		List<Transform> children = _uiTable.children;
		if( children == null )
		{
			return false;
		}
		
		// Compares against the table's final child transform.
		if( children[children.Count - 1] == item.transform )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// クリアミッションの存在チェック.
	/// </summary>
	public override bool IsExistClearedMission()
	{
		List<MissionDigest> list = DataManager.missionlist.GetEventMissionList();
		if( list == null )
		{
			return false;
		}
		for( int i = 0; i < list.Count; i++ )
		{
			if( list[i].status == MissionStatus.Cleared )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// イベントバナーのテクスチャが来るまで待つやつ.
	/// </summary>
	private IEnumerator LoadEventBanner( string bannerName )
	{
		// Polls the bundle manager once per frame until the texture is returned, then applies it
		// to the banner.
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		
		Texture2D tex = null;
		while( tex == null )
		{
			tex = bundleManager.GetObject( typeof(Texture2D), bannerName, null ) as Texture2D;
			
			yield return null;
		}

		_eventBanner.mainTexture = tex;
		_eventBanner.MarkAsChangedLite();
		
		yield return null;
	}
}
