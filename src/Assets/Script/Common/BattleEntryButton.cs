using UnityEngine;

#if UNITY_EDITOR
using Debug = FakeDebug;
#endif

public class BattleEntryButton : MonoBehaviour
{
	[SerializeField]private	UIButton 			_button;
	[SerializeField]private	UISprite			_bar;
	[SerializeField]private	UISprite			_barBG;
	[SerializeField]private	UISprite			_jobPanel;
	[SerializeField]private	UISprite			_jobIcon;
	[SerializeField]private	UITexture			_charaIcon;
	[SerializeField]private	UILabel				_charaLvl;
	[SerializeField]private UILabel				_statusText;
	[SerializeField]private	Collider			_collider;
    [SerializeField] private GameObject _selectedObj;
    [SerializeField] private UISprite _emptySprite;
    private GameObject _rootObj;
    private string _iconTexName;
	
	public int			_charaID;
    private Vector3 _barOriginalScale;
    private bool _hideInfo;
    private bool _isOriginalScaleSet;

	private readonly string[] _jobPanelTable =
	{
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
        "main_gui_HelperJobPlate_Green",
        "main_gui_HelperJobPlate_Blue",
        "main_gui_HelperJobPlate_Blue"
	};
	
	private readonly string[] _jobIconTable =
	{
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
        "main_gui_JobIcon04",
        "main_gui_JobIcon04"

	};
	
	void Update()
	{
        if (_iconTexName != null)
        {
            Texture2D _tmptex = null;
            _tmptex = AssetBundleManager.Get().GetObject(typeof(Texture2D), this._iconTexName, null) as Texture2D;

            if (_tmptex != null)
            {
                this._charaIcon.mainTexture = _tmptex;
                this._iconTexName = null;
            }
        }
	}
	
	private void SetPanel(CardInfo _cInfo)
	{
		_charaID = _cInfo.ID;
		charaParameter _chara = DataManager.chara.get(_cInfo.ID);
        _emptySprite.gameObject.SetActive(false);
        if (!_hideInfo)
        {
            _jobPanel.spriteName = _jobPanelTable[_chara.jobtype];
            _jobIcon.spriteName = _jobIconTable[_chara.jobtype];
            _jobIcon.MakePixelPerfect();
            this._iconTexName = string.Format("cha_2d_icon_{0:D5}", _cInfo.ID);
            AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", this._iconTexName);
            this._charaIcon.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
        }
        else
        {
            _jobPanel.spriteName = "main_gui_HelperJobPlate_White";
            _jobIcon.gameObject.SetActive(false);
            this._iconTexName = null;
            this._charaIcon.mainTexture = Resources.Load("2D/Texture/Card/main_gui_question_02") as Texture2D;
        }
	}
	
	public void SetHealth(float healthPercentage, bool enabled)
	{
        _bar.gameObject.SetActive(true);
        _barBG.gameObject.SetActive(true);

		if (healthPercentage <= 0)
		{
			_jobPanel.spriteName = "main_gui_HelperJobPlate_White";
			_statusText.text = Text.Get("Common_Down");
            _selectedObj.SetActive(true);
			_bar.gameObject.SetActive(false);
		}
		else
		{
			charaParameter _chara = DataManager.chara.get(_charaID);

            if (_statusText.text == Text.Get("Common_Down")) { _selectedObj.SetActive(false); }
			Vector3 _nextScale = this._barOriginalScale;
			_nextScale.x *= healthPercentage;
			_bar.transform.localScale = _nextScale;
		}

		_collider.enabled = (enabled && healthPercentage > 0);
	}
	
	public void Initialize(CardInfo _cInfo, GameObject rootObject, bool hideInfo = false)
	{
        this._hideInfo = hideInfo;
        if (!this._isOriginalScaleSet)
        {
            this._isOriginalScaleSet = true;
            this._barOriginalScale = this._bar.transform.localScale;
        }
		SetPanel (_cInfo);
		_barBG.gameObject.SetActive (false);
		_bar.gameObject.SetActive (false);
        this._charaLvl.text = this._hideInfo ? string.Empty : _cInfo.lv.ToString();
		_rootObj = rootObject;
		_collider.enabled = false;
	}
	
	public void Initialize()
	{
        this._hideInfo = false;
        if (!this._isOriginalScaleSet)
        {
            this._isOriginalScaleSet = true;
            this._barOriginalScale = this._bar.transform.localScale;
        }
        _jobPanel.spriteName = "main_gui_HelperJobPlate_White";
		_jobIcon.gameObject.SetActive (false);
		_charaLvl.gameObject.SetActive (false);
        _charaIcon.mainTexture = Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D;
        _charaIcon.gameObject.SetActive(false);
        _emptySprite.gameObject.SetActive(true);


		_collider.enabled = false;
		_barBG.gameObject.SetActive (false);
		_bar.gameObject.SetActive (false);
	}
	
	public void Copy(BattleEntryButton _button)
	{
		_jobIcon.gameObject.SetActive (_button._jobIcon.gameObject.activeSelf);
        _charaLvl.gameObject.SetActive(true);
		_jobPanel.spriteName = _button._jobPanel.spriteName;
		_jobIcon.spriteName = _button._jobIcon.spriteName;
        if (_button._iconTexName != null)
        {
            this._iconTexName = _button._iconTexName;
        }
        else
        {
            this._charaIcon.mainTexture = _button._charaIcon.mainTexture;
        }
        _charaIcon.gameObject.SetActive(true);
        _emptySprite.gameObject.SetActive(false);
		_bar.transform.localScale = _button._bar.transform.localScale;
        _bar.gameObject.SetActive(true);
        _barBG.gameObject.SetActive(true);
		_charaLvl.text = _button._charaLvl.text;
		_charaID = _button._charaID;
		_rootObj = _button._rootObj;

		_collider.enabled = true;
        this._hideInfo = _button._hideInfo;
	}
	
	public void SetSelected(bool isSelected)
	{
		_statusText.text = Text.Get ("Common_Selected");
        _selectedObj.SetActive(isSelected);
	}
	
	public void EmptyData()
	{
		Initialize();
	}
	
	private void OnClickIcon()
	{
		this._rootObj.SendMessage ("OnClickIcon", this);
	}
}
