/*
 * Drives one landmark icon on the town map. Initialize fills in the label, icon sprite,
 * notification counter and bar from a daPlaceInfo, lays out the anchor transforms around the
 * sprite, then picks an OpenState from the place type and global DataManager data and applies it
 * through SetState. The chosen state is also written back into info.enable, so the caller's place
 * data changes with it. SetState only tints the sprite and label base; the stored state travels
 * with the place info and this icon in the SelectTown message that Tap sends to the parent object.
 * Initialize has to run before SetNextIcon, GetID or Tap, since they read the place info and
 * parent it stores, and DestroyIcon clears both again.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// LandmarkIcon.
/// </summary>
public class LandmarkIcon : MonoBehaviour
{
	/// <summary>State.</summary>
	public enum OpenState
	{
		Open = 0,		// 開放.
		InfoOnly = 1,	// 情報のみ.
		Closed = 2,		// 閉鎖.

		Max,
	}

	public UISprite _sprite;
	public UISprite _labelBase;
	public UILabel _labelName;
	public UILabel _questNum;
	/// <summary>
	/// Hidden in Awake and shown only through SetEventEffect.
	/// </summary>
	public GameObject _nullEventEffect = null;
	/// <summary>
	/// These anchors are repositioned by AdjustPosition from the sprite's scaled size, so they
	/// follow whatever icon SetLandmarkType picked.
	/// </summary>
	public Transform _nullIcon;
	public Transform _nullCounter;
	public Transform _nullNext;
	public Transform _nullBar;

	public UIAtlas _iconAtlas1;

	private GameObject _parentObj;
	private UIDragObject _dragObj;
	private daPlaceInfo _placeInfo;
	private OpenState _curState;
	/// <summary>
	/// Created on demand by SetNextIcon; IsNextMainPlace is true only while it exists and is
	/// active.
	/// </summary>
	private GameObject _nextIcon;
	[SerializeField] private UISprite _animIcon;	// アニメ用アイコン.
	[SerializeField] private GameObject _glowIcon;	// アニメ用グロー.

	/// <summary>
	/// Grey tint that SetState gives the sprite for both InfoOnly and Closed.
	/// </summary>
	private readonly Color _disabledColor = new Color(0.353f, 0.353f, 0.353f, 1.0f);
	/// <summary>
	/// Built in Initialize as "section.path.0" and compared with the finished state in
	/// CheckCharPosition.
	/// </summary>
	private string gauntlet_id = string.Empty;

	/// <summary>
	/// 初期化処理.
	/// </summary>
	private void Awake()
	{
		// Initialize sets enabled and target on this component, so the sprite object must carry a
		// UIDragObject.
		this._dragObj = this._sprite.gameObject.GetComponent<UIDragObject>();
		this._nextIcon = null;
		this._nullEventEffect.SetActive(false);
		// SetQuestNum hides the label's parent, so if the label sat directly under this icon a
		// zero count would deactivate the whole icon; moving it under the counter anchor limits
		// that to the counter group.
		if (this._questNum.transform.parent == this.transform) this._questNum.transform.parent = this._nullCounter;	// the prefab's counter holds the number
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="parent">親オブジェクト.</param>
	/// <param name="info">場所情報.</param>
	public void Initialize(GameObject parent, daPlaceInfo info, Transform dragTarget)
	{
		this._parentObj = parent;
		this._placeInfo = info;
		// During the tutorial the icon cannot be dragged; otherwise dragging moves the given
		// target.
		if( SequenceManager.IsTutorial() == true)
		{	/* チュートリアル関連 */
			this._dragObj.enabled = false;
		}
		else
		{
			this._dragObj.enabled = true;
			this._dragObj.target = dragTarget;
		}
		// Order matters here: SetLandmarkType rescales the sprite and the bar's active state is
		// set before AdjustPosition reads both, and AdjustPosition only moves the bar if it is
		// active at that point.
		this.SetLabel( info.name);
		this.SetLandmarkType( info.icon);
		this.SetQuestNum( info.notifications);
		if(info.gacha > 0)	this._nullBar.gameObject.SetActive(true);
		else	this._nullBar.gameObject.SetActive(false);
		this.AdjustPosition();
		// Places that match none of the type branches below keep this result: InfoOnly, or Open
		// when info.enable is already true.
		OpenState _state = OpenState.InfoOnly;

		if (info.enable == true) {
			_state = OpenState.Open;
		}

		int section = info.gauntletSection;
		int path = info.gauntletPath;
		int stage = 0;
		// For example, section 3 and path 2 give "3.2.0".
		gauntlet_id = section.ToString() + '.' + path.ToString() + '.' + stage.ToString();

		if (info.placeType == PlaceType.GauntletStart) {
			// Without PvP data the start point is closed and disabled, and the early return also
			// skips CheckCharPosition, which reads that data.
			if (DataManager.pvpInfo == null) {
				info.enable = false;
				this.SetState(OpenState.Closed);
				return;
			}


			daPVP.GauntletStepType step = DataManager.pvpInfo.FinishedSubSubStep;
			// A finished step of 0 is counted as 1, so section 1 opens on a fresh start; finished
			// step 2 opens sections 1 and 2.
			bool isFirst = DataManager.pvpInfo.FinishedStep == 0;
			int clearStep = DataManager.pvpInfo.FinishedStep;
			if (isFirst) {
				clearStep++;
			}

			if (info.gauntletSection <= clearStep) {
				if (info.placeType == PlaceType.GauntletTreasure) {
					if (step == daPVP.GauntletStepType.GAUNTLET_OPPONENT) {
						_state = OpenState.Open;
						if (step == daPVP.GauntletStepType.GAUNTLET_TREASURE || info.gauntletSection < clearStep) {
							info.enable = true;
						}
					}
				} else if (info.placeType == PlaceType.GauntletStart) {
					_state = OpenState.Open;
					// The open start point also gets its sprite collider turned off and its place
					// marked enabled.
					this._sprite.collider.enabled = false;
					info.enable = true;
				}
			} 
			// Runs for every gauntlet start point when PvP data exists, whatever its section.
			this.CheckCharPosition();
		} else if (info.placeType == PlaceType.GauntletLandmark) {
			if (DataManager.gameinfo.gauntlet.status == 1) {
				// Opens when the status is 1 and the required rank is at most the player level,
				// for example rank 10 with level 12.
				if (DataManager.gameinfo.gauntlet.rank <= DataManager.user.player.lv) {
					_state = OpenState.Open;
					info.enable = true;
					// アニメ用アイコン.
					this._animIcon.spriteName = "main_gui_MapIcon_GauntletMini_01";
					this._nullBar.gameObject.SetActive(true);
				} else {
					_state = OpenState.Closed;
					info.enable = false;
				}
			} else {
				_state = OpenState.Closed;
				info.enable = false;
			}
		} else if (info.placeType == PlaceType.Blacksmith) {
			// アニメ用アイコン.
			this._animIcon.spriteName = "main_gui_MapIcon_CraftingMini";
			this._nullBar.gameObject.SetActive(true);

			_state = OpenState.Open;
			info.enable = true;
		} else if (info.placeType == PlaceType.Arena) {
			// The arena follows the same rank-versus-level rule but reads statusv2.
			if (DataManager.gameinfo.arena.statusv2 == 1 && DataManager.gameinfo.arena.rank <= DataManager.user.player.lv) {
				_state = OpenState.Open;
				info.enable = true;
				// アニメ用アイコン.
				this._animIcon.spriteName = "main_gui_MapIcon_ArenaMini_01";
				this._nullBar.gameObject.SetActive(true);

				// The glow shows only when the challenge timer has run out and challenges remain.
				if((DataManager.gameinfo.arena.challenge_time <= 0) && (DataManager.gameinfo.arena.challenge_left > 0)){
					this._glowIcon.SetActive(true);
				}else{
					this._glowIcon.SetActive(false);
				}
			} else {
				_state = OpenState.Closed;
				info.enable = false;
			}
		} else if (info.placeType == PlaceType.BlacksmithQuest) {
			_state = OpenState.Open;
			info.enable = true;
		}

		// SetState only tints; the open flag on info was already written in the branches above.
		this.SetState( _state);
	}

	/// <summary>
	/// オブジェクト破棄.
	/// </summary>
	public void DestroyIcon()
	{
		// Deactivated first so the marker disappears immediately, then destroyed and forgotten.
		if( this._nextIcon != null) {
			this._nextIcon.SetActive( false);
			NGUITools.Destroy( this._nextIcon);
			this._nextIcon = null;
		}
		// After this, GetID, Tap and SetNextIcon(true) would dereference a null place or parent.
		this._parentObj = null;
		this._placeInfo = null;
	}

	/// <summary>
	/// アイコンを設定する.
	/// </summary>
	public void SetLandmarkType(int type)
	{
		// Type 0 hides the sprite and skips all rescaling.
		if(type == 0) { this._sprite.enabled = false; return; }
		this._sprite.enabled = true;
		this._sprite.atlas = this._iconAtlas1;

		Vector3 _befLS = this._sprite.transform.localScale;
		this._sprite.MakePixelPerfect();
		Vector3 _curLS = this._sprite.transform.localScale;
		// Keeps the current scale factor across the sprite swap: a sprite shown at 60 wide whose
		// pixel-perfect width is 120 gives 0.5, so a new sprite 100 wide ends up 50; the x factor
		// is applied to every axis.
		float _addX = _befLS.x / _curLS.x;

		// Type 5 gives "map_icon_05".
		this._sprite.spriteName = string.Format("map_icon_{0:D2}", type);
		this._sprite.MakePixelPerfect();

		Vector3 _setLS = this._sprite.transform.localScale;
		_setLS *= _addX;
		this._sprite.transform.localScale = _setLS;
		
	}

	/// <summary>
	/// ラベルを設定する.
	/// </summary>
	/// <param name="txt">テキスト.</param>
	public void SetLabel(string txt)
	{
		this._labelName.text = txt;

		// Label width in screen units plus 20 of padding; a relative width of 4 at scale 24 gives
		// 96 + 20 = 116.
		float _width = this._labelName.relativeSize.x * this._labelName.transform.localScale.x + 20f;	// 余裕を持つ.
		Vector3 _ls = this._labelBase.transform.localScale;
		_ls.x = _width;
		this._labelBase.transform.localScale = _ls;
	}

	/// <summary>
	/// クエスト数を設定する.
	/// </summary>
	/// <param name="num">クエスト数.</param>
	public void SetQuestNum(int num)
	{
		// Zero hides the whole counter group (the label's parent); any other value, including
		// negatives, shows it.
		if (num == 0)
			this._questNum.transform.parent.gameObject.SetActive(false);
		else {
			this._questNum.transform.parent.gameObject.SetActive(true);
			this._questNum.text = num.ToString();
		}
	}

	/// <summary>
	/// イベント発生エフェクトを設定する.
	/// </summary>
	public void SetEventEffect()
	{
		this._nullEventEffect.SetActive(true);
	}

	/// <summary>
	/// 状態を設定する.
	/// </summary>
	/// <param name="state">状態.</param>
	public void SetState(OpenState state)
	{
		switch (state) {
		case OpenState.Open:
			this._sprite.color = Color.white;
			this._labelBase.color = Color.white;
			break;

		case OpenState.InfoOnly:
		case OpenState.Closed:
			this._sprite.color = this._disabledColor;
			this._labelBase.color = Color.gray;
			break;
		}

		// Returned by GetState and passed to the parent in Tap.
		this._curState = state;
	}

	/// <summary>
	/// 次のメインのアイコンを設定する.
	/// </summary>
	/// <param name="set">表示有無.</param>
	/// <param name="_rootObj">親.</param>
	public void SetNextIcon(bool set, GameObject _rootObj)
	{
		if( set) {	// 表示.
			// Reuses an existing marker instead of instantiating another one.
			if( this._nextIcon == null) {
				this._nextIcon = NGUITools.AddChild(_rootObj, Resources.Load("2D/Prefab/Map/Null_NextIcon") as GameObject);
				// The name uses area and place ids, so Initialize must have supplied the place
				// info.
				this._nextIcon.name = "NextIcon_" + this._placeInfo.areaId + "_" + this._placeInfo.placeId;
			} else {
				this._nextIcon.SetActive( true);
			}
			// The world position is copied on every call, so the marker follows the anchor if the
			// icon moved.
			this._nextIcon.transform.position = this._nullNext.position;
		} else {	// 破棄.
			if( this._nextIcon != null) {
				this._nextIcon.SetActive( false);
				NGUITools.Destroy( this._nextIcon);
				this._nextIcon = null;
			}
		}
	}

	/// <summary>
	/// 状態を取得する.
	/// </summary>
	public OpenState GetState()
	{
		return this._curState;
	}

	/// <summary>
	/// IDを取得する.
	/// </summary>
	public int GetID()
	{
		return this._placeInfo.placeId;
	}

	/// <summary>
	/// 場所情報を取得する.
	/// </summary>
	public daPlaceInfo GetPlaceInfo()
	{
		return this._placeInfo;
	}

	/// <summary>
	/// 次のメインかどうか.
	/// </summary>
	public bool IsNextMainPlace()
	{
		return ( this._nextIcon != null) && this._nextIcon.gameObject.activeSelf;
	}

	/// <summary>
	/// アイコン位置調整.
	/// </summary>
	private void AdjustPosition()
	{
		Vector3 _pos;
		Vector3 _scale = this._nullIcon.localScale;
		float _height = this._sprite.transform.localScale.y * _scale.y;
		float _width = this._sprite.transform.localScale.x * _scale.x;
		float _halfHeight = _height / 2.0f;
		float _halfWidth = _width / 2.0f;

		_pos = this._nullIcon.localPosition;
		// For a 100 by 80 sprite at anchor scale 1, halfWidth is 50 and halfHeight 40: the icon
		// anchor goes to y 20, the counter to (40, 50), the bar to (-40, 50) and the next marker
		// to y 40.
		_pos.y = _halfHeight - 20.0f;
		this._nullIcon.localPosition = _pos;
		_pos = this._nullCounter.localPosition;
		_pos.x = _halfWidth - 10.0f;
		_pos.y = _halfHeight + 10.0f;
		this._nullCounter.localPosition = _pos;

		// イベントバー.
		if (this._nullBar.gameObject.activeSelf) {
			_pos = this._nullBar.localPosition;
			_pos.x = (-_halfWidth + 10.0f);
			_pos.y = (_halfHeight + 10.0f);
			this._nullBar.localPosition = _pos;
		}

		_pos = this._nullNext.localPosition;
		// The next marker sits 10 below the counter, so the counter must be placed first.
		_pos.y = this._nullCounter.localPosition.y - 10.0f;
		this._nullNext.localPosition = _pos;


	}

	/// <summary>
	/// タップされた.
	/// </summary>
	private void Tap()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// メニューに通知する.
		object[] param = new object[3] { this._placeInfo, this._curState, this };
		// DontRequireReceiver makes the message silently ignored if the parent has no SelectTown.
		this._parentObj.SendMessage("SelectTown", param, SendMessageOptions.DontRequireReceiver);
	}

	private void CheckCharPosition() {
		// When the PvP finished state equals this place's id, this place is stored as the last
		// origin for the current sub-area and the destination is reset to -1.
		if (string.Equals(DataManager.pvpInfo.finished_state, gauntlet_id)) {
			PlayerPrefs.SetInt("LastFrom" + SeqMap._currentSubAreaID.ToString(), this._placeInfo.placeId);
			PlayerPrefs.SetInt("LastTo" + SeqMap._currentSubAreaID.ToString(), -1);
		}
	}
}
