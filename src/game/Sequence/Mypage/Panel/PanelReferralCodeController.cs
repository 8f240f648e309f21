/*
 * Switches the referral code area between three layouts: referrer shown, days left with an
 * enter-code button, and expired. Each switch first calls `Clean` to hide the eight toggled
 * elements, then shows its own set and picks the enabled or the disabled base sprite. Only the
 * expired layout recolours the borders and sets the button's enabled state. `SetName`, `SetDays`
 * and `Avatar` let `PanelReferral` fill the referrer details after a switch.
 */
using UnityEngine;

public class PanelReferralCodeController : MonoBehaviour 
{
    [SerializeField]
    private UnitAvatar      _unitAvatar;
    [SerializeField]
    private UILabel         _lblReferral;
    [SerializeField]
    private UILabel         _lblReferralName;

    [SerializeField]
    private UILabel         _lblExpiresIn;
    [SerializeField]
    private UIButton        _btnEnterCode;
    [SerializeField]
    private UILabel         _lblExpiresNum;
    [SerializeField]
    private UILabel         _lblExpiresDays;

    [SerializeField]
    private UILabel         _lblExpired;
    [SerializeField]
    private UITexture       _textureBorderTop;
    /// <summary>
    /// Applied to the top border only by `ActiveExpiredOn`. It defaults to light grey, and the
    /// inspector can override it.
    /// </summary>
    [SerializeField]
    private UnityEngine.Color ColorTop      = new UnityEngine.Color(0.9f, 0.9f, 0.9f, 1);
    [SerializeField]
    private UITexture       _textureBorderButtom;
    [SerializeField]
    private UnityEngine.Color ColorBottom   = new UnityEngine.Color(0.9f, 0.9f, 0.9f, 1);
    [SerializeField]
    private UISprite        _spriteBaseFriendEnable;
    [SerializeField]
    private UISprite        _spriteBaseFriendDisable;

    /// <summary>
    /// Leaves the base sprites, border colours and the button's `isEnabled` untouched, so every
    /// caller sets those itself.
    /// </summary>
    private void Clean()
    {
        _unitAvatar.gameObject.SetActive(false);
        _lblReferral.gameObject.SetActive(false);
        _lblReferralName.gameObject.SetActive(false);
        _lblExpiresIn.gameObject.SetActive(false);
        _lblExpiresNum.gameObject.SetActive(false);
        _lblExpiresDays.gameObject.SetActive(false);
        _btnEnterCode.gameObject.SetActive(false);
        _lblExpired.gameObject.SetActive(false);
    }

    public void ActivatReferralOn()
    {
        Clean();
        _unitAvatar.gameObject.SetActive(true);
        _lblReferral.gameObject.SetActive(true);
        _lblReferralName.gameObject.SetActive(true);

        _spriteBaseFriendEnable.gameObject.SetActive(true);
        _spriteBaseFriendDisable.gameObject.SetActive(false);
    }

    public void ActivatExpireOn()
    {
        Clean();
        _lblExpiresIn.gameObject.SetActive(true);
        _lblExpiresNum.gameObject.SetActive(true);
        _lblExpiresDays.gameObject.SetActive(true);
        _btnEnterCode.gameObject.SetActive(true);

        _spriteBaseFriendEnable.gameObject.SetActive(true);
        _spriteBaseFriendDisable.gameObject.SetActive(false);

        if (_lblExpiresNum != null)
        {
            // Shows the manager's day count as a plain number, for example 7 becomes "7".
            _lblExpiresNum.text = ReferralSystemMgr.instance.referralExpiredDays.ToString();
        }
    }

    public void ActiveExpiredOn()
    {
        Clean();
        _lblExpired.gameObject.SetActive(true);
        
        _spriteBaseFriendEnable.gameObject.SetActive(false);
        _spriteBaseFriendDisable.gameObject.SetActive(true);

        _textureBorderTop.color = ColorTop;
        _textureBorderButtom.color = ColorBottom;
        
        // In this layout the button is visible but cannot be pressed.
        _btnEnterCode.gameObject.SetActive(true);
        _btnEnterCode.isEnabled = false;
    }

    public void SetName(string p_string)
    {
        _lblReferralName.text = p_string;
    }

    /// <summary>
    /// Writes to the same label that `ActivatExpireOn` fills with the day count.
    /// </summary>
    public void SetDays(string p_string)
    {
        _lblExpiresNum.text = p_string;
    }


    public UnitAvatar Avatar
    {
        get
        {
            return _unitAvatar;
        }
    }
}
