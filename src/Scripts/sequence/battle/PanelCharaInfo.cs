/*
 * Battle panel showing the selected character's face icon, special skill name, mana cost and skill
 * button. BringPanelIn loads the face texture with a polling coroutine, fills the SelectInfo
 * record and snaps the panel to x = 0. DismissPanel starts a 0.3 s slide to x = 1000 and resets
 * the record. Every frame, Update moves the panel and dismisses it when the character dies, goes
 * inactive or is switched; it also rechecks whether the skill button may be pressed and toggles
 * the silence sprite. setChangeAnimation runs a 0.2 s squash transition between two character
 * icons using the corner textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelCharaInfo : MonoBehaviour
{
	/// <summary>
	/// Snapshot of the selected character and its special skill. The Init values (null, -1, MAX, 0,
	/// empty) mean nothing is selected.
	/// </summary>
	private struct SelectInfo
	{
		public CharaBehavior	_behavior;
		public int				_spSkillID;
		public int				_requiredManaNum;
		public string			_skillName;
		public ELEMENT_TYPE		_requiredMana;


		public void Init() {
			_behavior = null;
			_spSkillID = -1;
			_requiredManaNum = 0;
			_requiredMana = ELEMENT_TYPE.MAX;
			_skillName = string.Empty;
		}
	};

	public UITweener _tween;
	public UITexture _charaIcon;

	public UITexture _charaIconTL;
	public UITexture _charaIconTR;
	public UITexture _charaIconBL;
	public UITexture _charaIconBR;

	public UISprite _manaIcon;
	public UILabel _manaNumLabel;
	/// <summary>
	/// Skill names up to this many character widths keep the full _fontScale; longer ones are
	/// squeezed horizontally.
	/// </summary>
	public float _defWordNum = 8.0f;
	public float _fontScale = 36.0f;
	public UILabel _skillName;
	public UIButton _nullSkillButton;
	public UISprite _skillBtnSprite;
	public GameObject _skillBtnEffect;
	public GameObject _SilentSprite;
	private SelectInfo _currentChara;
	private bool _isPanelIn;

	/// <summary>
	/// Transform of _tween. It slides along x between 0 (shown) and 1000 (hidden).
	/// </summary>
	private Transform	_charaInfoNode;
	bool				_bCharaInfoAnim = false;	// 演出中か
	float				_fCharaInfo_StartX;			// スタートX
	float				_fCharaInfo_EndX;			// エンドX
	float				_fCharaInfo_PassTime;		// 経過時間
	float				_fCharaInfo_AllTime;		// 全体時間

	public enum eAnimDir
	{
		kDIR_NONE = 0,
		kDIR_RIGHT,
		kDIR_LEFT,
		kDIR_UP,
		kDIR_DOWN,
	};

	private PlayerManager _playerManager;

	private InterfaceManager _interfaceManager;
	/// <summary>
	/// Face textures assigned by SetCharacterIcon, kept without duplicates. OnDestroy only empties
	/// the list.
	/// </summary>
	private List<Texture2D> _cacheTextureList = new List<Texture2D>();
	/// <summary>
	/// Indexed by the ELEMENT_TYPE value of the required mana, so the order must match that enum.
	/// </summary>
	static readonly string[] _manaIconName = {
		"btl_gui_jem_blue_03",
		"btl_gui_jem_green_03",
		"btl_gui_jem_purple_03",
		"btl_gui_jem_red_03",
		"btl_gui_jem_yellow_03",
	};

	//チェンジアニメ用
	private bool		_bChangeAnim = false;
	/// <summary>
	/// _bChangeAnimFirst hides the main icon on the first animated frame. _bChangeAnimFinish makes
	/// the frame after completion disable all corner icons.
	/// </summary>
	private bool		_bChangeAnimFirst = false;
	private bool		_bChangeAnimFinish = false;
	float				_fChangeAnimPassTime;	// 経過時間
	float				_fChangeAnimAllTime;	// 全体時間
	eAnimDir			_kChangeAnimDir;

	void Awake()
	{
		_skillName.text = string.Empty;
		_currentChara = new SelectInfo();
		_currentChara.Init();
		
		_charaInfoNode = _tween.transform;
		new GameObject( "FlickCollider" ).AddComponent<BoxCollider>().transform.parent = _charaInfoNode;	// the prefab's flick area
		
		_isPanelIn = false;
		// The panel starts hidden at x = 1000 with no selection.
		forceCharaInfoOut();
	}
	void Start()
	{
		// Both managers are fetched here, so BringPanelIn and Update depend on Start having run.
		_playerManager = PlayerManager.Get();

		_interfaceManager = InterfaceManager.Get();
	}
	void Update()
	{
		//スライドアニメ
		if(_bCharaInfoAnim)
		{
			_fCharaInfo_PassTime 	+= Time.deltaTime;
			// Linear interpolation. With start 1000, end 0 and 0.3 s in total, after 0.15 s time
			// is 0.5 and x is 500.
			float time = _fCharaInfo_PassTime / _fCharaInfo_AllTime;
			if(time >= 1.0f)
			{
				time = 1.0f;
				_bCharaInfoAnim = false;
			}

			Vector3 pos = _charaInfoNode.localPosition;
			pos.x = _fCharaInfo_StartX + (_fCharaInfo_EndX - _fCharaInfo_StartX) * time;
			_charaInfoNode.localPosition = pos;
		}
		else
		{
			// While no slide runs, the position is pinned each frame to the end that matches
			// _isPanelIn.
			if(_isPanelIn)
			{
				Vector3 pos = _charaInfoNode.localPosition;
				pos.x = 0.0f;
				_charaInfoNode.localPosition = pos;
			}
			else
			{
				Vector3 pos = _charaInfoNode.localPosition;
				pos.x = 1000.0f;
				_charaInfoNode.localPosition = pos;
			}
		}


		// Everything below needs a selected character on a shown panel, so the change animation
		// and the silence sprite only advance then.
		CharaBehavior	chara = _currentChara._behavior;
		if (chara == null) {
			return;
		}
		
		if (!_isPanelIn) {
			return;
		}
		
		// A character that died, went inactive or is being switched closes the panel.
		if(chara == null || !chara.IsAlive() || !chara._isActive || _playerManager.IsSwitch(chara))
		{
			DismissPanel();
			return;
		}

		// The non-forced check only flips the button when its state changes. The button effect
		// then follows whether the button is enabled.
		CheckSpSkillActiveState(false);
		_skillBtnEffect.SetActive(_nullSkillButton.isEnabled);

		if (chara._charaStatus.isSilent()) {
			if (!_SilentSprite.activeSelf) {
				_SilentSprite.SetActive(true);
			}
		} else {
			if (_SilentSprite.activeSelf) {
				_SilentSprite.SetActive(false);
			}
		}



		//変更演出でテクスチャがきりかわった後の更新処理
		{
			// One frame after the transition ends, the corner icons are removed. This leaves only
			// the main icon, which was re-enabled at completion.
			if(_bChangeAnimFinish) {
				_bChangeAnimFinish = false;

				_charaIconTL.enabled = false;
				_charaIconTR.enabled = false;
				_charaIconBL.enabled = false;
				_charaIconBR.enabled = false;
			} else if (_bChangeAnim) {
				//変更演出更新
				_fChangeAnimPassTime += Time.deltaTime;

				// The main icon stays hidden for the whole transition, so only the corner textures
				// show.
				if(_bChangeAnimFirst) {
					//初回のみ
					_charaIcon.enabled = false;
					_bChangeAnimFirst = false;
				}

				float time = _fChangeAnimPassTime / _fChangeAnimAllTime;
				if(time >= 1.0f)
				{
					_bChangeAnim = false;

					_bChangeAnimFinish = true;
					_charaIcon.enabled = true;

					//装飾する
					switch(_kChangeAnimDir) {
					case eAnimDir.kDIR_RIGHT:
						if(_charaIconTL.enabled) {
							_charaIconTR.enabled = false;
							_charaIconBL.enabled = false;
							_charaIconBR.enabled = false;
							_charaIconTL.transform.localScale = new Vector3(260,260,1);
						} else {
							_charaIconTR.enabled = true;
							_charaIconBL.enabled = false;
							_charaIconBR.enabled = false;
							_charaIconTR.transform.localScale = new Vector3(260,260,1);
						}
						break;
					case eAnimDir.kDIR_LEFT:
						if(_charaIconTR.enabled) {
							_charaIconTL.enabled = false;
							_charaIconBL.enabled = false;
							_charaIconBR.enabled = false;
							_charaIconTR.transform.localScale = new Vector3(260,260,1);
						} else {
							_charaIconTL.enabled = true;
							_charaIconBL.enabled = false;
							_charaIconBR.enabled = false;
							_charaIconTL.transform.localScale = new Vector3(260,260,1);
						}
						break;
					case eAnimDir.kDIR_UP:
						if(_charaIconBL.enabled) {
							_charaIconTL.enabled = false;
							_charaIconTR.enabled = false;
							_charaIconBR.enabled = false;
							_charaIconBL.transform.localScale = new Vector3(260,260,1);
						} else {
							_charaIconTL.enabled = true;
							_charaIconTR.enabled = false;
							_charaIconBR.enabled = false;
							_charaIconTL.transform.localScale = new Vector3(260,260,1);
						}
						break;
					case eAnimDir.kDIR_DOWN:
						if(_charaIconTL.enabled) {
							_charaIconTR.enabled = false;
							_charaIconBL.enabled = false;
							_charaIconBR.enabled = false;
							_charaIconTL.transform.localScale = new Vector3(260,260,1);
						} else {
							_charaIconTR.enabled = false;
							_charaIconBL.enabled = true;
							_charaIconBR.enabled = false;
							_charaIconBL.transform.localScale = new Vector3(260,260,1);
						}
						break;
					}
				}
				else
				{
					//変更中
					switch(_kChangeAnimDir) {
					case eAnimDir.kDIR_RIGHT:
						if(_charaIconTL.enabled) {
							_charaIconTR.transform.localScale = new Vector3(260*(1.0f-time),260,1);
							_charaIconTL.transform.localScale = new Vector3(260*time,260,1);
						} else {
							_charaIconTR.transform.localScale =  new Vector3(260*(1.0f+0.2f * Mathf.Sin(Mathf.Deg2Rad * (float)(time *-180))),260,1);
						}
						break;
					case eAnimDir.kDIR_LEFT:
						if(_charaIconTR.enabled) {
							_charaIconTL.transform.localScale = new Vector3(260*(1.0f-time),260,1);
							_charaIconTR.transform.localScale = new Vector3(260*time,260,1);
						} else {
							_charaIconTL.transform.localScale =  new Vector3(260*(1.0f+0.2f * Mathf.Sin(Mathf.Deg2Rad * (float)(time *-180))),260,1);
						}
						break;
					case eAnimDir.kDIR_UP:
						if(_charaIconBL.enabled) {
							_charaIconTL.transform.localScale = new Vector3(260,260*(1.0f-time),1);
							_charaIconBL.transform.localScale = new Vector3(260,260*time,1);
						} else {
							_charaIconTL.transform.localScale =  new Vector3(260,260*(1.0f+0.2f * Mathf.Sin(Mathf.Deg2Rad * (float)(time *-180))),1);
						}
						break;
					case eAnimDir.kDIR_DOWN:
						if(_charaIconTL.enabled) {
							_charaIconBL.transform.localScale = new Vector3(260,260*(1.0f-time),1);
							_charaIconTL.transform.localScale = new Vector3(260,260*time,1);
						} else {
							_charaIconBL.transform.localScale =  new Vector3(260,260*(1.0f+0.2f * Mathf.Sin(Mathf.Deg2Rad * (float)(time *-180))),1);
						}
						break;
					}

				}
			}
		}
	}

	void OnDestroy()
	{
		_cacheTextureList.Clear();
	}

	/// <summary>
	/// These getters return the values set by SetCharaInfo, or the Init defaults after
	/// DismissPanel.
	/// </summary>
	public CharaBehavior GetCurrentChara()
	{
		return _currentChara._behavior;
	}
	public int GetCurrentSpSkillID()
	{
		return _currentChara._spSkillID;
	}
	public ELEMENT_TYPE GetSpSkillMana()
	{
		return _currentChara._requiredMana;
	}
	public int GetSpSkillManaNum()
	{
		return _currentChara._requiredManaNum;
	}
	public void BringPanelIn(CharaBehavior chara)
	{
		// Ignores a null character or one that PlayerManager reports as switching.
		if(chara == null)
			return;

		if (_playerManager.IsSwitch(chara))
			return;

		//演出中だったらキャンセルしておく
		_bChangeAnim = false;
		_bChangeAnimFinish = false;
		// Also restores the main icon and hides all corner icons, so a cancelled transition leaves
		// nothing behind.
		_charaIcon.enabled = true;
		_charaIconTL.enabled = false;
		_charaIconTR.enabled = false;
		_charaIconBL.enabled = false;
		_charaIconBR.enabled = false;

		SetCharacterIconOption option = new SetCharacterIconOption();
		option._id = chara._param.cid;
		option._texture = _charaIcon;
		option._loadedTex = null;

		// The texture loads asynchronously; the icon keeps its old texture until the face texture
		// is available.
		StartCoroutine("SetCharacterIcon", option);
		// SetCharaInfo must run before the forced check below, which reads the character and its
		// required mana from _currentChara.
		SetCharaInfo(chara);

		if (!_isPanelIn) {
			_isPanelIn = true; 
			forceCharaInfoIn();
		}

		CheckSpSkillActiveState(true);
	}
	public void DismissPanel()
	{
		if (_isPanelIn) {
			_isPanelIn = false;
			startCharaInfoOut();
		}

		// Clears the mana gauge highlight and resets the selection, which also stops Update's
		// per-character work.
		_interfaceManager.GetManaGagePanel().ClearActiveEffect();
		_currentChara.Init();
	}

	/// <summary>
	/// Prepares a 0.3 s slide from the current x to 0; Update carries it out.
	/// </summary>
	private void startCharaInfoIn()
	{
		_bCharaInfoAnim = true;
		
		_fCharaInfo_StartX = _charaInfoNode.localPosition.x;
		_fCharaInfo_EndX = 0;
		_fCharaInfo_PassTime = 0;
		_fCharaInfo_AllTime =  0.3f;;
	}

	private void startCharaInfoOut()
	{
		_bCharaInfoAnim = true;
		
		_fCharaInfo_StartX = _charaInfoNode.localPosition.x;
		_fCharaInfo_EndX = 1000.0f;
		_fCharaInfo_PassTime = 0;
		_fCharaInfo_AllTime =  0.3f;
	}

	private void forceCharaInfoIn()
	{
		_isPanelIn = true; 
		
		_bCharaInfoAnim = false;
		
		Vector3 pos = _charaInfoNode.localPosition;
		pos.x = 0.0f;
		_charaInfoNode.localPosition = pos;
	}
	
	private void forceCharaInfoOut()
	{
		_isPanelIn = false;
		
		_bCharaInfoAnim = false;
		
		Vector3 pos = _charaInfoNode.localPosition;
		pos.x = 1000.0f;
		_charaInfoNode.localPosition = pos;
	}

	public bool IsPanelIn()
	{
		return _isPanelIn;
	}

	/// <summary>
	/// Returns true when the special skill can be used now. That needs enough mana of the required
	/// element and count and SP input enabled. The character must be a friend or not a helper,
	/// neither silent nor steel guard, alive, with no pending skill request and not already acting.
	/// With forceCheck, the button and mana highlight are always rewritten. Otherwise they change
	/// only when the button's state differs, and the method returns false at once if SP input is
	/// disabled.
	/// </summary>
	private bool CheckSpSkillActiveState(bool forceCheck)
	{
		if( forceCheck == false && _interfaceManager.IsEnableInputSPButton() == false ) {
			return false;
		}
		PanelManaGage manaGage = _interfaceManager.GetManaGagePanel();
		CharaBehavior cb = _currentChara._behavior;
		BattleParam bp = cb._param;
		if (manaGage.IsExistEnoughMana(_currentChara._requiredMana, _currentChara._requiredManaNum) == true
		    && _interfaceManager.IsEnableInputSPButton() ) {
			if( bp.isFriend == true || bp.isHelper == false ) {
				if( cb._charaStatus.isSilent() == false && cb._charaStatus.isSteelGuard() == false &&
				   cb._skillRequest == false && cb.IsAlive() && !cb.isSkillAction) {
					if( forceCheck == true || _nullSkillButton.isEnabled == false ) {
						_nullSkillButton.isEnabled = true;
						manaGage.SetActiveEffect(_currentChara._requiredMana, _currentChara._requiredManaNum);
					}
					return true;
				}
			}
		}
		//ここに来たら無条件で
		if( forceCheck == true || _nullSkillButton.isEnabled == true ) {
			_nullSkillButton.isEnabled = false;
			manaGage.ClearActiveEffect();
		}
		return false;
	}

	void TweenEventReceiver()
	{

	}

	private void SetCharaInfo(CharaBehavior chara)
	{
		_currentChara.Init();
		charaParameter charaParam = chara._param.getCharaParameter();
		_currentChara._behavior = chara;
		// The first skill id decides the special skill. A value of -1 means none, which leaves the
		// name empty, the mana MAX and the cost 0.
		_currentChara._spSkillID = charaParam.skillid[0];
		_currentChara._requiredManaNum = 0;

		// スキルが有効かチェック
		if(_currentChara._spSkillID != -1) {
			_currentChara._skillName	= charaParam.skillname;
			_currentChara._requiredMana = Constants.GetJobMana((JOB_TYPE)charaParam.jobtype);
			_currentChara._requiredManaNum	= chara._param.skillCost;
		}
		_skillName.text = _currentChara._skillName;
		_skillName.text = _skillName.text.Replace("\n"," ");
		// Newlines were replaced by spaces, so the width is measured on one line. With the
		// defaults 8 and 36, a relative width of 12 gives an x scale of 36 × 8 / 12 = 24, while y
		// stays 36.
		float charNum = _skillName.relativeSize.x;
		float scale = charNum < _defWordNum ? _fontScale : (_fontScale * _defWordNum) / charNum;
		_skillName.cachedTransform.localScale  = new Vector3(scale, _fontScale, 1);
		// Values outside the table leave the previous mana sprite in place.
		if ((int)_currentChara._requiredMana < _manaIconName.Length) {
			_manaIcon.spriteName = _manaIconName[(int)_currentChara._requiredMana];
		}
		_manaNumLabel.text = "×　" + _currentChara._requiredManaNum;
		// Helpers that are not friends get the off sprite, which matches the condition that blocks
		// their skill in CheckSpSkillActiveState.
		if (_currentChara._behavior._param.isFriend || !_currentChara._behavior._param.isHelper) {
			_skillBtnSprite.spriteName = "btl_gui_hissatu_jem_01";
		} else {
			_skillBtnSprite.spriteName = "btl_gui_hissatu_jem_off_01";
		}
	
	}

	// キャラアイコン取得
	private class SetCharacterIconOption {
		public int _id;
		public UITexture _texture;
		public Texture2D _loadedTex;
	};
	/// <summary>
	/// Polls CharaTexManager every frame until it returns the face texture for the id. It then
	/// assigns that texture to the target UITexture and records it in the cache list. Several of
	/// these can run at once, one per target texture.
	/// </summary>
	private IEnumerator SetCharacterIcon(SetCharacterIconOption opt)
	{
		int id = opt._id;
		if(name.Length > 0)
		{
			CharaTexManager chara_tex_manager = _interfaceManager.GetCharaTexManager();
			opt._loadedTex = chara_tex_manager.GetFaceTexture(id);
			while(opt._loadedTex == null)
			{
				yield return null;
				opt._loadedTex = chara_tex_manager.GetFaceTexture(id);
			}
			opt._texture.mainTexture = opt._loadedTex;
			if (!_cacheTextureList.Contains(opt._loadedTex)) {
				_cacheTextureList.Add(opt._loadedTex);
			}
		}
		yield return null;
	}


	/// <summary>
	/// Starts a 0.2 s transition. The icons for now_chara and next_chara go into two corner
	/// textures: the outgoing one at full size, the incoming one at zero width (horizontal) or zero
	/// height (vertical). Update then animates them. A null character disables its texture, so
	/// Update falls back to the single-icon dip and its finishing layout.
	/// </summary>
	public void setChangeAnimation(CharaBehavior now_chara, CharaBehavior next_chara , eAnimDir dir)
	{
		_bChangeAnim = true;		// 演出中か
		_bChangeAnimFirst = true;
		_bChangeAnimFinish = false;
		_fChangeAnimPassTime = 0;			// 経過時間
		_fChangeAnimAllTime = 0.2f;			// 全体時間

		_kChangeAnimDir = dir;

		_charaIcon.enabled = true;
		_charaIconTL.enabled = false;
		_charaIconTR.enabled = false;
		_charaIconBL.enabled = false;
		_charaIconBR.enabled = false;

		UITexture from = null;
		UITexture to = null;
		// RIGHT moves TR to TL, LEFT moves TL to TR, UP moves TL to BL and DOWN moves BL to TL.
		switch(dir) {
		case eAnimDir.kDIR_RIGHT:
			from = _charaIconTR;
			to = _charaIconTL;
			from.enabled = true;
			to.enabled = true;
			from.transform.localScale = new Vector3(260,260,1);
			to.transform.localScale = new Vector3(0,260,1);
			break;
		case eAnimDir.kDIR_LEFT:
			from = _charaIconTL;
			to = _charaIconTR;
			from.enabled = true;
			to.enabled = true;
			from.transform.localScale = new Vector3(260,260,1);
			to.transform.localScale = new Vector3(0,260,1);
			break;
		case eAnimDir.kDIR_UP:
			from = _charaIconTL;
			to = _charaIconBL;
			from.enabled = true;
			to.enabled = true;
			from.transform.localScale = new Vector3(260,260,1);
			to.transform.localScale = new Vector3(260,0,1);
			break;
		case eAnimDir.kDIR_DOWN:
			from = _charaIconBL;
			to = _charaIconTL;
			from.enabled = true;
			to.enabled = true;
			from.transform.localScale = new Vector3(260,260,1);
			to.transform.localScale = new Vector3(260,0,1);
			break;
		}

		if (now_chara != null) {
			SetCharacterIconOption option = new SetCharacterIconOption();
			option._id = now_chara._param.cid;
			option._texture = from;
			option._loadedTex = null;
			StartCoroutine("SetCharacterIcon", option);
		} else {
			from.enabled = false;
		}
		if (next_chara != null) {
			SetCharacterIconOption option = new SetCharacterIconOption();
			option._id = next_chara._param.cid;
			option._texture = to;
			option._loadedTex = null;
			StartCoroutine("SetCharacterIcon", option);
		} else {
			to.enabled = false;
		}
	}
}
