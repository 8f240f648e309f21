/*
 * A tile for one VIP level in the panel's list. Initialize sets its number, lock icon and locked
 * colours, and points its UIButtonMessage at the root object. A click selects the tile and sends
 * OnButtonClicked with the level to the root. The root then switches its colours through
 * SetAsCurrentLevel and DeselectCurrentLevel.
 */
using UnityEngine;

public class VIPButton : MonoBehaviour
{
    [SerializeField]
    private UISprite _selectedBG;

    [SerializeField]
    private UISprite _unlockedIcon;

    [SerializeField]
    private UISprite _bgSprite;

    [SerializeField]
    private UILabel _levelLabel;

    private GameObject _rootObject;

    public int _id;
    private readonly string _lockIconLock = "main_gui_CharaLock_lock_02";
    private readonly string _lockIconUnLock = "main_gui_CharaLock_open_02";

    private readonly Color	_currentVIPColor	= new Color(0.16470589f, 0.5764706f, 0.76862746f);		
	private readonly Color _prevVIPColor		= new Color(0.18431373f, 0.4000000f, 0.46666667f);		
	private readonly Color _lockedVIPColor		= new Color(0.6274510f, 0.6274510f, 0.6274510f);

    /// <summary>
    /// Locked tiles have the grey colour on both background and label. Every tile starts without
    /// the selection highlight.
    /// </summary>
    public void Initialize(GameObject rootObject, int id, bool isUnlocked)
    {
        _rootObject = rootObject;
        _levelLabel.text = id.ToString();
        _id = id;
        if (isUnlocked)
        {
            _unlockedIcon.spriteName = _lockIconUnLock;
        }
        else
        {
            _unlockedIcon.spriteName = _lockIconLock;
            _bgSprite.color = _lockedVIPColor;
            _levelLabel.color = _lockedVIPColor;
        }
        _selectedBG.enabled = false;
        // If present, the button component's messages go to the panel instead of this tile.
        UIButtonMessage _btnMsg = this.gameObject.GetComponent<UIButtonMessage>();
        if (_btnMsg != null)
        {
            _btnMsg.target = _rootObject;
        }
    }

    private void OnClick()
    {
        Select();
        _rootObject.SendMessage("OnButtonClicked", _id);
    }

    public void SetAsCurrentLevel()
    {
        Select();
        _bgSprite.color = _currentVIPColor;
        _levelLabel.color = Color.white;
        _unlockedIcon.spriteName = _lockIconUnLock;
    }

    /// <summary>
    /// Marks a level already passed by using the earlier-level colour without the highlight.
    /// </summary>
    public void DeselectCurrentLevel()
    {
        DeSelect();
        _bgSprite.color = _prevVIPColor;
    }

    public void Select()
    {
        _selectedBG.enabled = true;
    }

    public void DeSelect()
    {
        _selectedBG.enabled = false;
    }
}
