/*
 * Shows or hides the list's page arrows and page label from the paging fields of `ReferalData`.
 */
using UnityEngine;

public class ReferralListPageController : MonoBehaviour {

    [SerializeField]
    private UIButton    _pageLeft;
    [SerializeField]
    private UIButton    _pageRight;
    [SerializeField]
    private UILabel     _pageText;
    
    private ReferalData _info;

    public void SetpageInfo(ReferalData p_info)
    {
        _info = p_info;
        UpdatePageController();
    }

    public void SetpagControllerEnable(bool p_bool)
    {
        gameObject.SetActive(p_bool);
    }

    private void UpdatePageController()
    {
        // Fewer rows than one page hides the whole controller. An exact fit, such as 10 rows with
        // 10 per page, keeps it shown.
        if (_info.totalRow < _info.perPage)
        {
            gameObject.SetActive(false);
            return;
        }

        _pageLeft.gameObject.SetActive(true);
        _pageRight.gameObject.SetActive(true);

        // The first page hides the left arrow. Otherwise the last page, ceil(totalRow / perPage),
        // hides the right one: 25 rows at 10 per page gives 3 pages, and page 3 loses the right
        // arrow.
        if (_info.currentpage == 1)
        {
            _pageLeft.gameObject.SetActive(false);
        }
        else if( (int)Mathf.Ceil((float)_info.totalRow / _info.perPage) == _info.currentpage)
        {
            _pageRight.gameObject.SetActive(false);
        }
        else
        {
            _pageLeft.gameObject.SetActive(true);
            _pageRight.gameObject.SetActive(true);
        }

        _pageText.text = "Page" + _info.pageText;
    }
}
