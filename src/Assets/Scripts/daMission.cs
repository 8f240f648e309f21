/*
 * Keeps the mission master list and the player's progress on it. UpdateCurrent, RemoveCurrent and
 * ClearCurrent stage server progress in _missionNext. Once isMissionUpdated is set, UpdateMission
 * makes that staged progress current and writes count and status into the master digests. The list
 * queries show only missions with a current entry, as copies merged with that progress and
 * filtered by status and time window, with a grace period after end for cleared ones. Per-type
 * new-mission id lists track staged additions, and lastChallengedMission remembers the event
 * mission tied to the quest being entered.
 */
using System.Collections.Generic;
using System;
using MiniJSON;
using UnityEngine;

/// <summary>
/// ミッション情報。サーバから送信されてくる。
/// </summary>
public class MissionDigest
{
	public int id;			// ミッションID
	public int type;		// ミッション種別
	public string title;	// タイトル
	public int max_num;		// 報酬が貰える条件の回数
	public int cur_num;		// 現在の進捗度
	public int[] quest_id;	// ミッションに関連付けられたクエストID
	public int start_time;	// 有効時間（開始）
	public int end_time;	// 有効時間（終了）
	public ItemDetail reward;	// 報酬
	public string help;			// ヘルプ
	public string sub_id;		// サブID
	public MissionStatus status;	// 状態（進行中/クリア/報酬受け取り）

	public MissionDigest()
	{
	}

	/// <summary>
	/// Copies every field. reward becomes a new ItemDetail with type, id and val copied, while the
	/// quest_id array is the same instance as in the original.
	/// </summary>
	public MissionDigest DeepCopy() {
		MissionDigest digest = new MissionDigest ();
		digest.id = id;
		digest.type = type;
		digest.title = title;
		digest.max_num = max_num;
		digest.cur_num = cur_num;
		digest.quest_id = quest_id;
		digest.start_time = start_time;
		digest.end_time = end_time;
		digest.help = help;
		digest.sub_id = sub_id;
		digest.status = status;
		if(reward != null) {
			digest.reward = new ItemDetail ();
			digest.reward.type = reward.type;
			digest.reward.id = reward.id;
			digest.reward.val = reward.val;
		}
		return digest;
	}
}

/// <summary>
/// ミッション進捗度。サーバから送信されてくる。
/// </summary>
public class MissionCurrent
{
	public int mission_id;		// ミッションID
	public int num;				// 回数
	public int status;			// 状態

	public MissionCurrent()
	{
	}


}

/// <summary>
/// ミッションのモデル（MissionList、Current）
/// </summary>
public class daMission
{
	/// <summary>
	/// UpdateMission copies staged progress into the current list only while this is true, then
	/// resets it; UpdateCurrent does not set it.
	/// </summary>
	public bool isMissionUpdated { get; set; } // ミッションが更新された場合に使用する。

	private List<MissionDigest>		_missionList;		// 全てのミッションリスト
	private List<MissionCurrent>	_missionCurrent;	// 現在進行中のミッション
	private List<MissionCurrent>	_missionNext;		// 次回現在進行中に反映するミッション
	private List<int>				_newNormalMission;	// 通常ミッションのUPDATE情報（全ミッションのID）
	private List<int>				_newEventMission;	// イベントミッションのUPDATE情報（全ミッションのID）

	// 最後に達成したミッションを保持しておく（初ボス討伐時にメニューバーからバトル開始した場合に使用する）
	private MissionDigest _lastChallengedMission = null;
	public MissionDigest lastChallengedMission {
		get { return _lastChallengedMission; }
	}

	/// <summary>
	/// Only creates _missionList. ClearProgress has to run before UpdateCurrent, RemoveMission or
	/// the new-mission queries, because they use the lists it creates.
	/// </summary>
	public daMission() {
		clear();
	}

	/// <summary>
	/// 通常ミッション取得
	/// </summary>
	public List<MissionDigest> GetNormalMissionList() {
		// Lists normal missions that already have an entry in _missionCurrent, as copies carrying
		// current progress. Missions whose reward was taken are dropped, cleared ones stay until
		// end plus the grace period, and the rest appear only inside their start-to-end window. A
		// mission staged only in _missionNext is not listed until UpdateMission runs.
		if (this._missionList == null) return null;

		List<MissionDigest> list = new List<MissionDigest> ();
		MissionDigest latestDigest = null;
		for (int i=0; i<this._missionList.Count; ++i) {
			if (this._missionList[i].type != (int)MissionType.NORMAL) {
				continue;
			}

			int start = 0;
			int end = 0;

			start = this._missionList[i].start_time;
			end = this._missionList[i].end_time;

			int idx = IsExistInCurrent(this._missionList[i].id);
			if(  idx >= 0 ) {
				latestDigest = GetDigestProgress(this._missionList[i].id);

				if (latestDigest != null) {	// CurrentListが更新されている場合もある。
					if(latestDigest.status == MissionStatus.GotReward ) {
						continue;
					}
					else if (latestDigest.status == MissionStatus.Cleared) {
						// クリアは猶予期間を過ぎていればリストから外す
						if( IsInExtendedTime(start, end) ) {
							list.Add(latestDigest);
						}
					}
					else  {
						// チャレンジ中は有効時間を過ぎていればリストから外す
						if( IsTimeActive(start, end)) {
							list.Add(latestDigest);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// 通常ミッション全数取得（達成状態によらず有効無効によらず）
	/// </summary>
	/// <returns></returns>
	public int GetTotalNormalMissionNum() {
		// Counts every normal mission in the master list, whatever its progress or time window.
		int num = 0;
		for(int i = 0; i < this._missionList.Count; i++) {
			if( this._missionList[i].type == (int)MissionType.NORMAL ) {
				num = num + 1;
			}
		}
		return num;
	}


	// mission for event
	public List<MissionDigest> GetEventMissionList() {
		// Same selection as the normal list, except that an event mission is kept whenever its
		// window is open, whatever its status, and a cleared one is also kept during the grace
		// period after end.
		if (this._missionList == null) return null;

		List<MissionDigest> list = new List<MissionDigest> ();
		MissionDigest latestDigest = null;
		for (int i=0; i<this._missionList.Count; ++i) {
			if (this._missionList[i].type != (int)MissionType.EVENT) {
				continue;
			}

			int start = 0;
			int end = 0;

			start = this._missionList[i].start_time;
			end = this._missionList[i].end_time;

			int idx = IsExistInCurrent(this._missionList[i].id);
			if(  idx >= 0 ) {
				latestDigest = GetDigestProgress(this._missionList[i].id);
				
				if (latestDigest != null) {	// CurrentListが更新されている場合もある。
					if( IsTimeActive(start, end) || (latestDigest.status == MissionStatus.Cleared && IsInExtendedTime(start, end)) ){
						list.Add(latestDigest);
					}
				}
			}
		}
		return list;
	}

	// クリア済のミッションがあるか
	public bool IsExistClearedMission() {
		// True when either listed set, normal or event, holds a Cleared mission, so a cleared
		// mission outside its window does not count.
		if (this._missionList == null || this._missionList.Count == 0) return false;
		
		List<MissionDigest> list = GetNormalMissionList();
		if (list != null && list.Count > 0) {
			for(int i = 0; i < list.Count; i++) {
				if(list[i].status == MissionStatus.Cleared) return true;
			}
		}
		
		List<MissionDigest> elist = GetEventMissionList();
		if (elist != null && elist.Count > 0) {
			for(int i = 0; i < elist.Count; i++) {
				if(elist[i].status == MissionStatus.Cleared) return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// すべての通常ミッションをクリア済みか
	/// </summary>
	/// <returns><c>true</c>, if all mission was completed, <c>false</c> otherwise.</returns>
	public bool CompleteAllMission() {
		// Requires the player's mission value to be above zero. It is then true only when no
		// normal mission is listed and no listed event mission is in Challenge or Cleared; an
		// empty master list gives false.
		if (this._missionList == null || this._missionList.Count == 0) {
			return false;
		}

		if (DataManager.user.player.mission > 0) {
			List<MissionDigest> list = GetNormalMissionList();
			if(list != null && list.Count > 0) {
				return false;
			}
			
			List<MissionDigest> elist = GetEventMissionList();
			if(elist != null) {
				for(int i=0; i<elist.Count; i++) {
					if(elist[i].status == MissionStatus.Challenge || elist[i].status == MissionStatus.Cleared) {
						return false;
					}
				}
			}
			return true;
		}


		return false;
	}

	/// <summary>
	/// 初ボス討伐で戦う場合に使用する。(BattleState.csで使用)
	/// </summary>
	public void SaveLastChallengedQuestMission(int questId) {
		// IsMissionExist returns a mission id, not an index, and looks only at listed event
		// missions. GetDigestProgress then yields a copy, or null when that mission has no current
		// entry.
		int id = IsMissionExist (questId);

		// 通常ミッションとして存在する場合、保存しておく。
		if (id >= 0) {
			this._lastChallengedMission = GetDigestProgress (id);
		} else {
			this._lastChallengedMission = null;
		}
	}
	// 初ボス討伐で戦う場合に使用する。(BattleState.csで使用)
	public void ClearLastChallengedMission() {
		this._lastChallengedMission = null; 
	}

	public void clear() {
		_missionList = new List<MissionDigest>();
	}
	
	public void ClearProgress() {
		_missionCurrent    = new List<MissionCurrent>();
		_missionNext       = new List<MissionCurrent>();
		_newNormalMission  = new List<int>();
		_newEventMission   = new List<int>();

		_lastChallengedMission = null; // 初ボス討伐で戦う場合に使用する。(BattleState.csで使用)
	}
	
	public void ToObject(object data) {
		// Appends the deserialized digests to the master list, skipping null elements and any id
		// already present, so the first copy of an id is kept and later data for it is ignored.
		MissionDigest[] dataList = Json.ToObjectArray<MissionDigest[]> (data);
		if (dataList == null) {
			return;
		}

		for (int i=0; i<dataList.Length; ++i) {
			if (dataList[i] == null) {
				continue;
			}

			// すでにリストに登録されていれば、重複登録させない
			if (IsExistInDigest (dataList [i].id) >= 0) {
				continue;
			}
			this._missionList.Add (dataList[i]);
		}

		return;
	}

	public MissionDigest FindDigest(int missionId) {
		for(int  i=0; i<_missionList.Count; ++i) {
			if(_missionList[i].id == missionId) {
				return _missionList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// 引数で指定されたミッションの、現在の進捗度と状態を取得する
	/// </summary>
	public MissionCurrent FindCurrent(int missionId) {
		int id = IsExistInCurrent (missionId);
		
		if (id >= 0) {
			return this._missionCurrent[id];
		}
		
		return null;
	}

	public int IsMissionExist(int questId)
	{
		// Returns the id of the first listed event mission whose quest_id contains questId and
		// whose reward is not yet taken, or -1. Missions without quest ids are passed over.
		if (_missionList == null ) return -1;

		// Event ミッション
		List<MissionDigest> elist = GetEventMissionList ();
		if (elist != null) {
			for (int i=0; i<elist.Count; i++) {
				if (elist[i].quest_id == null || elist[i].quest_id.Length == 0) {
					continue;
				}
				if (elist[i].status == MissionStatus.GotReward) {
					continue;
				}

				for (int j=0; j<elist[i].quest_id.Length; ++j) {
					if (elist[i].quest_id[j] == questId) {
						return elist[i].id; 
					}
				}			
			}
		}

		return -1;
	}

	/// <summary>
	/// 更新差分を返す
	/// </summary>
	public List<MissionDigest> GetMissionDiff() {
		// Returns the master digests, not copies, of staged missions that also appear in
		// _missionCurrent.
		List<MissionDigest> dif = new List<MissionDigest> ();
		for (int i=0; i<this._missionNext.Count; i++ ) {
			if( IsExistInCurrent( this._missionNext[i].mission_id) >= 0) {
				MissionDigest md = FindDigest( this._missionNext[i].mission_id);
				if( md != null ) {
					dif.Add( md);
				}
			}
		}
		return dif;
	}

	/// <summary>
	/// 進捗のコピーをクリアする
	/// </summary>
	/// <param name="type">Type.</param>
	public void ClearCurrent( RES_TYPE type) {
		// 登録されているミッションのみを削除する
		List<int> removeList = new List<int> ();
		// Ids are gathered first and removed afterwards, because removing from _missionNext inside
		// this loop would shift the indices being walked. Every staged entry for a known mission
		// is removed.
		for(int  i=0; i<this._missionNext.Count; ++i) {
			int digestNoE = IsExistInDigest(this._missionNext[i].mission_id);
			if( digestNoE >= 0) {
				removeList.Add(this._missionNext[i].mission_id);
			}
		}
		
		for(int i = 0; i < removeList.Count; i++) {
			RemoveNext( removeList[i]);
		}
	}

	public void ClearNewMissionList(MissionType type) {
		if (type == MissionType.NORMAL) {
			if (this._newNormalMission != null) {
				this._newNormalMission.Clear();
			}
		}
		else {
			if (this._newEventMission != null) {
				this._newEventMission.Clear();
			}
		}
	}

	// new_digestの情報を取得
	public List<int> GetNewMissionList( MissionType type) {
		if( type == MissionType.NORMAL) {
			return this._newNormalMission;
		}
		else {
			return this._newEventMission;
		}
	}

	public bool IsExistNewMission( MissionType type) {
		if (type == MissionType.NORMAL) {
			return this._newNormalMission.Count > 0;
		}
		else {
			return this._newEventMission.Count > 0;
		}
	}

	/// <summary>
	/// Removes only the first entry with that id.
	/// </summary>
	private void RemoveNext( int missionId) {
		for(int i = 0; i < this._missionNext.Count; i++) {
			if( this._missionNext[i].mission_id == missionId ) {
				this._missionNext.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// サーバーから受け取ったデジを反映する
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="missions">Missions.</param>
	public void UpdateCurrent( RES_TYPE type, List<object> missions) {	
		// Each element is deserialized into a fresh MissionCurrent, and ids absent from the master
		// list are skipped. A new id is appended to _missionNext and queued as a new normal or
		// event mission by its digest's type. A known id is refreshed in place by deserializing
		// over the existing object.
		for( int i = 0; i < missions.Count; i++ ) {
			MissionCurrent m = new MissionCurrent();
			Json.ToObject(m,  missions[i]);
			if (m == null) {
				continue;
			}
			if( IsExistInDigest(m.mission_id) < 0) {
				continue;
			}

			int nextIdx = IsExistInNext(m.mission_id);
			if( nextIdx < 0 ) {
				this._missionNext.Add(m);

				MissionDigest digest = FindDigest(m.mission_id);
				if( digest != null ) {
					if( digest.type == (int)MissionType.NORMAL ) {
						this._newNormalMission.Add( m.mission_id ); 
					}
					else {
						this._newEventMission.Add( m.mission_id ); 
					}
				}
			}
			else {
				Json.ToObject( this._missionNext[nextIdx], missions[i]);
			}
		}
	}

	public void RemoveCurrent( RES_TYPE type, List<object> missions) {
		// Deserializes the entries only for their mission ids, then drops each one from the
		// staged, current and new-mission lists through RemoveMission.
		MissionCurrent[] m = Json.ToObjectArray<MissionCurrent[]>(missions);
		for( int i = 0; i < m.Length; i++ ) {
			RemoveMission(m[i].mission_id);
		}
	}

	// 一度しか更新しないような更新をかける。
	public bool UpdateMission() {
		// Returns false and changes nothing unless isMissionUpdated is set.
		if (!isMissionUpdated) {
			return false;
		}

		// Mission Current情報を更新
		this._missionCurrent = new List<MissionCurrent>(this._missionNext);

		// The copied list holds the same MissionCurrent objects as _missionNext, so later in-place
		// refreshes by UpdateCurrent also change _missionCurrent. Each current entry's num and
		// status are then written into its master digest.
		if (this._missionCurrent != null) { 
			// Missionの進捗状態を更新
			MissionDigest latestDigest = null;
			for (int i=0; i<this._missionCurrent.Count; ++i) {
				latestDigest = FindDigest (this._missionCurrent [i].mission_id);

				if (latestDigest != null) {
					// ミッションの達成度、状態の更新
					latestDigest.cur_num = this._missionCurrent [i].num;
					latestDigest.status = (MissionStatus)this._missionCurrent [i].status;
				}
			}
		}
			
		// 更新は一度まで
		isMissionUpdated = false;

		return true;
	}

	/// <summary>
	/// 引数missionIdで指定されたミッションを返す(達成度も現在の値に更新する)
	/// </summary>
	/// <returns>The digest progress.</returns>
	/// <param name="missionId">Mission identifier.</param>
	public MissionDigest GetDigestProgress(int missionId) {
		// Returns a deep copy of the master digest with cur_num and status taken from
		// _missionCurrent. It returns null when the id is unknown or has no current entry, even if
		// the id is staged in _missionNext.
		MissionDigest ret = null;

		int idx = IsExistInDigest(missionId);
		
		if( idx >= 0 ) {
			MissionCurrent cur = FindCurrent(missionId);
			
			if( cur != null ) {
				ret = this._missionList[idx].DeepCopy();
				ret.cur_num = cur.num;
				ret.status = (MissionStatus)cur.status;
			}
		}
		
		return ret;
	}

	public void RemoveMission(int id) {
		// Does nothing for an id missing from the master list. Otherwise it removes the first
		// matching entry from _missionNext, _missionCurrent and both new-mission lists, while the
		// digest itself stays.
		int idx = IsExistInDigest(id);
		if( idx >= 0 ) {
			idx = IsExistInNext(id);
			if(idx >= 0) {
				this._missionNext.RemoveAt(idx);
			}
			idx = IsExistInCurrent(id);
			if(idx >= 0) {
				this._missionCurrent.RemoveAt(idx);
			}
			
			if (this._newNormalMission != null) {
				for(int i = 0; i < this._newNormalMission.Count; i++) {
					if(this._newNormalMission[i] == id) {
						this._newNormalMission.RemoveAt(i);
						break;
					}
				}
			}
			if (this._newEventMission != null) {
				for(int i = 0; i < this._newEventMission.Count; i++) {
					if(this._newEventMission[i] == id) {
						this._newEventMission.RemoveAt(i);
						break;
					}
				}
			}
		}
	}

	public void ChangeStatus(int id, MissionStatus status) {
		// Writes the status into the master digest and, when present, into the staged and current
		// entries, so GetDigestProgress reflects it at once.
		int idx = IsExistInDigest(id);
		if( idx >= 0) {
			this._missionList[idx].status = status;
			idx = IsExistInNext(id);
			if(idx >= 0) {
				this._missionNext[idx].status = (int)status;
			}
			idx = IsExistInCurrent(id);
			if(idx >= 0) {
				this._missionCurrent[idx].status = (int)status;
			}
		}
	}

	// Digestに情報があるか
	private int IsExistInDigest( int cmp) {
		if (this._missionList == null) return -1;

		for(int i = 0; i < this._missionList.Count; i++) {
			// ミッションIDで比較
			if(this._missionList[i].id == cmp) {
				return i;
			}
		}
		return -1;
	}

	// 現在の着手中ミッション情報に存在するか判定
	private int IsExistInCurrent(int id) {
		// 新規ミッションの場合等にない場合があるので保護する
		if( this._missionCurrent == null) {
			return -1;
		}
		
		for(int i = 0; i < this._missionCurrent.Count; i++) {
			if( this._missionCurrent[i].mission_id == id) {
				return i;
			}
		}
		return -1;
	}

	private int IsExistInNext(int id) {
		if( this._missionNext == null ) {
			return -1;
		}
		
		for(int i = 0; i < this._missionNext.Count; i++) {
			if( this._missionNext[i].mission_id == id) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// 現在配信中かチェックする
	/// </summary>
	/// <returns><c>true</c>, if time_active was used, <c>false</c> otherwise.</returns>
	/// <param name="start">Start time(server time).</param>
	/// <param name="end">End time(server time).</param>
	private bool IsTimeActive(int start, int end) {

		// サーバから0が飛んできた場合は無制限
		if (start == 0 && end == 0) {
			return true;
		}
		
		// A zero bound leaves that side open; start is inclusive and end exclusive. Example: start
		// 100, end 0 and server time 150 give true, while start 0, end 200 and time 250 give
		// false.
		int currentSt = DataManager.getServerTime();
		
		if( (start == 0 && currentSt < end) ||
		   (start <= currentSt && end == 0) ||
		   (start <= currentSt && currentSt < end) ) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// クリア以降も、猶予期間中かチェックする（通常ミッションで使用する）
	/// </summary>
	private bool IsInExtendedTime(int start, int end) {
		// サーバから0が飛んできた場合は無制限
		if (start == 0 && end == 0) {
			return true;
		}
		
		int currentSt = DataManager.getServerTime();
		// end is pushed back by the grace period, so end 1000 with a grace period of 500 keeps a
		// cleared mission listed through time 1499; an open end stays open.
		if (end != 0) end = end + DataManager.config.mission_grace_period;

		if( (start == 0 && currentSt < end) ||
		   (start <= currentSt && end == 0) ||
		   (start <= currentSt && currentSt < end) ) {
			return true;
		}
		
		return false;
	}
}
