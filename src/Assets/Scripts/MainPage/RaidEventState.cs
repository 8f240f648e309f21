/*
 * Shows the raid event's title, the player's defeat tally and how many more defeats the next
 * reward needs, and opens the event's web page. Update refreshes the tally every frame from
 * DataManager.raid.defeatInfo until the server time reaches the raid's close time. After that it
 * only shows the time-out notice.
 */
using UnityEngine;

public class RaidEventState : MonoBehaviour 
{
	public UILabel _txtRaidEventName;
	
	public GameObject _timeOutInfo;
	
	
	public UILabel _txtDefeatBossNum;
	public UILabel _txtItemGetInfo;
	public GameObject _beatInfo;


    void Start()
    {
        _timeOutInfo.SetActive(false);
    }

    void Update()
    {
        if (DataManager.getServerTime() >= DataManager.gameinfo.raid.close)
        {
            if (!_timeOutInfo.activeSelf)
            {
                _timeOutInfo.SetActive(true);
            }
            return;
        }

        if (DataManager.raid.defeatInfo != null)
            setDefeatBonus();
    }

	private void setDefeatBonus()
	{
		_txtDefeatBossNum.text = Text.Get("RaidEventState_744") + DataManager.raid.defeatInfo.smash;

        // A next value of 0 or less means there is no further reward step. Otherwise the gap is
        // shown: next 10 and smash 7 give 3.
        if (DataManager.raid.defeatInfo.next > 0)
        {
            int nextRaidNum = DataManager.raid.defeatInfo.next - DataManager.raid.defeatInfo.smash;
            string msg = nextRaidNum + Text.Get("RaidEventState_746");
            _txtItemGetInfo.text = msg;
            // The tally moves up 16 units to make room for the item line, and goes back to 0 when
            // that line is empty.
            _txtDefeatBossNum.transform.localPosition = new Vector3(0.0f, 16.0f, -1.0f);
        }
        else
        {
            _txtItemGetInfo.text = string.Empty;
            _txtDefeatBossNum.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
        }
	}

	//初期化
    public void Initialize(string eventName)
    {
		if (DataManager.raid.defeatInfo != null)
		{
			_beatInfo.SetActive(true);
			setDefeatBonus();
		}
		else
		{
			_beatInfo.SetActive(false);
		}
		
		//表示テキスト設定
        _txtRaidEventName.text = eventName;
    }
	
	//イベント情報を選択したときの処理
	void SelectViewInfo()
	{
		//SE
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		GameObject prefab_web = Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
        prefab_web.name = "Panel_Web";
        
        PanelWebDialog webDialog = prefab_web.GetComponent<PanelWebDialog>();
        webDialog.SetWebViewDialog( (bool sel) =>
        {
            DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
            
        	// A destroyed Unity object compares equal to null, so the callback stops here if this
        	// panel is gone before the dialog returns.
        	if (this == null)
			{
				return;
			}
            
            webDialog.Dismiss(true);
          	DataManager.session.setNewsShown();
        }, 
        Text.Get("PanelWorldMap_726"),
        DataManager.accessor.getWebURL("web/raid") );
	}
}
