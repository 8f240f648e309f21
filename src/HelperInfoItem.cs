/*
 * Shows one helper entry in a selection list, fed either by a FriendInfo (a player helper) or by a
 * FixedHelperData (a special guest). Both InitHelperItem paths go through SetHelperData, which
 * records the parent and texture source, shows a blank placeholder and stores the icon name in
 * _spriteName. Update then polls each frame until that texture can be fetched and swaps it in.
 * Taps are forwarded to the parent object given at init through SendMessage, so an Init call must
 * come first.
 */
using UnityEngine;

public class HelperInfoItem : MonoBehaviour
{
	public UITexture		_charaIcon;
	public UILabel			_helperName;
	public UILabel			_helperRank;
	public UILabel			_timeTitle;
	public UILabel			_lastPlayTime;
	public UILabel			_statusLabel;
	public UILabel			_statusValue;

	public GameObject		_nullFriendInfo;
	public GameObject		_friendPlate;
	public GameObject		_spGuestPlate;
	public GameObject		_bonusPlate;
	public UILabel			_bonusNum;
	public UILabel			_bonusNum2;
	public UISprite			_jobPanel;
	public UISprite			_jobIcon;
	public GameObject		_selectButton;
	public BoxCollider		_baseCollider;
	public BoxCollider		_iconCollision;

	private MapTextureManager _texManager;
	/// <summary>
	/// Non-null means an icon is still pending; Update clears it once a texture arrives.
	/// </summary>
	private string		_spriteName = null;
	/// <summary>
	/// Each Init sets one of these two and nulls the other; OnClickPanel and OnClickIcon branch on
	/// which one is set.
	/// </summary>
	private FriendInfo 	_helper = null;
	private FixedHelperData _fixedHelper = null;

	private GameObject 	_parentObj;
	/// <summary>
	/// Indexed by charaParameter.jobtype in SetHelperData, so a jobtype outside 0–5 throws
	/// IndexOutOfRangeException.
	/// </summary>
	private string[] _jobPanelTable = new string[]{
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
		"main_gui_HelperJobPlate_Green",
		"main_gui_HelperJobPlate_Blue",
		null,
	};
	private string[] _jobIconTable = new string[]{
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
		"main_gui_JobIcon04",
		null,
	};
	/// <summary>
	/// Values longer than four characters get their x-scale shrunk proportionally: "12345" gives
	/// 26*4/5 = 20.8, while "999" keeps 26.
	/// </summary>
	private readonly int _maxValTxtNum = 4;
	private readonly float _defValFontSize = 26f;

	/// <summary>
	/// The texture source follows whether a MapTextureManager was given; an icon that never
	/// resolves leaves the placeholder up and keeps polling.
	/// </summary>
	void Update(){
		if (_spriteName != null){
			Texture2D tex = null;
			if (_texManager == null) {
				tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), _spriteName, null) as Texture2D;
			} else {
				tex = _texManager.GetIconTexture(_spriteName);
			}
			if (tex != null){
				_charaIcon.enabled = false;
				_charaIcon.mainTexture = tex;
				_charaIcon.enabled = true;
				_spriteName = null;
			}
		}
	}

	/// <summary>
	/// Without a texture manager the icon is requested from the asset bundle instead.
	/// </summary>
	public void InitHelperItem(GameObject parent, FriendInfo helper, bool isOffer) { InitHelperItem(null,parent,helper,isOffer); }
	public void InitHelperItem(MapTextureManager texManager, GameObject parent, FriendInfo helper, bool isOffer)
	{
		_helper = helper;
		_fixedHelper = null;
		SetHelperData(texManager,parent,_helper.card.ID);
		_nullFriendInfo.SetActive(true);
		
		_helperName.text = _helper.name;
		_helperRank.text = _helper.lv.ToString();

		SetHelperStatus(PanelHelperSelect.eInfoType.Level);

		_lastPlayTime.text = DataManager.getDiffTime( helper.lasttime, false );

		_spGuestPlate.SetActive( false );
		_friendPlate.SetActive( helper.isFriend );
		
		HelperType helperType = HelperType.NonFriend;
		if(helper.isFriend ){
			helperType = HelperType.Friend;
		}
		// The bonus differs for friends and non-friends, and the plate is hidden in offer mode or
		// when the bonus is zero or negative.
		int bonus = DataManager.config.battleArcanaPoint(helperType);
		if(!isOffer && bonus > 0 ){
			_bonusPlate.SetActive( true );
			_bonusNum.text	=	"+" + bonus.ToString();
			_bonusNum2.text	=	_bonusNum.text;
		}else{
			_bonusPlate.SetActive( false );
		}
		
		// In offer mode a zero-size icon collider keeps icon taps from registering.
		if(isOffer ){
			_selectButton.SetActive( false );
			_iconCollision.size = Vector3.zero;
			_charaIcon.shader = Shader.Find("Unlit/Transparent Colored");
		}
		
	}

	public void InitHelperItem(GameObject parent, FixedHelperData helper) { InitHelperItem(null,parent,helper); }
	/// <summary>
	/// Fixed helpers take their name from the chara table, falling back to a localized text when
	/// cid has no entry. Level is written directly because SetHelperStatus reads _helper, which is
	/// null here.
	/// </summary>
	public void InitHelperItem(MapTextureManager texManager, GameObject parent, FixedHelperData helper)
	{
		_helper = null;
		_fixedHelper = helper;
		SetHelperData(texManager,parent,helper.cid);
		_nullFriendInfo.SetActive(false);

		charaParameter data = DataManager.chara.get(helper.cid);
		string name = Text.Get("BattleManager_v2_46");
		if (data != null) {
			name = data.name;
		}
		_helperName.text = name;
		
		_statusLabel.text = "Lv.";
		_statusValue.text = helper.lv.ToString();
		Vector3 tempScale = _statusValue.transform.localScale;
		if( _statusValue.text.Length > _maxValTxtNum){
			tempScale.x = _defValFontSize*_maxValTxtNum/ _statusValue.text.Length;
		}else{
			tempScale.x = _defValFontSize;
		}
		_statusValue.transform.localScale = tempScale;

		_spGuestPlate.SetActive( true );
		_friendPlate.SetActive( false );
		
		int bonus = DataManager.config.battleArcanaPoint(HelperType.SpGuest);
		if( bonus > 0 ){
			_bonusPlate.SetActive( true );
			_bonusNum.text	=	"+" + bonus.ToString();
			_bonusNum2.text	=	_bonusNum.text;
		}else{
			_bonusPlate.SetActive( false );
		}
	}
	
	void SetHelperData(MapTextureManager texManager, GameObject parent, int cid)
	{
		_texManager = texManager;
		_parentObj = parent;

		if (texManager == null) {
			// Example: cid 42 gives "cha_2d_icon_00042".
			_spriteName = string.Format("cha_2d_icon_{0:D5}", cid);
			AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", _spriteName);
		}
		else {
			_spriteName = texManager.GetIconTexName(cid);
		}
		// システムUIが共通で使用するテクスチャに、仮のテクスチャを設定する
		_charaIcon.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
		charaParameter data = DataManager.chara.get(cid);
		if (data != null) {
			_jobPanel.spriteName = _jobPanelTable[ data.jobtype ];
			_jobIcon.spriteName  = _jobIconTable[ data.jobtype ];
		}
		// Runs even when cid has no chara data, in which case both job sprites keep their earlier
		// names.
		_jobIcon.MakePixelPerfect();
	}

	/// <summary>
	/// Needs _helper set by the FriendInfo Init, or it throws NullReferenceException. An unlisted
	/// type leaves both labels unchanged but still rescales the value.
	/// </summary>
	public void SetHelperStatus(PanelHelperSelect.eInfoType type)
	{
		switch(type)
		{
		case PanelHelperSelect.eInfoType.Level:
			_statusLabel.text = Text.Get("Common_Lvl");		
			_statusValue.text = _helper.card.lv.ToString();	
			break;
		case PanelHelperSelect.eInfoType.Hp:
			_statusLabel.text = Text.Get("Common_HP");		
			_statusValue.text = _helper.card.HP.ToString();	
			break;
		case PanelHelperSelect.eInfoType.Attack:
			_statusLabel.text = Text.Get("Common_ATK");		
			// Example: ATK 500 and weaponAttack 3 show 800.
			int physical = _helper.card.ATK + _helper.card.weaponAttack*100;
			_statusValue.text = physical.ToString();	
			break;
		}
		Vector3 tempScale = _statusValue.transform.localScale;
		if( _statusValue.text.Length > _maxValTxtNum){
			tempScale.x = _defValFontSize*_maxValTxtNum/ _statusValue.text.Length;
		}else{
			tempScale.x = _defValFontSize;
		}
		_statusValue.transform.localScale = tempScale;
	}
	
	public FriendInfo GetHelperInfo()
	{
		return _helper ;
	}
	
	public void DestroyItem()
	{
		gameObject.SetActive(false);
		DestroyImmediate( gameObject );
	}

	/// <summary>
	/// Does nothing without a parent. With no _helper, the entry is a fixed guest and
	/// OnClickSpGuest is sent without an argument.
	/// </summary>
	void OnClickPanel()
	{
		if(_parentObj != null ) {
			if (_helper == null) {
				_parentObj.SendMessage("OnClickSpGuest");
			} else {
				_parentObj.SendMessage("OnClickHelper" , _helper) ;
			}
		}
	}
	/// <summary>
	/// For fixed guests a CardInfo is built on the fly. Each true skillflag copies the chara
	/// table's skillid at the same index, and each false one writes -1, so flags [true,false] give
	/// [skillid[0], -1].
	/// </summary>
	void OnClickIcon()
	{
		if (_helper != null) {
			_parentObj.SendMessage("OnClickIcon", _helper.card);
		} else if (_fixedHelper != null) {
			charaParameter data = DataManager.chara.get(_fixedHelper.cid);
			CardInfo card = new CardInfo(_fixedHelper.cid, CardType.Chara);
			card.lv = _fixedHelper.lv;
			card.HP = _fixedHelper.hp;
			card.ATK = _fixedHelper.atk;

			if (_fixedHelper.skillflag != null) {
				card.skillid = new int[_fixedHelper.skillflag.Length];
				for (int loop = 0; loop < _fixedHelper.skillflag.Length; loop++) {
					if (_fixedHelper.skillflag[loop]) {
						card.skillid[loop] = data.skillid[loop];
					} else {
						card.skillid[loop] = -1;
					}
				}
			}

			_parentObj.SendMessage("OnClickIcon", card);
		}
	}
}
