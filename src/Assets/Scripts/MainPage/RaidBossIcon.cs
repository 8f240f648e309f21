/*
 * Drives the raid boss button on the main page by copying the server's boss count and the player's
 * soul stock and refill time into a counter, a stretched soul bar and a timer label. It also
 * switches the button between a normal layout and a greyed layout used outside the raid.
 * Initialize must run first: it shows the object before anything else, because SetButtonActive and
 * UpdateRaidSoulInfo return early while it is hidden, and it stores the parent that Select
 * notifies. UpdateRaidSoulInfo compares each value with a cached copy and touches widgets only
 * when that value changed.
 */
using UnityEngine;

public class RaidBossIcon : MonoBehaviour
{
	public GameObject			_nullSoul;
	public GameObject			_nullTimer;
	public GameObject[]			_raidEffect;
	
	public GameObject			_nullBossCounter;
	public UILabel				_txtBossCount;
	public UISprite				_iconBase;
	public Transform			_soulIcon;
	public UILabel				_restTime;

	GameObject					_parentObj;
	UIButton					_buttonIcon;
	int							_curSoulNum;
	int							_soulFillTime;				//ソウル回復残り時間
	int							_curBossNum;
	readonly float				_soulSize = 26f;			//ソウルの最大サイズ
	readonly float				_soulPosY = 20.0f;			//ソウルの表示位置Y
	readonly Color				_inactiveCol = new Color(0.627f, 0.627f, 0.627f, 1.0f);
	bool						_isInactiveMode;			//非アクティブな状態かどうか(RaidEvent開始前・RaidEvent終了後)
	
	void Awake()
	{
		//ボタンコンポーネント取得
		_buttonIcon = gameObject.GetComponent<UIButton>();
		
		//パラメータ未初期化を設定
		_curSoulNum = -1;
		_soulFillTime = -1;
		_curBossNum = 0;
		_isInactiveMode = false;
	}
	
	//初期化
	public void Initialize(GameObject parent)
	{
		//表示状態の設定
		ShowButton(true);
		// the prefab's two clear effects
		if (_raidEffect.Length == 0)
		{
			// SetInactiveMode indexes elements 0 and 1 without checking, so an empty array is
			// filled with two empty child objects.
			_raidEffect = new GameObject[] { NGUITools.AddChild(gameObject), NGUITools.AddChild(gameObject) };
			_raidEffect[0].name = _raidEffect[1].name = "_raidEffect";
		}
		_parentObj = parent;
		// -1 marks soul count and fill time as unknown, so the next UpdateRaidSoulInfo sees any
		// non-negative value as a change and draws it.
		_curSoulNum = -1;
		_soulFillTime = -1;
		// Hidden here because _curBossNum starts at 0, so a boss count of 0 never counts as a
		// change and would not hide the counter later.
		_nullBossCounter.SetActive(false);
		_curBossNum = 0;
		
		//ボタン状態の設定
		SetButtonActive(true);
		
		//表示更新
		UpdateRaidSoulInfo();
	}

	//残りボス数＆ソウル更新
	public void UpdateRaidSoulInfo()
	{
		//自身がアクティヴでなければ処理を返す
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		// In inactive mode the counter stays as SetInactiveMode left it and _curBossNum stays 0,
		// so after switching back the next call redraws any non-zero count.
		if (!_isInactiveMode)
		{
			//ボス残り数
			int tempNumBoss = DataManager.raid.numBoss;
			
			if (_curBossNum != tempNumBoss)
			{
				if (tempNumBoss == 0)
				{
					_nullBossCounter.SetActive(false);
				}
				else
				{
					_nullBossCounter.SetActive(true);
					_txtBossCount.text = tempNumBoss.ToString();
				}
				
				_curBossNum = tempNumBoss;
			}
		}

		//ソウル
		int tempPowerNow = DataManager.user.player.powerNow;
		int tempFillTime = DataManager.user.player.powerFillTime;
		if (tempPowerNow != _curSoulNum)
		{
			if (tempPowerNow > 0)
			{
				_soulIcon.gameObject.SetActive(true);
				// Bar width grows linearly with souls, so 3 souls give a scale x of 26 × 3 = 78.
				float size = _soulSize * tempPowerNow;
				Vector3 tmp = _soulIcon.localScale;
				tmp.x = size;
				_soulIcon.localScale = tmp;
			}
			else
			{
				_soulIcon.gameObject.SetActive(false);
			}
			
			_curSoulNum = tempPowerNow;
		}
		
		if (tempFillTime != _soulFillTime)
		{
			// With no refill pending, the inactive layout keeps the timer visible with dashes,
			// while the normal layout hides it and drops the soul back to the origin.
			if (tempFillTime <= 0)
			{
				if (_isInactiveMode)
				{
					_restTime.text = "--:--";
				}
				else
				{
					_nullTimer.SetActive(false);
					_nullSoul.transform.localPosition = Vector3.zero;
				}
			}
			else
			{
				if (!_nullTimer.activeSelf)
				{
					_nullTimer.SetActive(true);
				}
				
				if (!_isInactiveMode)
				{
					Vector3 pos = _nullSoul.transform.localPosition;
					pos.y = _soulPosY;
					_nullSoul.transform.localPosition = pos;
				}
				
				int take_sec;
				// The label counts down to the next single soul, not to a full stock. With
				// power_recover 300, a fill time of 650 gives 50, shown as " 0:50", and 600 gives
				// 0, which becomes 300 and shows " 5:00".
				take_sec = tempFillTime % DataManager.config.power_recover;
				if(take_sec == 0)
				{
					take_sec = DataManager.config.power_recover;
				}
				
				int t_min = take_sec / 60;
				int t_sec = take_sec % 60;
				
				_restTime.text = string.Format("{0,2}:{1:D2}", t_min, t_sec);
			}
			
			_soulFillTime = tempFillTime;
		}
	}

	//ボタンのアクティヴ状態を設定
	public void SetButtonActive(bool active)
	{
		//自身がアクティヴでなければ処理を返す
		if (!gameObject.activeSelf)
		{
			return;
		}
		
		//同じ状態が設定されていたらそのまま返す
		if (_buttonIcon.isEnabled == active)
		{
			return;
		}
		
		//コンポーネントに状態を設定
		_buttonIcon.isEnabled = active;
		
		//状態によるアニメーション制御
		if (active)
		{
			gameObject.animation.Play();
		}
		else
		{
			gameObject.animation.Stop();
			// Sampling the clip at time 0 after stopping returns the icon to its first-frame pose
			// instead of freezing it mid-animation.
			gameObject.SampleAnimation(gameObject.animation.clip, 0.0f);
		}
	}

	//表示の表・裏を設定
	public void ShowButton(bool show)
	{
		//表示状態が同じ場合は処理を返す
		if (gameObject.activeSelf == show)
		{
		  	return;
		}
		  
		gameObject.SetActive(show);
	}
	
	//非アクティブな状態かどうかを設定
	public void SetInactiveMode(bool inactive)
	{
		//移動位置・スケール保存用
		Vector3 iconPos = transform.localPosition;
		// Current values are read first so only the components set below change, and the rest are
		// written back as they were.
		Vector3 baseScale = _iconBase.transform.localScale;
		
		Vector3 soulPos = _nullSoul.transform.localPosition;
		Vector3 timerPos = _nullTimer.transform.localPosition;

		if (inactive)
		{
			//非アクティブ
			//ボタン機能無効化
			SetButtonActive(false);
			
			//ボス残り数非表示
			_nullBossCounter.SetActive(false);
			_curBossNum = 0;
			
			//時計表示
			_nullTimer.SetActive(true);
			int tmp = DataManager.user.player.powerFillTime;
			// When a refill is pending, the label keeps its old text until the fill time next
			// changes in UpdateRaidSoulInfo.
			if (tmp <= 0) 	_restTime.text = "--:--";

			//ボタン色を変更
			_iconBase.color = _inactiveCol;
			_buttonIcon.disabledColor = _inactiveCol;
			
			iconPos.y = 10f;
			baseScale.y = 90f;
			soulPos.x = -10f;
			soulPos.y = 0f;
			timerPos.x = -190f; 
			timerPos.y = 13f;
		}
		else
		{
			//アクティブ
			//ボタン色を戻す
			_iconBase.color = Color.white;
			_buttonIcon.disabledColor = Color.white;
		
			iconPos.y = 0f;
			baseScale.y = 110f;
			soulPos.x = 0f;
			// The soul is lifted only if the timer is visible right now, and UpdateRaidSoulInfo
			// repositions it again only when the fill time changes.
			if (_nullTimer.activeSelf)
			{
				soulPos.y = _soulPosY;
			}
			else
			{
				soulPos.y = 0f;
			}
			timerPos.x = 0f; 
			timerPos.y = 0f;
		}
		
		//クリア状態エフェクト表示切替
		_raidEffect[0].SetActive(!inactive);
		_raidEffect[1].SetActive(!inactive);
		
		//設定を反映
		transform.localPosition = iconPos;
		_iconBase.transform.localScale = baseScale;
		
		_nullSoul.transform.localPosition = soulPos;
		_nullTimer.transform.localPosition = timerPos;
		
		// Set last, because UpdateRaidSoulInfo reads this flag to choose the layout and to skip
		// the boss counter.
		_isInactiveMode = inactive;
	}
	
	//レイドイベントを選んだときの処理
	void Select()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		//アニメーション前の処理
		PanelAreaMap._setRouteOpenEffect = false;
		// _parentObj comes from Initialize, so that must have run first. DontRequireReceiver lets
		// the message go unhandled without an error.
		_parentObj.SendMessage("SelectRaidBoss", SendMessageOptions.DontRequireReceiver); // 呼び出し
	}
}
