/*
 * Fills one row of a friend list. Initialize sets the name, rank, last play time, job plate and
 * buttons for the page type, then requests the character icon from a bundle. Update swaps the
 * blank icon for the loaded texture once it arrives, and closes an open character info object when
 * the Android back key is pressed. Taps reach the owner passed to Initialize through SendMessage,
 * with this item as the argument, and friendInfo gives the owner the row's data.
 */
using UnityEngine;



public class DisplayProfileItem : MonoBehaviour {

	public UITexture			_charaIcon;
	public UILabel				_friendName;
	public UILabel				_friendRank;
	public UILabel				_lastPlayTime;
	public UILabel				_statusLabel;
	public UILabel				_statusValue;
	public UISprite				_jobPanel;
	public UISprite				_jobIcon;
	public GameObject[]			_buttons;
	public UILabel[]			_buttonLabel;

	FriendInfo					_myInfo;
	string						_iconTexName;
	GameObject					_eventReciever;
	GameObject					_charaInfoObj;

	/// <summary>
	/// Indexed by the character's jobtype, so jobtype must be 0–5; index 5 gives a null sprite name
	/// in both tables.
	/// </summary>
	string[] _jobPanelTable		= {
									"main_gui_HelperJobPlate_Red",
									"main_gui_HelperJobPlate_Yellow",
									"main_gui_HelperJobPlate_Purple",
									"main_gui_HelperJobPlate_Green",
									"main_gui_HelperJobPlate_Blue",
									null,
								};

	string[] _jobIconTable		= {
									"main_gui_JobIcon00",
									"main_gui_JobIcon01",
									"main_gui_JobIcon02",
									"main_gui_JobIcon03",
									"main_gui_JobIcon04",
									null,
								};

	/// <summary>
	/// SetParamStatus keeps values of up to four characters at x scale 26 and narrows longer ones.
	/// </summary>
	readonly int _maxValTxtNum	= 4;
	readonly float _defValFontSize = 26;


	public FriendInfo friendInfo
	{
		get { return _myInfo; }
	}

	//-----------------------
	// MonoBehaviour methods
	//-----------------------
	void Awake()
	{
		_charaInfoObj			= null;
	}


	void Update()
	{
		// Polls each frame until the requested icon is in the bundle cache, then clears the name
		// to stop polling.
		if (_iconTexName != null) {
			Texture2D tex		= AssetBundleManager.Get().GetObject(typeof(Texture2D), _iconTexName) as Texture2D; 
			if (tex != null) {
				_charaIcon.enabled	= false;
				_charaIcon.mainTexture	= tex;
				_charaIcon.enabled	= true;

				_iconTexName		= null;
			}
		}

		// Back closes the info object only while one is open, input is not blocked and no common
		// dialog is on screen.
		if ((SequenceManager.IsAndroidBack()) && (_charaInfoObj != null) && (!SequenceManager.GetBlockFlag()) &&
			(GameObject.Find("Panel_Common") == null) && (GameObject.Find("Panel_Common(Clone)") == null)) {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			OnClickExit();
		}
	}


	//----------
	// Api
	//----------
	public void Initialize(FriendInfo info, GameObject owner, SeqFriend.PageType type)
	{
		_myInfo					= info;
		_eventReciever			= owner;
		// the prefab's two buttons with their labels
		for (int i = _buttons.Length; i < 2; i++) {
			System.Array.Resize(ref _buttons, i + 1);
			System.Array.Resize(ref _buttonLabel, i + 1);
			_buttons[i] = NGUITools.AddChild(gameObject);
			_buttons[i].name = "_buttons" + i;
			_buttonLabel[i] = NGUITools.AddChild<UILabel>(_buttons[i]);
		}
		// The blank icon shows until Update finds the bundle texture; card ID 7 requests
		// cha_2d_icon_00007.
		_iconTexName			= string.Format("cha_2d_icon_{0:D5}", info.card.ID);
		Object obj				= Resources.Load("2D/Texture/Common/cha_2d_icon_Blank");
		_charaIcon.mainTexture	= obj as Texture2D;
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", _iconTexName );

		_friendName.text		= info.name;
		_friendRank.text		= info.lv.ToString();
		_lastPlayTime.text		= DataManager.getDiffTime(info.lasttime, false);
		// Only search rows set a status value here, the level; other pages leave the status labels
		// unchanged.
		if( type == SeqFriend.PageType.Search )
			SetParamStatus(SeqFriend.SortType.Level);

		charaParameter chara	= DataManager.chara.get(info.card.ID);
		_jobPanel.spriteName	= _jobPanelTable[chara.jobtype];
		_jobIcon.spriteName		= _jobIconTable[chara.jobtype];
		_jobIcon.MakePixelPerfect();

		// Manage rows show one button, Notice and Search rows show two.
		switch( type ) {
		case SeqFriend.PageType.Manage:
			_buttons[ 1 ].SetActive( false );
			_buttons[ 0 ].SetActive( true );
			_buttonLabel[ 0 ].text	= Text.Get( "FriendListItem_652" );
			break;
		case SeqFriend.PageType.Notice:
			_buttons[ 1 ].SetActive( true );
			_buttons[ 0 ].SetActive( true );
			_buttonLabel[ 0 ].text	= Text.Get( "FriendListItem_653" );
			_buttonLabel[ 1 ].text	= Text.Get( "FriendListItem_654" );
			break;
		case SeqFriend.PageType.Search:
			_buttons[ 1 ].SetActive( true );
			_buttons[ 0 ].SetActive( true );
			_buttonLabel[ 0 ].text	= Text.Get( "FriendListItem_655" );
			_buttonLabel[ 1 ].text	= Text.Get( "FriendListItem_656" );
			// パネルドラッグを禁止する...
			UIDragPanelContents[] panelContents = GetComponentsInChildren<UIDragPanelContents>();
			foreach( UIDragPanelContents pc in panelContents ) {
				pc.enabled = false;
			}
			break;
		}
	}

	public void SetParamStatus(SeqFriend.SortType type)
	{
		int atk;
		switch (type) {
		case SeqFriend.SortType.Hp:
			_statusLabel.text	= Text.Get( "Common_HP" );  // HP
			_statusValue.text	= _myInfo.card.HP.ToString();
			break;
		case SeqFriend.SortType.Attack:
			_statusLabel.text	= Text.Get( "Common_ATK" ); // ATK
			// Weapon attack counts 100 per point, so ATK 1200 with weaponAttack 3 shows 1500.
			atk					= _myInfo.card.ATK + (_myInfo.card.weaponAttack * 100);
			_statusValue.text	= atk.ToString();
			break;
		default:
			_statusLabel.text	= Text.Get( "Common_Lvl" ); // Lvl
			_statusValue.text	= _myInfo.card.lv.ToString();
			break;
		}

		// ステータス数値の文字数に依存し、縮小。
		Vector3 scale = _statusValue.transform.localScale;
		// A five-character value such as 12345 gives 26 × 4 / 5 = 20.8; four characters or fewer
		// keep 26.
		scale.x = ( _statusValue.text.Length > _maxValTxtNum ) ? ( _defValFontSize * _maxValTxtNum / _statusValue.text.Length ) : _defValFontSize;
		_statusValue.transform.localScale = scale;
	}


	//--------------------
	// Callback methods
	//--------------------
	void OnClickAccept()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// The owner receives this item and can read its friendInfo.
		_eventReciever.SendMessage("Accept", this);
	}


	void OnClickReject()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_eventReciever.SendMessage("Reject", this);
	}


	void OnClickIcon()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_eventReciever.SendMessage("ShowInfo", this);
	}


	void OnClickExit()
	{
		// Does nothing unless a character info object is open.
		if (_charaInfoObj != null) {
			GameObject.Destroy(_charaInfoObj);
			_charaInfoObj		= null;
		}
	}

}
