/*
 * Shows one floating status popup. SetStatus picks an icon sprite and a background color, or a
 * localized text for Cancel and GuardBreak. Show places the popup 25 units higher, activates it
 * and can add an "invalid" overlay. Awake hides the object, so it waits in StatusGage's queue.
 * Update then destroys it once its Animation stops playing, except while the battle is paused.
 */
using UnityEngine;

public class StatusMessage : MonoBehaviour
{
	/// <summary>
	/// Every value has a case in SetStatus. A new value needs one too, or the prefab's default
	/// sprite and color stay.
	/// </summary>
	public enum eStatusType
	{
		Critical,
		Counter,
		Miss,
		AttackUp,
		GuardUp,
		RegistUp,
		WeaponUp,
		Poison,
		Blind,
		Bone,
		Slow,
		Freeze,
		Down,
		Silent,
		Curse,
		Crackup,
		Cancel,
		GuardBreak,
		Focus
	}

	public UISprite _baseSprite;
	public UILabel _baseText;
	public UISprite _iconSprite;
	
	private Transform _myTrans;
	private Animation _myAnim;
	private bool _invalid = false;
	
	public void Awake()
	{
		_myTrans = transform;
		// Cached from the legacy animation accessor; Update checks it every frame.
		_myAnim = animation;
		_invalid = false;
		// Update is not called on an inactive object, so a queued message is not destroyed before
		// Show activates it.
		gameObject.SetActive(false);
	}
	
	public void Update()
	{
		// While paused the message is kept whatever its animation state.
		if(BattleManager.Get().IsPause())
		{
			return;
		}
		if(!_myAnim.isPlaying)
		{
			Destroy(gameObject);
		}
	}

	public void SetStatus(eStatusType type, bool invalid)
	{
		_invalid = invalid;
		switch(type)
		{
		// Icon types enable the icon, hide the text and tint the base sprite; several debuff types
		// share the same purple.
		case eStatusType.Critical:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status01";
			_baseSprite.color = new Color(1.0f, 0.35f, 0.0f, 1.0f);
			break;
		case eStatusType.Counter:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status02";
			_baseSprite.color = new Color(1.0f, 0.82f, 0.0f, 1.0f);
			break;
		case eStatusType.Miss:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status07";
			_baseSprite.color = new Color(0.18f, 0.06f, 0.22f, 1.0f);
			break;
		case eStatusType.AttackUp:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status03";
			_baseSprite.color = new Color(1.0f, 0.0f, 0.0f, 1.0f);
			break;
		case eStatusType.GuardUp:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status04";
			_baseSprite.color = new Color(0.53f, 1.0f, 0.75f, 1.0f);
			break;
		case eStatusType.RegistUp:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status06";
			_baseSprite.color = new Color(0.0f, 0.75f, 1.0f, 1.0f);
			break;
		case eStatusType.WeaponUp:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status05";
			_baseSprite.color = new Color(0.0f, 1.0f, 0.45f, 1.0f);
			break;
		case eStatusType.Poison:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status08";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Blind:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status12";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Bone:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status10";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Slow:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status09";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Freeze:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status11";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Down:
			_iconSprite.enabled = true;
			_baseText.enabled = false;
			_iconSprite.spriteName = "btl_gui_Status13";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
        case eStatusType.Silent:
            _iconSprite.enabled = true;
            _baseText.enabled = false;
            _iconSprite.spriteName = "btl_gui_Status15";
            _baseSprite.color = new Color(0.8f, 0.6f, 0.0f, 1.0f);
            break;
        case eStatusType.Curse:
            _iconSprite.enabled = true;
            _baseText.enabled = false;
            _iconSprite.spriteName = "btl_gui_Status16";
            // Channels are given out of 256.
            _baseSprite.color = new Color(227.0f / 256.0f, 55.0f / 256.0f, 215.0f / 256.0f, 1.0f);
            break;
        case eStatusType.Crackup:
            _iconSprite.enabled = true;
            _baseText.enabled = false;
            _iconSprite.spriteName = "btl_gui_Status18";
            _baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
            break;
        case StatusMessage.eStatusType.Focus:
            _iconSprite.enabled = true;
            _baseText.enabled = false;
            _iconSprite.spriteName = "btl_gui_Status019";
            // The three-argument Color has alpha 1.
            _baseSprite.color = new Color(1.0f, 1.0f, 1.0f);
            break;
        // Text types hide the icon and show a localized string scaled to 60.
        case eStatusType.Cancel:
			_iconSprite.enabled = false;
			_baseText.enabled = true;
            _baseText.text = Text.Get("BattleManager_v2_47");
			_baseText.transform.localScale = new Vector3(60.0f, 60.0f, 1);
			_baseSprite.color = new Color(0.9f, 0.1f, 0.1f, 1.0f);
			break;
		case eStatusType.GuardBreak:
			_iconSprite.enabled = false;
			_baseText.enabled = true;
            _baseText.text = Text.Get("StatusMessage_v2_434");
			_baseText.transform.localScale = new Vector3(60.0f, 60.0f, 1);
			_baseSprite.color = new Color(0.2f, 0.2f, 0.9f, 1.0f);
			break;
		}
		// Runs for every type, even when the icon is disabled, resizing the icon to its sprite's
		// size.
		_iconSprite.MakePixelPerfect();
	}

	public void Show(Vector3 pos)
	{
		// The offset is applied to a local position relative to the parent.
		pos.y += 25;
		_myTrans.localPosition = pos;
		gameObject.SetActive(true);
		
		if(_invalid)
		{
			// The overlay is placed one unit lower in z than the prefab's own offset.
			GameObject invalidGO = NGUITools.AddChild(gameObject,
				Resources.Load("2D/Prefab/Battle/StatusMessage_Invalid") as GameObject);
			Transform invalidTrans = invalidGO.transform;
			Vector3 pos2 = invalidTrans.localPosition;
			pos2.z--;
			invalidTrans.localPosition = pos2;
		}
	}
}
