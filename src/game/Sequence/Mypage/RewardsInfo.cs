/*
 * One reward cell. `SetRewardsDisable` shows the back layer only, and `ActivateReward` shows the
 * check as well. `PanelReferral` disables every cell when the referral has expired.
 */
using UnityEngine;

public class RewardsInfo : MonoBehaviour
{
    [SerializeField]
    private UILabel _title;
    [SerializeField]
    private UILabel _quantity;
    [SerializeField]
    private UISprite _icon;
    [SerializeField]
    private GameObject _check;
    [SerializeField]
    private GameObject _back;

	// Use this for initialization
	void Start () {
	
	}

    public void SetRewardsDisable()
    {
        _back.SetActive(true);
    }

    public void ActivateReward()
    {
        _check.SetActive(true);
        _back.SetActive(true);
    }
}
