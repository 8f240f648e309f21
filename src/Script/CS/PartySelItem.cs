/*
 * Shows one party as a row of seven character slots: four main and two sub members from the
 * player's saved party form, then a helper in the last slot, along with the party's number and
 * total cost. Either Initialize overload first calls InitPartyData, which fills slots 0 to 5 and
 * records each card ID in _idList, and then fills slot 6 with a friend helper or a special guest.
 * SetCharaIcon must come after Initialize, because its coroutine reads _texManager and _idList to
 * swap the blank placeholders for real icons. If the inspector leaves the first icon unassigned,
 * Awake builds the slot widgets in code.
 */
using UnityEngine;
using System.Collections;

public class PartySelItem : MonoBehaviour
{
	/// <summary>
	/// Slot layout used throughout: indices 0-3 are main members, 4-5 are sub members, and 6 is the
	/// helper.
	/// </summary>
	const int _iconNum = 7;	// ヘルパーを含めた全キャラ数

	public UITexture[] _charaIcon = new UITexture[ _iconNum ];
	public UISprite[] _charaIconEmpty = new UISprite[ _iconNum ];
	public UISprite[] _charaPlate = new UISprite[ _iconNum ];
	public UISprite[] _charaJob = new UISprite[ _iconNum ];
	public UILabel[] _charaLevel = new UILabel[ _iconNum ];
	public UILabel[] _charaStat = new UILabel[ _iconNum ];
	public GameObject _friendInfo = null;
	public GameObject _helperInfo = null;
	public GameObject _labelHelper = null;
	public GameObject _labelSpGuest = null;
	public Transform _helperInfoBase = null;
	public UILabel _helperInfoTxt = null;
	public UILabel[] _txtPartyNo = null;
	public UILabel _txtPartyCost = null;

	/// <summary>
	/// Indexed by charaParameter.jobtype, and the same index also picks from _jobIconTable, so the
	/// two tables must stay in the same order.
	/// </summary>
	readonly string[] _jobPanelTable = new string[]
	{
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
		"main_gui_HelperJobPlate_Green",
		"main_gui_HelperJobPlate_Blue",
		null
	};

	readonly string[] _jobIconTable = new string[]
	{
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
		"main_gui_JobIcon04",
		null
	};

	/// <summary>
	/// Plate sprite given to a slot that has no card.
	/// </summary>
	readonly string _jobPanelBlank = "main_gui_HelperJobPlate_White";

	readonly string _helperFriendInfo = Text.Get("U_PartySelItem_77");
	readonly string _helperSpGuestInfo = Text.Get("PartySelItem_v2_504");
	
	/// <summary>
	/// These widths are written to the x scale of _helperInfoBase, so the background matches
	/// whichever info text is shown.
	/// </summary>
	readonly float _frendInfoWidth = 580.0f;
	readonly float _spGuestInfoWidth = 525.0f;

	MapTextureManager _texManager = null;
	/// <summary>
	/// Holds one card ID per slot, with -1 meaning the slot is empty; SetTexture skips any negative
	/// entry.
	/// </summary>
	int[] _idList = null;
	Texture2D _texBlank = null;
	Texture2D _texEmpty = null;
	int _partyIdx = 0;

	void Awake()
	{
        _texBlank = null;
        _texEmpty = null;
		// The ID list is allocated here, so Initialize and SetTexture can only run after Awake.
		_idList = new int[ _iconNum ];
		_partyIdx = 0;
		if ( _charaIcon[ 0 ] == null ) MakeSlots();
	}

	// The prefab's seven character slots (the empty icon hidden) and its two party number labels
	void MakeSlots()
	{
		for ( int i = 0; i < _iconNum; ++i )
		{
			GameObject slot = NGUITools.AddChild( gameObject );
			slot.name = "_slot" + i;
			_charaIcon[ i ] = NGUITools.AddChild<UITexture>( slot ); _charaIconEmpty[ i ] = NGUITools.AddChild<UISprite>( slot ); _charaPlate[ i ] = NGUITools.AddChild<UISprite>( slot );
			_charaJob[ i ] = NGUITools.AddChild<UISprite>( slot ); _charaLevel[ i ] = NGUITools.AddChild<UILabel>( slot ); _charaStat[ i ] = NGUITools.AddChild<UILabel>( slot );
			_charaIconEmpty[ i ].gameObject.SetActive( false );
			_charaIcon[ i ].name = "_charaIcon";
			_charaIconEmpty[ i ].name = "_charaIconEmpty";
			_charaPlate[ i ].name = "_charaPlate";
			_charaJob[ i ].name = "_charaJob";
			_charaLevel[ i ].name = "_charaLevel";
			_charaStat[ i ].name = "_charaStat";
		}
		// If the inspector gave no party number labels, two are created so that both indices
		// written below exist.
		if ( _txtPartyNo.Length == 0 ) _txtPartyNo = new UILabel[] { NGUITools.AddChild<UILabel>( gameObject ), NGUITools.AddChild<UILabel>( gameObject ) };
		_txtPartyNo[ 0 ].name = _txtPartyNo[ 1 ].name = "_txtPartyNo";
	}

	void OnDestroy()
	{
		// Stops the coroutine by the same string name that SetCharaIcon uses to start it, so no
		// icon is assigned after this item is destroyed.
		StopCoroutine( "SetTexture" );
	}
	
	// フレに申請してきたヘルパーの表示初期化
	public void Initialize( MapTextureManager texManager, int partyIdx, FriendInfo helper )
	{
		InitPartyData( texManager, partyIdx );

		// The helper always goes in slot 6 and shows the blank texture until SetTexture loads its
		// icon.
		_idList[ 6 ] = helper.card.ID;
		charaParameter param = DataManager.chara.get( helper.card.ID );
		_charaPlate[ 6 ].spriteName = _jobPanelTable[ param.jobtype ];
		_charaJob[ 6 ].spriteName = _jobIconTable[ param.jobtype ];
		_charaJob[ 6 ].MakePixelPerfect();
		_charaLevel[ 6 ].text = helper.card.lv.ToString();
		_charaIcon[ 6 ].mainTexture = _texBlank;

		_labelHelper.SetActive( true );
		_labelSpGuest.SetActive( false );
			
		// A friend helper shows the friend panel; any other helper shows the generic info panel
		// with request text at the 580 width.
		if ( helper.isFriend == true )
		{
			_friendInfo.SetActive( true );
			_helperInfo.SetActive( false );
		}
		else
		{
			_friendInfo.SetActive( false );
			_helperInfo.SetActive( true );
			_helperInfoTxt.text = _helperFriendInfo;
			Vector3 scale = _helperInfoBase.localScale;
			scale.x = _frendInfoWidth;
			_helperInfoBase.localScale = scale;
		}
	}

	// 救援要請用ヘルパーの表示初期化
	public void Initialize( MapTextureManager texManager, int partyIdx, FixedHelperData spGuest )
	{
		InitPartyData( texManager, partyIdx );

		_idList[ 6 ] = spGuest.cid;
		charaParameter param = DataManager.chara.get( spGuest.cid );
		_charaPlate[ 6 ].spriteName = _jobPanelTable[ param.jobtype ];
		_charaJob[ 6 ].spriteName = _jobIconTable[ param.jobtype ];
		_charaJob[ 6 ].MakePixelPerfect();
		_charaLevel[ 6 ].text = spGuest.lv.ToString();
		_charaIcon[ 6 ].mainTexture = _texBlank;

        _labelHelper.SetActive(false);
        _labelSpGuest.SetActive(true);
		_friendInfo.SetActive( false );
		_helperInfo.SetActive( true );
		_helperInfoTxt.text = _helperSpGuestInfo;
		Vector3 scale = _helperInfoBase.localScale;
		scale.x = _spGuestInfoWidth;
		_helperInfoBase.localScale = scale;
	}

	/// <summary>
	/// Both placeholder textures are loaded only once, and later calls reuse them; the party number
	/// labels and the cost label are rewritten on every call.
	/// </summary>
	void InitPartyData( MapTextureManager texManager, int partyIdx )
	{
		_texManager = texManager;
		_partyIdx = partyIdx;

		if ( _texBlank == null )
		{
			_texBlank = Resources.Load( "2D/Texture/Common/cha_2d_icon_Blank" ) as Texture2D;
		}
		if ( _texEmpty == null )
		{
			_texEmpty = Resources.Load( "2D/Texture/Card/cha_2d_icon_empty" ) as Texture2D;
		}
	
		_txtPartyNo[ 0 ].text = Text.Get( "Common_Party" ) + PartyManager._noStr[ partyIdx ];
		_txtPartyNo[ 1 ].text = Text.Get( "Common_Party" ) + PartyManager._noStr[ partyIdx ];
	
		// Sub members go into the slots after the main ones; for example, subForm[1] lands in slot
		// 1 + 4 = 5.
		int mainCardNum = 4;
		int subCardNum = 2;
		int cardID = -1;
		CardInfo card = null;
		charaParameter param = null;
		
		int cost = 0;
		
		PartyForm formData = DataManager.user.player.GetPartyForm( partyIdx );

		for ( int i = 0; i < mainCardNum; ++i )
		{
			// The ID is reset on every pass, so a slot that finds no card does not inherit the
			// previous slot's ID.
			cardID = -1;
			// A slot counts as empty when the form array is null, is too short for this index, or
			// the index does not resolve to a card; cardID then stays -1 and the blank branch
			// below runs.
			if ( formData.mainForm != null && formData.mainForm.Length > i )
			{
				card = DataManager.user.player.GetCardInfoByIndex( formData.mainForm[ i ] );
				if ( card != null )
				{
					cardID = card.ID;
					param = DataManager.chara.get( card.ID );
					_charaPlate[ i ].spriteName = _jobPanelTable[ param.jobtype ];
					_charaJob[ i ].spriteName = _jobIconTable[ param.jobtype ];
					_charaJob[ i ].MakePixelPerfect();
					_charaLevel[ i ].text = card.lv.ToString();
					_charaIcon[ i ].mainTexture = _texBlank;
					_charaJob[ i ].gameObject.SetActive( true );
					_charaLevel[ i ].gameObject.SetActive( true );
					_charaStat[ i ].gameObject.SetActive( true );
					_charaIcon[ i ].gameObject.SetActive( true );
					_charaIconEmpty[ i ].gameObject.SetActive( false );

					// Only filled main and sub slots add to the cost, and the helper is never
					// counted; for example, members costing 10, 12 and 8 give a total of 30.
					cost += param.cost;
				}
			}
			
			// This hides the job, level and status widgets and shows the empty icon sprite instead
			// of the texture.
			if ( cardID == -1 )
			{
				_charaPlate[ i ].spriteName = _jobPanelBlank;
				_charaJob[ i ].gameObject.SetActive( false );
				_charaLevel[ i ].gameObject.SetActive( false );
				_charaStat[ i ].gameObject.SetActive( false );
				_charaIcon[ i ].mainTexture = _texEmpty;
				_charaIcon[ i ].gameObject.SetActive( false );
				_charaIconEmpty[ i ].gameObject.SetActive( true );
			}
			
			_idList[ i ] = cardID;
		}
		for ( int i = 0; i < subCardNum; ++i )
		{
			cardID = -1;
			if ( formData.subForm != null && formData.subForm.Length > i )
			{
				card = DataManager.user.player.GetCardInfoByIndex( formData.subForm[ i ] );
				if ( card != null )
				{
					cardID = card.ID;
					param = DataManager.chara.get( card.ID );
					_charaPlate[ i + mainCardNum ].spriteName = _jobPanelTable[ param.jobtype ];
					_charaJob[ i + mainCardNum ].spriteName = _jobIconTable[ param.jobtype ];
					_charaJob[ i + mainCardNum ].MakePixelPerfect();
					_charaLevel[ i + mainCardNum ].text = card.lv.ToString();
					_charaIcon[ i + mainCardNum ].mainTexture = _texBlank;
					_charaJob[ i + mainCardNum ].gameObject.SetActive( true );
					_charaLevel[ i + mainCardNum ].gameObject.SetActive( true );
					_charaStat[ i + mainCardNum ].gameObject.SetActive( true );
					_charaIcon[ i + mainCardNum ].gameObject.SetActive( true );
					_charaIconEmpty[ i + mainCardNum ].gameObject.SetActive( false );

					cost += param.cost;
				}
			}
			
			if ( cardID == -1 )
			{
				_charaPlate[ i + mainCardNum ].spriteName = _jobPanelBlank;
				_charaJob[ i + mainCardNum ].gameObject.SetActive( false );
				_charaLevel[ i + mainCardNum ].gameObject.SetActive( false );
				_charaStat[ i + mainCardNum ].gameObject.SetActive( false );
				_charaIcon[ i + mainCardNum ].mainTexture = _texEmpty;
				_charaIcon[ i + mainCardNum ].gameObject.SetActive( false );
				_charaIconEmpty[ i + mainCardNum ].gameObject.SetActive( true );
			}
			
			_idList[ i + mainCardNum ] = cardID;
		}
		
		_txtPartyCost.text = Text.Get( "PartySelItem_v2_505" ) + cost;
	}

	public void SetCharaIcon()
	{
		// The coroutine is started by string name so that OnDestroy can stop it by that name.
		StartCoroutine( "SetTexture" );
	}

	public int GetPartyIdx()
	{
		return _partyIdx;
	}

	/// <summary>
	/// Works through the slots in order and retries every frame until the texture manager returns
	/// the icon for that slot's ID, so a slow icon holds back all later slots.
	/// </summary>
	IEnumerator SetTexture()
	{
		Texture2D tex = null;

		for ( int i = 0; i < _idList.Length; ++i )
		{
			if ( _idList[i] < 0 )
			{
				continue;
			}

			tex = null;
			while ( tex == null )
			{
				tex = _texManager.GetIconTexture( _texManager.GetIconTexName( _idList[ i ] ) );
				yield return null;
			}

			_charaIcon[ i ].enabled = false;	// エディタだとdisabledにしないと反映されない
			_charaIcon[ i ].mainTexture = tex;
			_charaIcon[ i ].enabled = true;

			// Yields after each assignment, so at most one icon is swapped per frame.
			yield return null;
		}

		yield return null;
	}
}
