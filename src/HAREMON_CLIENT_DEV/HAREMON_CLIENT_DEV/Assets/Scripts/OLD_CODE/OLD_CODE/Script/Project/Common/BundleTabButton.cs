/*
 * A tab in a row of sale tabs, labelled either as the early-bird tab or as one sale package.
 * Initialize sets which one it is and enables it, and Update rewrites the countdown text every
 * frame. OnSelected sends "TabSelected" with this tab's GameObject to the root object given to
 * Initialize. The root uses Enable and Disable to mark which tab is current.
 */
using UnityEngine;

public class BundleTabButton : MonoBehaviour
{
    [SerializeField]
    private UISprite _bundleTabBg;
    [SerializeField]
    private UILabel _bundleTabDesc;
    [SerializeField]
    private UILabel _bundleTabTime;
    [SerializeField]
    private UIButton _bundleTabBtn;

	private bool _isEarlyBird;
	private int _bundleID;
	
	private GameObject _rootObject;

    /// <summary>
    /// Half-brightness green for disabled package tabs. The early-bird tab keeps its current colour
    /// when disabled.
    /// </summary>
    private readonly Color disabledGreen = new Color(0f, 0.5f, 0, 1f);

	public void Enable()
	{
		_bundleTabBtn.isEnabled = true;
        if (!_isEarlyBird)
        {
            _bundleTabBg.color = Color.green;
        }
        else
        {
            _bundleTabBg.color = Color.white;
        }
	}
	
	public void Disable()
	{
		_bundleTabBtn.isEnabled = false;
        if (!_isEarlyBird)
        {
            _bundleTabBg.color = disabledGreen;
        }
	}
	
	public void Initialize(GameObject rootObject, int saleIdx)
	{
		// -1 marks the early-bird tab. Any other value must be a valid index into
		// DataManager.sale.packages, because it is used for the name here and for the remaining
		// time in Update.
		_isEarlyBird = (saleIdx == -1);
		_bundleID = saleIdx;
		if ( _isEarlyBird )
		{
			_bundleTabDesc.text = "Early Bird";
		}
		else
		{
			_bundleTabDesc.text = DataManager.sale.packages[saleIdx].name;
		}
		_rootObject = rootObject;
        Enable();
	}
	
	// the sale package this tab shows; -1 for the early-bird tab
	public int GetSaleIdx()
	{
		return _bundleID;
	}
	
	private void SetAsSale()
	{
		_bundleTabBg.color = Color.green;
	}
	
	private void Update()
	{
		if ( _isEarlyBird )
		{
			EarlyBird.UpdateElapsedTime();
			_bundleTabTime.text = EarlyBird.label;
		}
		else
		{
            // This is reapplied every frame while disabled, so a colour set elsewhere on a
            // disabled package tab is overwritten on the next frame.
            if (!_bundleTabBtn.isEnabled)
            {
                _bundleTabBg.color = disabledGreen;
            }

			int remainTime = DataManager.sale.getPackageRemainingTime( _bundleID );
			if ( remainTime > 0 )
			{
				// 残日数は1日以上か?
                if (remainTime > 86400)
                {
                    // XX日
                    _bundleTabTime.text = (remainTime / 86400).ToString() + " " + Text.Get("DataManager_1198");
                }
                else
                {
                    // 残時間は？
                    int seconds = remainTime % 60;
                    // Example: remainTime 3725 gives 3725 % 60 = 5 seconds, 3725 / 60 % 60 = 2
                    // minutes and 3725 / 3600 = 1 hour, shown as "01:02:05". Exactly 86400 also
                    // lands in this branch and shows "24:00:00". 90000 takes the day branch and
                    // shows "1" plus the day text.
                    int minutes = remainTime > 60 ? remainTime / 60 % 60 : 0;
                    int hours = remainTime > 3600 ? remainTime / 3600 : 0;

                    _bundleTabTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
                }
			}
			else
			{
				_bundleTabTime.text = "00:00:00";
			}
		}
	}
	
	private void OnSelected()
	{
		// The receiver identifies the tab by parsing the number after the last '_' in this
		// GameObject's name.
		_rootObject.SendMessage("TabSelected", gameObject);
	}
}
