/*
 * A mission panel for normal missions. Initialize builds the list right after the base reset.
 * CreateMissionList reuses existing items by index, instantiates missing ones, and destroys extras
 * from the end. It marks the ids in the new-mission list as ready for the base panel's slide-in,
 * then clears that list. It also writes the player's mission count against the total into
 * _successNum.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelMissionNormal : PanelMissionBase
{
	public UILabel	_successNum;						// クリア数.


	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		CreateMissionList();
	}
	
	/// <summary>
	/// ミッションリストの作成.
	/// </summary>
	protected override void CreateMissionList()
	{
		List<MissionDigest> list = DataManager.missionlist.GetNormalMissionList();

		List<int> newList = DataManager.missionlist.GetNewMissionList( MissionType.NormalMission );

		int listNum = list.Count;
		int missionNum = DataManager.user.player.mission;
		int maxNum = DataManager.missionlist.GetTotalNormalMissionNum();
		int currentNum = _missionItem.Count;

		GameObject tmpObj = null;
		MissionListItem listItem = null;

		int layerNum = 0;
		for( int i = 0; i < listNum; i++ )
		{
			// 同じなら上書きにして、足りなかったら追加する.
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
				// Cleared items use layer 0 and all others use 1. Example:
				// "00_MissionItem_000012".
				layerNum = 0;
			}
			else
			{
				listItem.Initialize( this, i, list[i], MissionListItem.ClearState.Active );
				layerNum = 1;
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

		// Example: a count of 12 and a total of 40 display "12/40".
		_successNum.text = missionNum.ToString() + "/" + maxNum.ToString();

		// いらないのは消去.
		for( int i = currentNum - 1; i >= listNum; i-- )
		{
			_missionItem[i].DestroyItem();
			_missionItem.RemoveAt( i );
		}

		//新規ミッションを消去.
		DataManager.missionlist.ClearNewMissionList( MissionType.NormalMission );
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
		
		// True only when the item's transform is the table's final child.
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
		List<MissionDigest> list = DataManager.missionlist.GetNormalMissionList();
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
}
