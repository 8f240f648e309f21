/*
 * Shows a friend's character card as an avatar. Initialize sets a blank icon, the card's level and
 * a job plate and icon, and requests the real icon from an asset bundle. Update polls each frame
 * until that texture arrives, swaps it in and clears the name so polling stops.
 */
using UnityEngine;

public class UnitAvatar : MonoBehaviour
{
	private GameObject _eventReciever;

	private GameObject _charaInfoObj;

	public UITexture _charaIcon;

	public UILabel _statusLabel;

	public UILabel _statusValue;

	public UISprite _jobPanel;

	public UISprite _jobIcon;

	private FriendInfo _myInfo;

	private string _iconTexName;

	/// <summary>
	/// Indexed by the character's job type; entry 5 yields a null sprite name.
	/// </summary>
	private string[] _jobPanelTable = new string[6]
	{
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
		"main_gui_HelperJobPlate_Green",
		"main_gui_HelperJobPlate_Blue",
		null
	};

	private string[] _jobIconTable = new string[6]
	{
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
		"main_gui_JobIcon04",
		null
	};

	private void Awake()
	{
		_charaInfoObj = null;
	}

	public void Initialize(FriendInfo info)
	{
		// A card ID of 42 gives "cha_2d_icon_00042".
		_iconTexName = string.Format("cha_2d_icon_{0:D5}", info.card.ID);
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", _iconTexName);
		_charaIcon.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
		_statusValue.text = info.card.lv.ToString();
		charaParameter charaParameter = DataManager.chara.get(info.card.ID);
		_jobPanel.spriteName = _jobPanelTable[charaParameter.jobtype];
		_jobIcon.spriteName = _jobIconTable[charaParameter.jobtype];
		_jobIcon.MakePixelPerfect();
	}

	private void Update()
	{
		if (_iconTexName != null)
		{
			Texture2D texture2D = AssetBundleManager.Get().GetObject(typeof(Texture2D), _iconTexName, null) as Texture2D;
			if (texture2D != null)
			{
				_charaIcon.enabled = false;
				_charaIcon.mainTexture = texture2D;
				_charaIcon.enabled = true;
				_iconTexName = null;
			}
		}
	}
}
