/*
 * Shows one gauntlet stop on the map as an opponent portrait with a job plate, job icon and rank,
 * and decides whether the stop can be tapped. Initialize builds the stop's id, compares its
 * section with the player's PVP progress to pick Open or Closed, fills in the matching opponent,
 * records the character position and applies the state. The portrait starts as a placeholder;
 * SetOpponentIcon requests the real texture and Update polls for it each frame until it arrives.
 */
using System;
using UnityEngine;

public class GauntletOpponentIcon : MonoBehaviour
{
	public UITexture _opponentIcon;
	public UISprite _jobPanel;
	public UISprite _jobIcon;
	public UILabel _statusLabel;
	public UILabel _statusValue;

	private string[] _jobPanelTable = new string[]{
		"main_gui_HelperJobPlate_Red",		//ソードマン
		"main_gui_HelperJobPlate_Yellow",		//グラップラー
		"main_gui_HelperJobPlate_Purple",		//マジックキャスター
		"main_gui_HelperJobPlate_Green",		//アーチャー
		"main_gui_HelperJobPlate_Blue",		//プリンセス
		"main_gui_HelperJobPlate_Blue"		//プリンセス
	};

	private string[] _jobIconTable = new string[]{
		"main_gui_JobIcon00",		//ソードマン
		"main_gui_JobIcon01",		//グラップラー
		"main_gui_JobIcon02",		//マジックキャスター
		"main_gui_JobIcon03",		//アーチャー
		"main_gui_JobIcon04",		//プリンセス
		"main_gui_JobIcon04"		//プリンセス
	};

	/// <summary>
	/// Rank text longer than this many characters has its x scale shrunk in proportion to its
	/// length.
	/// </summary>
	private readonly int _maxValTxtNum = 4;       //表示する最大文字数
	private readonly float _defValFontSize = 26f; //デフォルトのフォントサイズ

	private string _spriteName;
	private GameObject _parentObj;
	public daPlaceInfo _placeInfo;
	private LandmarkIcon.OpenState _curState;
	/// <summary>
	/// Built by Initialize as section.path.1; used to look up the opponent and to match the last
	/// finished point.
	/// </summary>
	private string gauntlet_id = string.Empty;
	private readonly Color _disabledColor = new Color(0.353f, 0.353f, 0.353f, 255f / 255);

	private Animation _animationItem;

	void Start()
	{
		_opponentIcon.mainTexture = Resources.Load("2D/Texture/Card/main_gui_question_02") as Texture2D;
	}
	
	// Update is called once per frame
	void Update()
	{
		// A non-null name means a bundle load is pending; it is cleared once the texture is found,
		// which stops the polling.
		if (_spriteName != null) {
			Texture2D tex = null;
			tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), _spriteName) as Texture2D;
			if (tex != null) {
				_opponentIcon.mainTexture = tex;
				_spriteName = null;
			}
		}
	}

	public void Initialize(GameObject parent, daPlaceInfo info) {
		_animationItem = (this.gameObject.GetComponent<Animation>() as Animation);
		_parentObj = parent;
		_placeInfo = info;

		int section = info.gauntletSection;
		int path    = info.gauntletPath;
		int line    = 1;
		// e.g. section 3 and path 2 give 3.2.1; the last part is always 1.
		gauntlet_id = section.ToString() + '.' + path.ToString() + '.' + line.ToString();

		// PVP情報がまだ無い場合は閉じた状態にする
		if (DataManager.pvpInfo == null) {
			// Without PVP data the stop stays closed, and the portrait, enable flag and character
			// position are left as they are.
			SetState(LandmarkIcon.OpenState.Closed);
			return;
		}

		// 初期状態は、全てクローズで
		LandmarkIcon.OpenState state = LandmarkIcon.OpenState.Closed;
		if (info.enable == true) {
			state = LandmarkIcon.OpenState.Open;
		}

		// ガントレットでないときは勝利報酬受け取りフラグが立ってるので
		// sectionの番号+1個分までは開放していいですよ、ということにする
		daPVP.GauntletStepType subsubStep      = DataManager.pvpInfo.FinishedSubSubStep;
		bool isWaitGauntletTreasure            = (subsubStep == daPVP.GauntletStepType.GAUNTLET_TREASURE);
		bool isWaitGauntletFirstTreasure       = (DataManager.pvpInfo.FinishedStep == 0);
		bool isWaitGauntletVictoryTreasure     = (DataManager.pvpInfo.FinishedSubSubStep == daPVP.GauntletStepType.GAUNTLET_OPPONENT);
		int  currentGauntletSection = DataManager.pvpInfo.FinishedStep;
		if (isWaitGauntletFirstTreasure == true || isWaitGauntletTreasure == true) {
			// The current section moves one ahead when nothing is finished yet or a treasure step
			// is pending, e.g. FinishedStep 2 with GAUNTLET_TREASURE gives 3, so that section's
			// stop can open.
			currentGauntletSection += 1;
		}

		if (info.gauntletSection <= currentGauntletSection) {
			// 調査済みsectionと同じ値なら、タップ可能にしておく
			if (info.gauntletSection == currentGauntletSection && isWaitGauntletVictoryTreasure == false) {
				// A section at or below the current one opens only when it is the current one and
				// the last finished sub-step is not GAUNTLET_OPPONENT; its info.enable value is
				// overridden either way.
				state = LandmarkIcon.OpenState.Open;
			}

			// それ以外は閉じておく
			else {
				state = LandmarkIcon.OpenState.Closed;
			}

			// 伝達場所の顔は調査済み&クリア済みにしておく必要があるため
			daPVPOpponent victorytableOp = SetOpponentPortrait(state);
			if (victorytableOp != null) {
				if (victorytableOp.cleared == true) {
					// This writes to the daPlaceInfo passed in, so any other holder of that object
					// also sees the place as enabled.
					info.enable = true;
				}
			}
		}

		// キャラ位置情報更新
		CheckCharPosition();

		SetState(state);
	}
	public void SetOpponentRank(int rankNo) {
		_statusLabel.text = Text.Get("U_FriendlListItem_51");
		_statusValue.text = rankNo.ToString();
		Vector3 scale = _statusValue.transform.localScale;
		if (_statusValue.text.Length > _maxValTxtNum) {
			// e.g. a six-digit rank gives 26 * 4 / 6, about 17.3.
			scale.x = _defValFontSize * _maxValTxtNum / _statusValue.text.Length;
		}else {
			scale.x = _defValFontSize;
		}
		_statusValue.transform.localScale = scale;
	}
	public void SetOpponentIcon(CardInfo cInfo) {
		charaParameter param = DataManager.chara.get(cInfo.ID);
		// The job type is used directly as an index into both tables, so it must be 0 to 5.
		_jobPanel.spriteName = _jobPanelTable[(int)param.jobtype];
		_jobIcon.gameObject.SetActive(true);
		_jobIcon.spriteName = _jobIconTable[(int)param.jobtype];
		_jobIcon.MakePixelPerfect();
		// The card id, padded to five digits, names the icon, e.g. id 42 gives cha_2d_icon_00042;
		// Update assigns the texture once the load finishes.
		_spriteName = string.Format("cha_2d_icon_{0:D5}", cInfo.ID);
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", _spriteName);
	}

	public daPVPOpponent SetOpponentPortrait(LandmarkIcon.OpenState state) {
		// Whether the stop is open is passed to the search. The portrait uses the card in the
		// first slot of the main party form, and the icon and rank are left unchanged when no
		// opponent is found.
		daPVPOpponent op = DataManager.pvpInfo.SearchForOpponent(state == LandmarkIcon.OpenState.Open, gauntlet_id);
		if (op != null) {
			PartyForm party = op.getPartyForm();
			long[] mainDecks = party.mainForm;
			CardInfo cInfoIcon = op.GetCardInfoByIndex (mainDecks[0]);
			SetOpponentIcon(cInfoIcon);
			SetOpponentRank(op.rank);
		}
		return op;
	}

	// 最後に終えた地点がここなら、キャラ位置をこの地点にする
	private void CheckCharPosition() {
		// When the last finished point is this stop, LastFrom for the current sub area is set to
		// this place id and LastTo is set to -1.
		if (string.Equals(DataManager.pvpInfo.finished_state, gauntlet_id))
		{
			PlayerPrefs.SetInt("LastFrom" + SeqMap._currentSubAreaID.ToString(), _placeInfo.placeId);
			PlayerPrefs.SetInt("LastTo" + SeqMap._currentSubAreaID.ToString(), -1);
		}
	}

	// アイコンの状態をセットする
	public void SetState(LandmarkIcon.OpenState state) {
		switch(state) {
		case LandmarkIcon.OpenState.Open :
			_jobPanel.color = Color.white;
			_jobIcon.color = Color.white;
			_statusLabel.color = Color.white;
			_statusValue.color = Color.white;
			_opponentIcon.color = Color.white;
			
			if (_animationItem != null) {
				_animationItem.Play();
 			}
			
			// Only Open stops keep their collider enabled, so only they can be tapped.
			this.collider.enabled = true;
			break;
			
		case LandmarkIcon.OpenState.InfoOnly :
		case LandmarkIcon.OpenState.Closed :
			_jobPanel.color = _disabledColor;
			_jobIcon.color = _disabledColor;
			_statusLabel.color = Color.gray;
			_statusValue.color = Color.gray;
			_opponentIcon.color = _disabledColor;
			
			if (_animationItem != null) {
				_animationItem.Stop();
			}
			
			this.collider.enabled = false;
			break;
		}
		_curState = state;
	}
	
	public int GetID() {
		return _placeInfo.placeId;
	}
	
	public daPlaceInfo GetPlaceInfo() {
		return _placeInfo;
	}
	
	private void Tap() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");		 
		object[] param = new object[]{_placeInfo, _curState, this};
		// The receiver gets a three-element array: the place info, the current state, then this
		// icon.
		_parentObj.SendMessage("SelectTown", param, SendMessageOptions.DontRequireReceiver);
	}
}
