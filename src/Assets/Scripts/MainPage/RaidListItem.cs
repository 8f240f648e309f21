/*
 * Fills one row of the raid list from a RaidInfo: boss name, level, finder, HP gauge, and either a
 * countdown or a result banner. The banner's frame and colours depend on whether the current user
 * is among the attackers. InitRaidItem must run before the first Update, because Update reads
 * _raidInfo and _texManager. The row shows a dummy icon at first, and Update polls the texture
 * manager every frame until the real icon arrives, while also refreshing the countdown for bosses
 * not yet defeated. Execute hands the icon and the RaidInfo to the parent.
 */
using UnityEngine;

public class RaidListItem : MonoBehaviour
{
	public UISprite _baseSprite;
	
	public UITexture _iconTex;		//なぞらえのアイコン
	
	public UIFilledSprite _hpGage;			//ボスのHP
	public UILabel	_bossName;
	public UILabel	_bossLv;
	public UILabel  _txtHP;
	public UILabel  _discoverer;
	
	public UILabel _timeLeft;		//討伐残り時間
	public UILabel _txtTimeState;
	public UILabel _txtEndInfo;
	public UISprite _endInfoBase;
	
	readonly string _activeFrame = "main_gui_raid_list_01";
	readonly string _finishedFrame = "main_gui_raid_list_02";
	readonly Color _colorBlue = new Color(0.314f, 0.176f, 1.0f, 1.0f);
	readonly Color _colorRed = new Color(1.0f, 0.098f, 0.784f, 1.0f);
	readonly Color _txtColOutline = new Color(0.047f, 0.0f, 0.54f, 1.0f);
	readonly Color _txtCol = new Color(0.85f, 0.86f, 0.95f, 1.0f);
	
	public RaidInfo _raidInfo;
	
	GameObject _parentObj;
	
	MapTextureManager _texManager;
	
	string _iconTexName;
	bool _setIcon;
	
	
	void Awake()
	{
		_setIcon = false;
	}
	
	void Update()
	{
		//アイコン用のテクスチャがあったら割り当てる
		if (_setIcon)
		{
			// This returns null until the texture is ready, so the row keeps polling each frame
			// and stops once a texture arrives.
			Texture2D icontex = _texManager.GetIconTexture(_iconTexName);
			if (icontex != null)
			{
				_iconTex.enabled = false;
				_iconTex.mainTexture = icontex;
				_iconTex.enabled = true;
				_setIcon = false;
			}
		}
		
		//ボスを倒していない場合
		if (!_raidInfo.smashed)
		{
			setTime();
		}
	}
	
	//なぞらえ（アイコン、HP、Lv、名前）
	public void InitRaidItem(MapTextureManager mapTexManager, GameObject parent, RaidInfo info)
	{
		_texManager = mapTexManager;
		
		_parentObj = parent;
		_raidInfo = info;
		
		BossParam bossParam = info.boss_param;
		
		//アイコンのセット 非表示状態
		_iconTexName = _texManager.GetIconTexName(bossParam.boss_eneid);
		_iconTex.enabled = false;
		_iconTex.mainTexture = _texManager.GetDummyIconTex();
		_iconTex.enabled = true;
		
		// An empty icon name leaves nothing to poll for, so the dummy icon stays.
		if (_iconTexName.Length <= 0)
		{
			_setIcon = false;
		}
		else
		{
			_setIcon = true;
		}

		// 発見者
		string discoverer = Text.Get("RaidListItem_747");
		if( info.discoverer_name != null )
			discoverer = info.discoverer_name;

		_discoverer.text = Text.Get("RaidListItem_748") + discoverer;
		
		//名前
		_bossName.text = info.boss_param.name;
		
		//Lv
		_bossLv.text = Text.Get("Common_Lvl") + ": " + info.boss_param.lv.ToString();
		
		//討伐済み
		if (info.smashed)
		{
			//自分が倒しているか
			bool self = false;
			// The current user counts as a defeater if their uid matches any attacker entry.
			foreach (var attacker in info.attacker)
			{
				if (DataManager.session.uid == attacker.uid)
				{
					self = true;
					break;
				}
			}
			
			//HP=0
			_txtHP.text = string.Format("{0,5}/{1,5}", 0, info.boss_param.hpMax);
			_hpGage.fillAmount = 0.0f;
			
			//残り時間 非表示
			_timeLeft.gameObject.SetActive(false);
			
			//討伐結果 表示
			_endInfoBase.gameObject.SetActive(true);
			_txtEndInfo.gameObject.SetActive(true);
			
			if( self )
			{
				_endInfoBase.color = _colorRed;
				
				_txtEndInfo.text = Text.Get("RaidListItem_749");
				_txtTimeState.gameObject.SetActive(false);
				
				_baseSprite.spriteName = _activeFrame;
			}
			else
			{
				_endInfoBase.color = _colorBlue;
				
				_txtEndInfo.text = Text.Get("RaidListItem_750");
				_txtTimeState.gameObject.SetActive(true);
				
				_txtTimeState.text = Text.Get("RaidListItem_751");
				_txtTimeState.effectColor = _txtColOutline;
				_txtTimeState.color = _txtCol;

				_baseSprite.spriteName = _finishedFrame;
			}
			
			//討伐結果の文字数に合わせて背景の大きさ調整
			Vector2 size = _txtEndInfo.font.CalculatePrintedSize(_txtEndInfo.text, _txtEndInfo.supportEncoding, _txtEndInfo.symbolStyle);
			Vector3 scale = _endInfoBase.transform.localScale;
			scale.x = size.x * 30.0f * 1.01f;	//文字の数 * nguiの文字の大きさ * 若干大きく
			_endInfoBase.transform.localScale = scale;
		}
		else	//まだ生存中
		{
			//HP
			_txtHP.text = string.Format("{0,5}/{1,5}", info.boss_param.hp, info.boss_param.hpMax);
			// The gauge gets the HP fraction, so 250 of 1000 gives 0.25.
			float rate = (float)info.boss_param.hp / (float)info.boss_param.hpMax;
			_hpGage.fillAmount = rate;
			
			//時間表示
			setTime();
		}
	}
	
	//時間表示処理
	void setTime()
	{
		// These are the seconds until the raid expires. 3725 gives h 1, m 62 % 60 = 2, s 5. At
		// exactly 0 the countdown still shows 0:00:00.
		int left = _raidInfo.validtime - DataManager.getServerTime();
		
		if (left >= 0)
		{
			//時間表示 表示
			int h = left / 3600;
			int m = (left / 60) % 60;
			int s = left % 60;
			_timeLeft.gameObject.SetActive(true);
			
			_timeLeft.text = string.Format(Text.Get("RaidListItem_752"), h, m, s);

			//討伐結果非表示
			_endInfoBase.gameObject.SetActive(false);
			_txtEndInfo.gameObject.SetActive(false);
			_txtTimeState.gameObject.SetActive(false);
			
			_baseSprite.spriteName = _activeFrame;
		}
		else if (_timeLeft.gameObject.activeSelf)
		{
			//時間表示 非表示
			_timeLeft.gameObject.SetActive(false);
			
			//討伐結果 表示
			_endInfoBase.gameObject.SetActive(true);
			_endInfoBase.color = _colorBlue;
			
			//自分が倒しているか
			bool self = false;
			foreach (var attacker in _raidInfo.attacker)
			{
				if (DataManager.session.uid == attacker.uid)
				{
					self = true;
					break;
				}
			}
			
			_txtTimeState.gameObject.SetActive(true);
			_txtEndInfo.gameObject.SetActive(true);
			
			if( self )
			{
				// Unlike the defeated banner in InitRaidItem, the time-up banner is always blue
				// and shows the state line in both cases, with a red state line when the user
				// attacked.
				_txtTimeState.text = Text.Get("BattleManager_18");
				_txtTimeState.effectColor = Color.black;
				_txtTimeState.color = Color.red;
				
				_txtEndInfo.text = Text.Get("PanelTown_715");
			}
			else
			{
				_txtTimeState.text = Text.Get("RaidListItem_751");
				_txtTimeState.effectColor = _txtColOutline;
				_txtTimeState.color = _txtCol;

				_txtEndInfo.text = Text.Get("RaidListItem_750");
			}
			
			_baseSprite.spriteName = _finishedFrame;
			
			//討伐結果の文字数に合わせて背景の大きさ調整
			Vector2 size = _txtEndInfo.font.CalculatePrintedSize(_txtEndInfo.text, _txtEndInfo.supportEncoding, _txtEndInfo.symbolStyle);
			Vector3 scale = _endInfoBase.transform.localScale;
			scale.x = size.x * 30.0f * 1.01f;	//文字の数 * nguiの文字の大きさ * 若干大きく
			_endInfoBase.transform.localScale = scale;
		}
	}
	
	//アイテムを消す
	public void DestroyItem()
	{
		// Deactivating first hides the row at once, before the destroy takes effect.
		gameObject.SetActive(false);
		NGUITools.Destroy(gameObject);
	}
	
	//画面内にボタンを表示する
	public void BringIn()
	{
		gameObject.SetActive(true);
	}
	
	//画面外にボタンを隠す
	public void Dismiss()
	{
		gameObject.SetActive(false);
	}
	
	void Execute()
	{
		//SE
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		//ボス情報を選んだ事を通知
		_texManager.SetSelectedQuestIcon((Texture2D)_iconTex.mainTexture);
		_parentObj.SendMessage("SelectRaid", _raidInfo);
	}
}
