/*
 * Runs a scene with two modes that share one PartyManager selection. In compose mode the player
 * picks a base card and resource cards. The resources are turned into gold cost, limit-break and
 * weapon notices, and a weapon success rate, then confirmed in a dialog and sent to the server. In
 * sell mode the selected cards add up a gold price and a ring total, then go through the same
 * confirm-and-send flow. _curPanel and _type hold the screen state; PanelCardList calls back into
 * SetBaseCharacter, the Select/DeSelect methods, RemoveResourceCard and DoneTweenCharaList. The
 * static fields carry the base card and sell mode across scene loads, and Update handles polling
 * and the limited-deal check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SeqCompose : MonoBehaviour {
	public Camera _camera;

	public CardResourceManager _texManager;

	public GameObject _nullCommonDialog;
	public GameObject _nullCharaInfo;
	public GameObject _nullCardList;
	public PanelCardList _panelCardList;
	public SeqComposeTutorial _composeTutorial;

	public GameObject _rootPanelCompose;
	public GameObject _rootPanelSell;

	public ComposeBase _compBase;

	public UIDraggablePanel _panelResources;
	public UIGrid _nulResourceCard;

	public GameObject _spInfo;

	public UILabel _txtReqGoldVal;
	public UILabel _txtCurGoldVal;

	public UIButton _btnSwitch;
	public UISprite _switchLabel;

	public UIButton _btnMap;

	public UILabel _txtSellGoldVal;
	public UILabel _txtCurGoldVal_Sell;

	public UILabel _txtSellRingVal;
	public UILabel _txtCurRingVal;

	public UIButton _btnExecSell;

	public GameObject _nullSelNumInfo;
	public UILabel _txtSelectNum;
	public UIButton _btnDecideResource;
	public UILabel _txtSelectResource;
	public UIButton _btnSelResouce;

	public UIButton _btnExecCompose;

	private bool _isPartyMemberChanged = false;

	/// <summary>
	/// Limit used only by the selection counter: reaching it turns the counter red and plays the
	/// counter animation in Update.
	/// </summary>
	public static readonly int _maxComposeResourceNum = 10;
	/// <summary>
	/// Index of the chosen base card, -1 when none; static so Start can restore the base after a
	/// scene reload, and cleared by ClearComposeData.
	/// </summary>
	public static long _baseCharaIdx = -1;
	/// <summary>
	/// Set by UpdateComposePanelState when any weapon reinforce resource is present; cleared by
	/// ClearComposeData.
	/// </summary>
	public static bool _weaponReinforce = false;
	/// <summary>
	/// When true, Start opens the sell panel instead of the compose panel; ExitSeqCompose resets
	/// it.
	/// </summary>
	public static bool goToSell = false;

	private PanelDisplayProfile _panelProfile = null;

	private PartyManager _partyManager = null;
	private CharaInfo _charaInfo = null;
	/// <summary>
	/// Resource row widgets, kept index-aligned with PartyManager.GetComposeResources by
	/// ResetResourceList.
	/// </summary>
	private List<ItemComposeResource> _resouceListItems = null;

	/// <summary>
	/// While this is LimitedDeal or LimitedDealWait, SelectBase, SelectResource, BringCardListIn,
	/// Switch and DoneTweenCharaList return without acting.
	/// </summary>
	private PanelState _curPanel;
	/// <summary>
	/// State saved before the limited-deal check, restored when no deal record comes back.
	/// </summary>
	private PanelState _prevPanel;

	/// <summary>
	/// Which card list is open; Max means no list is open and the compose panel is the one shown,
	/// which ShowCardInfo and OnClickExit rely on.
	/// </summary>
	private ComposeType _type;

	private int _reqGoldVal;
	private int _curGoldVal;

	/// <summary>
	/// Running sums kept by SelectSellingCard and DeSelectSellingCard; BringSellPanel and a
	/// successful sale reset both to zero.
	/// </summary>
	private int _curSellingVal;
	private int _curRingEquivalence;

	/// <summary>
	/// Set by RemoveResourceCard so the next Update recomputes the compose panel exactly once.
	/// </summary>
	private bool _updateComposeInfo = false;

	private enum PanelState {
		LimitedDeal,
		LimitedDealWait,
		Compose,
		CardList,
		CardInfo,
		SendRequest,
		Error,

		Max,
	}

	private enum ComposeType {
		Base,
		Resource,
		Sell,

		Max,
	}

	/// <summary>
	/// The switch button shows _labelSell over the compose panel and _labelBack while a card list
	/// is open; Switch picks its sound from which one is showing.
	/// </summary>
	private readonly string _labelSell = "main_gui_icon_logo_16";
	private readonly string _labelBack = "main_gui_icon_logo_13";

	private PanelOneTimeDeal _panelOneTimeDeal = null;

	void Awake()
	{
	}

	void Start()
	{
		SoundManager.GetBgmPlayer().Play("BGM_MENU");

		// The card list gets this same PartyManager, so selections made in the list are what
		// ResetResourceList and Sell read back.
		_partyManager = new PartyManager();

		_resouceListItems = new List<ItemComposeResource>();

		_charaInfo = null;

		_isPartyMemberChanged = false;
		if( _spInfo != null ) {
			_spInfo.SetActive(false);
		}

		// The list is prepared and hidden at once; its slide tween reports to DoneTweenCharaList.
		_panelCardList.InitCardList( gameObject, _partyManager, PartyManager.ListType.Compose_Resource );
		_panelCardList.SetTweenEventReceiver(gameObject, "DoneTweenCharaList");
		_panelCardList.Dismiss();

		if( !goToSell ) {
			DismissSellPanel();

			// Restores the base card carried over in the static index; if the player no longer has
			// that card, no base is set.
			if( _baseCharaIdx >= 0 ) {
				CardInfo baseInfo = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
				if( baseInfo != null ) {
					_partyManager.ChangeTypeCompose(baseInfo, PartyManager.ComposeType.Base);
					SetBaseCharacter(baseInfo);
				}
			}
			BringComposePanel();
		} else {
			DismissComposePanel();
			BringSellPanel();
		}

		// Outside the tutorial, a triggered condition at index 3 saves the state and switches to
		// LimitedDeal, so the next Update sends the deal check while the progress icon is shown.
		if( !SequenceManager.IsTutorial() ) {
			// 限定パック機能-合成画面で解禁
			int optionIndex = 3;
			LimitedDealCondition condition = DataManager.limitedDealConditions[optionIndex];
			if( condition.IsTriggered() ) {
				_prevPanel = _curPanel;
				_curPanel = PanelState.LimitedDeal;
				SequenceManager.ShowProgressIcon(true);
			}
		}
		// In the tutorial the switch and map buttons stay disabled so the player cannot leave the
		// guided flow.
		if( SequenceManager.IsTutorial() ) {
			_composeTutorial.StartTutorial();
			_btnSwitch.isEnabled = false;
			_btnSwitch.UpdateColor(false, true);
			_btnMap.isEnabled = false;
			_btnMap.UpdateColor(false, true);
		}
	}

	void Update()
	{
		// The Android back key acts only when input isn't blocked, no transition is running and
		// the first description isn't showing. It closes the sort panel first and otherwise leaves
		// for the Map only if the map button is enabled.
		if( SequenceManager.IsAndroidBack() == true &&
		    SequenceManager.GetBlockFlag() == false &&
		    SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max &&
		    _compBase.IsShowingFirstDesc() == false) {
			if( _panelCardList.IsSortListIn() ) {
				_panelCardList.DismissSortPanel();
				return;
			} else {
				if( _btnMap.isEnabled ) {
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
					ExitSeqCompose("Map", TransitionType.FadeWait, false);
					return;
				}
			}
		}

		// Deferred recompute requested by RemoveResourceCard.
		if( _updateComposeInfo ) {
			UpdateComposePanelState();
			_updateComposeInfo = false;
		}

		// The request is sent once: the state moves to LimitedDealWait right after the call, so
		// later frames don't send it again.
		if( _curPanel == PanelState.LimitedDeal ) {
			int optionIndex = 3;
			LimitedDealCondition condition = DataManager.limitedDealConditions[optionIndex];
			DataManager.accessor.checkLimitedDeal(delegate(shopStoneInfo packageInfo, bool isDiscount, string image) {
				// 画面遷移チェック
				string loadedLevelName = Application.loadedLevelName;
				// The reply can arrive after the scene changed, in which case it is dropped.
				if( loadedLevelName != "Compose" ) {
					return;
				}
				// Unity's overloaded comparison makes this null after the component is destroyed;
				// a state change away from LimitedDealWait also makes the reply be ignored apart
				// from hiding the progress icon.
				if( this != null && _curPanel == PanelState.LimitedDealWait && gameObject != null ) {
					if( packageInfo != null ) {
						// The deal panel prefab is instantiated once and reused for later deals.
						if( _panelOneTimeDeal == null ) {
							GameObject obj = Resources.Load("2D/Prefab/Map/Panel_OneTimeDeal") as GameObject;
							GameObject item = NGUITools.AddChild(_nullCommonDialog, obj);
							_panelOneTimeDeal = item.GetComponent<PanelOneTimeDeal>();
						}
						_panelOneTimeDeal.InitDeal(packageInfo, isDiscount, image);
						_panelOneTimeDeal.BringIn();
						_panelOneTimeDeal._owner = gameObject;
					} else {
						// レコードがない(失効済)ので戻す
						if( _curPanel == PanelState.LimitedDealWait ) {
							_curPanel = _prevPanel;
							// ロード画面を隠す
							SequenceManager.ShowProgressIcon(false);
						}
					}
				} else {
					// ロード画面を隠す
					SequenceManager.ShowProgressIcon(false);
				}
			}, condition.key);
			_curPanel = PanelState.LimitedDealWait;
			// 限定パックの条件を更新
			condition.UpdateCondition(false);
		}

		// Counter examples for resources: 10 selected shows "10/10" in red with the animation; 3
		// shows "3/10" in green; 0 shows "0/10" in white. Other lists show the bare number.
		if( _curPanel == PanelState.CardList ) {
			int num = _panelCardList.GetSelectedCardNum();
			if( _type == ComposeType.Resource ) {
				_txtSelectNum.text = num + "/" + _maxComposeResourceNum;
			} else {
				_txtSelectNum.text = num + "";
			}
			bool isReady = false;
			if( num > 0 ) {
				isReady = true;
				if( SequenceManager.IsTutorial() && _btnDecideResource.isEnabled == false) {
					_composeTutorial.OnTapGUI();
				}
			}
			// While the decide button is shown, it is enabled only with at least one selection,
			// and the switch button has the opposite state.
			if( _btnDecideResource.gameObject.activeSelf ) {
				_btnDecideResource.isEnabled = isReady;
				_btnSwitch.isEnabled = !isReady;
			}

			if( _type == ComposeType.Resource &&
			    num == _maxComposeResourceNum ) {
				if( _nullSelNumInfo.activeSelf && _nullSelNumInfo.animation.isPlaying == false ) {
					_nullSelNumInfo.animation.Play();
				}
				_txtSelectNum.color = Color.red;
			} else {
				if( _nullSelNumInfo.activeSelf && _nullSelNumInfo.animation.isPlaying ) {
					_nullSelNumInfo.animation.Stop();
					// Sampling frame 0 after stopping puts the counter back in its resting pose
					// instead of a mid-animation frame.
					_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0);
				}
				if( num == 0 ) {
					_txtSelectNum.color = Color.white;
				} else {
					_txtSelectNum.color = Color.green;
				}
			}
		}
	}

	private void GoToNextNotification()
	{
		// Restores the state saved before the limited-deal check.
		_curPanel = _prevPanel;
	}

	void OnDestroy()
	{
		if( _resouceListItems != null ) {
			_resouceListItems.Clear();
		}
		if( _charaInfo != null ) {
			_charaInfo.Destroy();
			_charaInfo = null;
		}
		if( _nullSelNumInfo != null ) {
			_nullSelNumInfo.animation.Stop();
		}
	}

	/// <summary>
	/// A null card clears the base and all resources. Choosing a different card while another base
	/// is set demotes the old base to None and clears the resources, because they were chosen for
	/// the old base. In every case the state returns to Compose with no list type. If the list is
	/// still in, it fades out, and DoneTweenCharaList then brings the compose panel back.
	/// </summary>
	public void SetBaseCharacter(CardInfo card)
	{
		if( card == null ) {
			_partyManager.ResetResourceList();
			ResetResourceList();
			_compBase.DisableItem();

			_baseCharaIdx = -1;
		} else {
			if( _baseCharaIdx >= 0 &&
			    _baseCharaIdx != card.idx ) {
				CardInfo baseInfo = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
				_partyManager.ChangeTypeCompose(baseInfo, PartyManager.ComposeType.None);
				_partyManager.ResetResourceList();
				ResetResourceList();
			}

			// Party type and party slot are looked up in the main party so the base widget can
			// mark cards that are in use.
			PartyManager.CharacterType partyType = _partyManager.GetCharaType(_partyManager.MainPartyIdx, card.idx);
			int partyIdx = _partyManager.GetMainPartyIdx(_partyManager.MainPartyIdx, card.idx);
			_compBase.SetCardInfo(card, partyType, partyIdx);
			_baseCharaIdx = card.idx;
		}
		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;

		if( SequenceManager.IsTutorial() ) {
			_composeTutorial.OnTapGUI();
		}

		if( _panelCardList.IsPanelIn() ) {
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				_panelCardList.Dismiss();
			});
		}
	}

	/// <summary>
	/// Same clearing as SetBaseCharacter(null), without the tutorial step.
	/// </summary>
	public void DeSelectBaseItem()
	{
		_partyManager.ResetResourceList();
		ResetResourceList();
		_compBase.DisableItem();

		_baseCharaIdx = -1;

		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
		if( _panelCardList.IsPanelIn() ) {
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				_panelCardList.Dismiss();
			});
		}
	}

	/// <summary>
	/// Adds the card's price and ring value; for example cards worth 1,200 and 800 give "+2,000G".
	/// The sell button is only switched on here; DeSelectSellingCard switches it off.
	/// </summary>
	public void SelectSellingCard(CardListItem item)
	{
		_curSellingVal += item.GetSellPrice();
		_curRingEquivalence += item.GetRingEquivarence();

		_txtSellGoldVal.text = "+" + _curSellingVal.ToString("#,0") + "G";
		if( _curRingEquivalence > 0 ) {
			_txtSellRingVal.text = "+" + _curRingEquivalence.ToString("#,0");
		} else {
			_txtSellRingVal.text = string.Empty;
		}

		if( _curSellingVal > 0 ) {
			_btnExecSell.isEnabled = true;
		}
	}

	/// <summary>
	/// Subtracts the card's values; once the gold sum reaches zero the label is blanked and the
	/// sell button disabled.
	/// </summary>
	public void DeSelectSellingCard(CardListItem item)
	{
		_curSellingVal -= item.GetSellPrice();
		_curRingEquivalence -= item.GetRingEquivarence();

		if( _curSellingVal > 0 ) {
			_txtSellGoldVal.text = "+" + _curSellingVal.ToString("#,0") + "G";
		} else {
			_txtSellGoldVal.text = string.Empty;
		}
		if( _curRingEquivalence > 0 ) {
			_txtSellRingVal.text = "+" + _curRingEquivalence.ToString("#,0");
		} else {
			_txtSellRingVal.text = string.Empty;
		}

		if( _curSellingVal <= 0 ) {
			_btnExecSell.isEnabled = false;
		}
	}

	public void SelectResourceCard(long cardIdx)
	{
		SelectResource();
	}

	/// <summary>
	/// Reloads icons on the existing resource rows and re-lays out the grid and scroll view before
	/// recomputing costs, since the rows may have been updated while the panel was hidden.
	/// </summary>
	public void BringComposePanel()
	{
		_rootPanelCompose.SetActive(true);
		_btnSwitch.gameObject.SetActive(true);
		_btnSwitch.isEnabled = true;
		
		_switchLabel.spriteName = _labelSell;
		_switchLabel.transform.localScale = new Vector3(54, 25);

		if( _resouceListItems.Count > 0 ) {
			foreach( ItemComposeResource item in _resouceListItems ) {
				item.SetCharaIcon();
			}
			_nulResourceCard.Reposition();
			_panelResources.ResetPosition();
		}
		UpdateComposePanelState();

		// Cleared because the recompute just ran.
		_updateComposeInfo = false;
	}

	public void DismissComposePanel()
	{
		_rootPanelCompose.SetActive(false);
	}

	/// <summary>
	/// Composing and selling share the PartyManager selection, so the compose state, resource rows
	/// and base are cleared before the Selling list is built. Unlike BringCardListIn there is no
	/// fade here; the state is set to CardList/Sell directly.
	/// </summary>
	public void BringSellPanel()
	{
		_rootPanelSell.SetActive(true);

		_partyManager.ResetComposeState();
		ResetResourceList();
		_compBase.DisableItem();
		_baseCharaIdx = -1;

		_panelCardList.CreateCardList(PartyManager.ListType.Selling, _partyManager.MainPartyIdx);
		_panelCardList.BringIn();

		_nullSelNumInfo.SetActive(true);
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0);

		_curSellingVal = 0;
		_curRingEquivalence = 0;
		_txtSellGoldVal.text = string.Empty;
		_txtSellRingVal.text = string.Empty;
		UpdateCurrentGoldVal();

		_btnExecSell.gameObject.SetActive(true);
		_btnExecSell.isEnabled = false;

		_curPanel = PanelState.CardList;
		_type = ComposeType.Sell;
	}

	/// <summary>
	/// Resets the shared selection and hides the sell widgets, the counter, the switch button and
	/// the list, leaving the state at Compose with no list type.
	/// </summary>
	public void DismissSellPanel()
	{
		_partyManager.ResetComposeState();

		_btnExecSell.gameObject.SetActive(false);

		_rootPanelSell.SetActive(false);

		_nullSelNumInfo.animation.Stop();
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0);
		_nullSelNumInfo.SetActive(false);

		_btnSwitch.gameObject.SetActive(false);
		_panelCardList.Dismiss();

		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
	}

	/// <summary>
	/// Static reset of the data that survives scene loads.
	/// </summary>
	public static void ClearComposeData()
	{
		_baseCharaIdx = -1;
		_weaponReinforce = false;
	}

	/// <summary>
	/// Walks the resource rows and accumulates counts, gold and weapon success data, then sets the
	/// exec button, the resource button text and the base card notices. It ends by hiding the
	/// counter and decide button and forcing the state back to Compose.
	/// </summary>
	private void UpdateComposePanelState()
	{
		bool composeUP = DataManager.gameinfo.settings.compose_up;
		_spInfo.SetActive(composeUP);

		weaponParameter evoPara = null;
		float maxReinRate = -1.0f;
		float totalReinRate = 0.0f;
		_reqGoldVal = 0;
		CardInfo baseCard = null;
		if( _baseCharaIdx >= 0 ) {
			baseCard = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
		}

		int fusionNum = 0;
		int reinNum = 0;
		bool showLBReqNotice = false;
		_weaponReinforce = false;
		foreach( ItemComposeResource item in _resouceListItems ) {
			CardInfo rscInfo = item.GetCardInfo();
			if( rscInfo == null ) {
				continue;
			}

			// A same-ID character raises the limit-break notice only while the base is below its
			// table limit_break; every character resource counts as one fusion.
			if( rscInfo.type == CardType.Chara ) {
				charaParameter comPara = DataManager.chara.get(baseCard.ID);
				if( baseCard.ID == rscInfo.ID &&
				    comPara.limit_break > 0 &&
				    comPara.limit_break > baseCard.limit_break ) {
					showLBReqNotice = true;
				}
				fusionNum++;
			} else if( rscInfo.type == CardType.WeaponEvolve ) {
				// Each evolve resource adds its own evolve cost, but evoPara keeps only the last
				// one's destination weapon.
				weaponEvolve we = DataManager.weapon.getEvolve(rscInfo.ID);
				evoPara = DataManager.weapon.get(we.evol_dst);
				_reqGoldVal += GetWeaponEvoReqGold(baseCard.rarity, evoPara);
			} else if( rscInfo.type == CardType.WeaponReinforce ) {
				weaponReinforce wr = DataManager.weapon.getReinforce(rscInfo.ID);
				if( wr != null ) {
					weaponParameter bwepPara = DataManager.weapon.get(baseCard.weaponid);
					float successRate = wr.success_rate;
					// A reinforce item of a specific weapon kind that doesn't match the base
					// weapon counts at half rate; for example 40 becomes 20.
					if( wr.type != WeaponKind.ALL &&
					    wr.type != bwepPara.type ) {
						successRate *= 0.5f;
					}

					totalReinRate += successRate;
					if( maxReinRate < successRate ) {
						maxReinRate = successRate;
					}

					_weaponReinforce = true;
					reinNum++;
				}
			} else if( rscInfo.type == CardType.CharaLimitBreak ) {
				charaParameter comPara = DataManager.chara.get(baseCard.ID);
				if( comPara.limit_break > 0 &&
				    comPara.limit_break > baseCard.limit_break ) {
					showLBReqNotice = true;
				}
				fusionNum += 1;
			} else {
				fusionNum++;
			}
		}
		// Evolve resources add at most one to this count however many are selected.
		int resourceNum = reinNum + fusionNum;
		if( evoPara != null ) {
			resourceNum++;
		}

		// Example: a level 30 base of rarity 4 with weapon stats 5+3+2, one reinforce and two
		// fusion resources costs 4*(10*50+100)*1 = 2,400 plus 30*100*2 = 6,000, for 8,400G.
		if( baseCard != null ) {
			_reqGoldVal += GetWeaponReinReqGold(baseCard, reinNum, evoPara);
			_reqGoldVal += baseCard.lv * 100 * fusionNum;
		}
		_txtReqGoldVal.text = _reqGoldVal.ToString("#,0") + "G";
		UpdateCurrentGoldVal();
		
		bool isReadyExec = false;
		// The exec button needs a positive cost, enough gold and a base; with no resources the
		// cost is 0, so it stays disabled.
		if( _reqGoldVal > 0 &&
		    _curGoldVal >= _reqGoldVal &&
		    _baseCharaIdx >= 0 ) {
			if( _curPanel != PanelState.SendRequest ) {
				isReadyExec = true;
			}
		}

		if( isReadyExec ) {
			_btnExecCompose.isEnabled = true;
			_btnExecCompose.animation.Play();
		} else {
			_btnExecCompose.isEnabled = false;
			_btnExecCompose.animation.Stop();
			_btnExecCompose.gameObject.SampleAnimation(_btnExecCompose.animation.clip, 0);
		}

		// With no resources, the select-resource button is enabled only once a base exists.
		if( resourceNum == 0 ) {
			if( baseCard != null ) {
				if( _btnSelResouce.gameObject.activeSelf ) {
					_btnSelResouce.isEnabled = true;
					_txtSelectResource.text = Text.Get("SeqCompose_619");
				}
			} else {
				if( _btnSelResouce.gameObject.activeSelf ) {
					_btnSelResouce.isEnabled = false;
					_txtSelectResource.text = Text.Get("SeqCompose_620");
				}
			}

			_compBase.SetLimitBreakNotice(false);
			_compBase.SetWeponUpNotice(false, false, 0.0f);
		} else if( baseCard != null ) {
			_compBase.SetLimitBreakNotice(showLBReqNotice);

			float successRate = 0.0f;
			if( _weaponReinforce ) {
				// The max is taken out and GetWeaponSuccessRate adds it back, so the sum passed
				// equals the total; rates 30 and 20 with weapon power 25 give (30+20)*0.6 = 30.
				totalReinRate -= maxReinRate;
				successRate = GetWeaponSuccessRate(maxReinRate, totalReinRate, baseCard, evoPara);
			}

			bool showEvoNotice = (evoPara != null);
			_compBase.SetWeponUpNotice(showEvoNotice, _weaponReinforce, successRate);
		} else {
			_compBase.SetLimitBreakNotice(false);
			_compBase.SetWeponUpNotice(false, false, 0.0f);
		}

		_nullSelNumInfo.animation.Stop();
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0);
		_nullSelNumInfo.SetActive(false);
		_btnDecideResource.gameObject.SetActive(false);
		_panelCardList.SetCardNumInfo();
		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
	}

	private int GetWeaponEvoReqGold(int baseRarity, weaponParameter evoPara)
	{
		// Example: base rarity 4 and a destination rank of 3 give 4*2*5000 = 40,000; a rank 1
		// destination costs nothing.
		int evoGold = baseRarity * (evoPara.rank - 1) * 5000;
		return evoGold;
	}

	private int GetWeaponReinReqGold(CardInfo baseCard, int reinNum, weaponParameter evoPara)
	{
		// When evolving, each stat is clamped to the destination weapon's maximum, so stats the
		// new weapon can't hold add no cost.
		int pow = 0;
		if( evoPara != null ) {
			pow += Mathf.Clamp(baseCard.weaponAttack, 0, evoPara.attackMax);
			pow += Mathf.Clamp(baseCard.weaponCritical, 0, evoPara.criticalMax);
			pow += Mathf.Clamp(baseCard.weaponGuard, 0, evoPara.guardMax);
		} else {
			pow = baseCard.weaponAttack + baseCard.weaponCritical + baseCard.weaponGuard;
		}

		int reinGold = baseCard.rarity * ((pow * 50) + 100) * reinNum;
		return reinGold;
	}

	/// <summary>
	/// Weapon power is computed as in GetWeaponReinReqGold. It picks a factor of 1.0 below 10, 0.8
	/// below 20, 0.6 below 30, 0.3 below 40, 0.2 below 50 and 0.1 from 50 up, then scales the
	/// summed rate by it.
	/// </summary>
	private float GetWeaponSuccessRate(float maxRate, float totalRate, CardInfo baseCard, weaponParameter evoPara)
	{
		int pow = 0;
		if( evoPara != null ) {

			pow += Mathf.Clamp(baseCard.weaponAttack, 0, evoPara.attackMax);
			pow += Mathf.Clamp(baseCard.weaponCritical, 0, evoPara.criticalMax);
			pow += Mathf.Clamp(baseCard.weaponGuard, 0, evoPara.guardMax);

		} else {
			pow = baseCard.weaponAttack + baseCard.weaponCritical + baseCard.weaponGuard;
		}

		float factor = 0.0f;
		if( pow < 10 ) {
			factor = 1.0f;
		} else if( pow < 20 ) {
			factor = 0.8f;
		} else if( pow < 30 ) {
			factor = 0.6f;
		} else if( pow < 40 ) {
			factor = 0.3f;
		} else if( pow < 50 ) {
			factor = 0.2f;
		} else {
			factor = 0.1f;
		}

		return (maxRate + totalRate) * factor;
	}

	/// <summary>
	/// Opens the base card list; BringCardListIn does the transition.
	/// </summary>
	private void SelectBase()
	{
		if( _curPanel == PanelState.LimitedDeal ||
		    _curPanel == PanelState.LimitedDealWait ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		PartyManager.ListType lastList = _panelCardList.GetCurrentListType();
		_panelCardList.CreateCardList(PartyManager.ListType.Compose_Base, _partyManager.MainPartyIdx);
		_type = ComposeType.Base;

		if( SequenceManager.IsTutorial() ) {
			_composeTutorial.OnTapGUI();
		}

		BringCardListIn();
	}

	private void SelectResource()
	{
		if( _curPanel == PanelState.LimitedDeal ||
		    _curPanel == PanelState.LimitedDealWait ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// The resource strip is scrolled back before the list covers it.
		_panelResources.ResetPosition();

		PartyManager.ListType lastList = _panelCardList.GetCurrentListType();
		_panelCardList.CreateCardList( PartyManager.ListType.Compose_Resource, _partyManager.MainPartyIdx);
		_type = ComposeType.Resource;

		if( SequenceManager.IsTutorial() ) {
			_composeTutorial.OnTapGUI();
		}

		BringCardListIn();
	}

	/// <summary>
	/// The state becomes CardList before the fade starts, so Update starts driving the counter at
	/// once. Inside the fade callback the decide button appears only for resources and the counter
	/// only for resources and selling. The list's slide-in then ends in DoneTweenCharaList.
	/// </summary>
	private void BringCardListIn()
	{
		if( _curPanel == PanelState.LimitedDeal ||
		    _curPanel == PanelState.LimitedDealWait ) {
			return;
		}
		_curPanel = PanelState.CardList;

		_btnSwitch.gameObject.SetActive(false);

		SequenceManager.StartTransition(TransitionType.Fade, delegate() {
			if( _type == ComposeType.Resource ) {
				_btnDecideResource.gameObject.SetActive(true);
			}
			if( _type == ComposeType.Resource || _type == ComposeType.Sell ) {
				_nullSelNumInfo.SetActive(true);
				_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0);
			}

			DismissComposePanel();

			_panelCardList.BringIn();
		});
	}

	/// <summary>
	/// Needs at least one resource and a base. It collects the material indexes in row order and
	/// fills SeqComposeResult's static fields for the result scene. It then decides which warning,
	/// if any, the dialog shows, and only the plain confirmation can lead to sending.
	/// </summary>
	private void Execute()
	{
		int resourceNum = _resouceListItems.Count;
		if( resourceNum == 0 ||
		    _baseCharaIdx < 0 ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		DisableAllButtons(true);

		CardInfo baseInfo = _compBase.GetCardInfo();
		charaParameter comPara = DataManager.chara.get(baseInfo.ID);

		bool showLvMaxWarning = false;
		// The level-max warning applies only when the base is already at its current maximum
		// level.
		bool isLvMax = (baseInfo.lv == baseInfo.maxlv_now);
		int reqLb = (comPara.limit_break - baseInfo.limit_break);
		int addOverLv = 0;
		int overLbNum = 0;
		bool showLimitMaxWarning = false;
		bool showRarityWarning = false;
		bool isUseWeapon = false;
		int weaponEvoNum = 0;
		int weaponReinNum = 0;
		bool isWeaponMax = false;
		bool showRarityChange = false;
		 weaponParameter resultWepPara = null;
		 long[] materials = new long[resourceNum];

		SeqComposeResult._resourceCharaNum = resourceNum;
		int idx = 0;
		foreach( ItemComposeResource item in _resouceListItems ) {
			if( item.GetCardType() == CardType.WeaponEvolve ||
			    item.GetCardType() == CardType.WeaponReinforce) {
				// 武器を使用しているかチェック
				isUseWeapon = true;
				if( item.GetCardType() == CardType.WeaponEvolve ) {
					weaponEvoNum++;
					if( resultWepPara == null ) {
						weaponEvolve we = DataManager.weapon.getEvolve(item.GetCardID());
						resultWepPara = DataManager.weapon.get(we.evol_dst);
						weaponParameter bwepPara = DataManager.weapon.get(baseInfo.weaponid);
						if( bwepPara.rank > resultWepPara.rank ) {
							// 武器進化を行うのに元装備武器のほうがレア度が高い
							showRarityChange = true;
						}
					}
				} else {
					weaponReinNum++;
				}
			} else if( item.GetCardType() == CardType.CharaLimitBreak ) {
				// リミットブレイクの素材を使っていたらレベル最大の確認は行わない
				if( reqLb > 0 ) {
					isLvMax = false;
					showLvMaxWarning = false;
				}
				overLbNum++;
			} else {
				// レベル最大
				if( isLvMax ) {
					showLvMaxWarning = true;
				}
				if( item.GetCardInfo().ID == baseInfo.ID ) {
					// 同キャラ合成の場合はリミットブレイクの素材を使っていたら無視しても良い
					if( reqLb > 0 ) {
						isLvMax = false;
						showLvMaxWarning = false;
					}
					addOverLv++;
				}
			}
			materials[idx] = item.GetCardInfo().idx;

			int rarity = item.GetRarity();
			SeqComposeResult._resourceCharaRarity[idx] = rarity;
			// Any resource above rarity 2 adds the rarity caution to the confirmation text.
			if( rarity > 2 ) {
				showRarityWarning = true;
			}
			idx++;
		}

		// 武器合成をキャラのリミットが最大になる前に進めるのは構わないように
		if( weaponReinNum > 0) {
			if( resultWepPara == null || weaponEvoNum == 0 ) {
				resultWepPara = DataManager.weapon.get(baseInfo.weaponid);
			}
			if( baseInfo.weaponAttack >= resultWepPara.attackMax &&
			    baseInfo.weaponGuard >= resultWepPara.guardMax &&
			    baseInfo.weaponCritical >= resultWepPara.criticalMax ) {
				isWeaponMax = true;
			}
		}

		string text = string.Empty;
		bool showCancelOption = true;
		string options = Text.Get("PanelBattleGUI_345");
		PanelCommonDialog.TitleType titleType = PanelCommonDialog.TitleType.None;
		string spriteName = string.Empty;
		// Precedence: limit-break overflow, then level max, then several evolves, then weapon max,
		// then the plain confirmation. Example: needing one limit break with one limit-break item
		// and one same-ID character gives 1+1 > 1, so the overflow warning wins.
		if( overLbNum > 0 &&
		    overLbNum + addOverLv > reqLb ) {
			text = Text.Get("SeqCompose_v2_445");
			if( _resouceListItems.Count - overLbNum > 0 ) {
				text += "\n\n";
				text += NGUIFontColorTag.red + Text.Get("SeqCompose_v2_446");
				text += Text.Get("SeqCompose_v2_447"); // リミットブレイクの素材を合成してもレベルが上限を超えることはありません。
			}
			options = Text.Get("U_Panel_Common_17"); // 合成
			// Warnings get a single OK button; the callback treats OK on a warning as going back,
			// not as sending.
			showCancelOption = false;
			titleType = PanelCommonDialog.TitleType.Texture;
			spriteName = "com_gui_Caption_Caution";
			showLimitMaxWarning = true;

		} else if( showLvMaxWarning ) {
			text = Text.Get("SeqCompose_621");
			if( isUseWeapon ) {
				text += "\n\n";
				text += NGUIFontColorTag.red + Text.Get("SeqCompose_622");
				text += Text.Get("SeqCompose_623");
			}
			options = Text.Get("U_Panel_Common_17"); // 合成
			showCancelOption = false;
			titleType = PanelCommonDialog.TitleType.Texture;
			spriteName = "com_gui_Caption_Caution";

		} else if( weaponEvoNum > 1 ) {
			text = NGUIFontColorTag.red + Text.Get("SeqCompose_624");
			text += Text.Get("SeqCompose_625"); // 武器進化は同時にひとつの武器しかできません。
			text += Text.Get("SeqCompose_626"); // 複数の武器進化が素材になっているので合成できません。
			text += Text.Get("SeqCompose_627"); // 武器進化を行う場合は、武器進化1つと、武器強化（又はスキル継承）した武器をセットで選択してください。
			options = Text.Get("U_Panel_Common_17"); // 合成
			showCancelOption = false;
			titleType = PanelCommonDialog.TitleType.Texture;
			spriteName = "com_gui_Caption_Caution";

		} else if( isWeaponMax ) {
			text = Text.Get("SeqCompose_628"); // 装備中の武器のステータスが既に限界値に達しています。
			text += Text.Get("SeqCompose_629"); // このまま武器強化の素材を合成してもステータスの上昇は起こりません。
			options = Text.Get("U_Panel_Common_17"); // 合成
			showCancelOption = false;
			titleType = PanelCommonDialog.TitleType.Texture;
			spriteName = "com_gui_Caption_Caution";

		} else {
			text = Text.Get("SeqCompose_630");
			text += Text.Get("SeqCompose_631") + " " + NGUIFontColorTag.red + _reqGoldVal.ToString("#,0") + "G[-]" + "\n\n";
			if( showRarityWarning ) {
				text += NGUIFontColorTag.red + Text.Get("SeqCompose_632"); // ★以上のキャラを使用する場合、ステータスに保護はありません。
				titleType = PanelCommonDialog.TitleType.Texture;
				spriteName = "com_gui_Caption_Caution";
			}
			if( showRarityChange ) {
				text += NGUIFontColorTag.red + Text.Get("SeqCompose_633"); // 武器進化を行うのに元装備武器のほうがレア度が高いです。
				text += Text.Get("SeqCompose_634"); // このまま武器進化を行うと武器がレア度順に並び替えられます。
				titleType = PanelCommonDialog.TitleType.Texture;
				spriteName = "com_gui_Caption_Caution";
			}
			text += Text.Get("SeqCompose_635");
		}

		if( SequenceManager.IsTutorial() ) {
			_composeTutorial.OnTapGUI();
			// The tutorial never offers cancel.
			showCancelOption	= false;
		}

		// Set before the dialog opens so button refreshes during the dialog keep the exec button
		// off.
		_curPanel = PanelState.SendRequest;

		GameObject dialogObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		dialogObj.name = "Panel_Common";
		PanelCommonDialog dialog = dialogObj.GetComponent<PanelCommonDialog>();
		dialog.SetCommonDialog(delegate(bool ret) {
			// Guards against the dialog answering after this component was destroyed.
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if( this == null ) {
				return;
			}

			dialog.Dismiss(true);
			dialog = null;

			if (ret == false) {
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
				_curPanel = PanelState.Compose;
				DisableAllButtons(false);
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_FIX");

			// Repeats the warning conditions so a warning's OK only returns to the compose panel.
			if( showLimitMaxWarning || showLvMaxWarning || weaponEvoNum > 1 || isWeaponMax ) {
				_curPanel = PanelState.Compose;
				DisableAllButtons(false);
			} else {
				ExecCompose(materials);
			}
		}, titleType, spriteName, text, true, showCancelOption);
		dialog.SetOKButtonTxt(options);
		if (showCancelOption) {
			dialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));	// キャンセル
		}
	}

	/// <summary>
	/// On success the resource cards are removed from the party data, and a party change is
	/// recorded for ExitSeqCompose to upload. The limited-deal conditions are updated, then the
	/// scene moves to ComposeResult with the BGM fading. On failure the tutorial aborts by
	/// throwing, and otherwise an error window holds the Error state until it is closed.
	/// </summary>
	private void ExecCompose(long[] materials)
	{
		if( SequenceManager.IsTutorial() ) {
			_composeTutorial.OnTapGUI();
		}
		SequenceManager.ShowProgressIcon(true);
		
		DataManager.accessor.execCompose(delegate(DP_RESULT result) {
			// ロード画面を隠す
			SequenceManager.ShowProgressIcon(false);
			
			if( result == DP_RESULT.DP_RESULT_SUCCEEDED ) {
				_partyManager.RemoveComposedCards(PartyManager.ComposeType.Resource);

				if( _partyManager.IsPartyMemberChanged() ) {
					_isPartyMemberChanged = true;
					_partyManager.ClearChangedFlgParty();
				}

				if( !SequenceManager.IsTutorial() ) {
					int optionIndex = 3;
					LimitedDealCondition condition = DataManager.limitedDealConditions[optionIndex];
					if( condition.IsActive() ) {
						// Condition 3 is updated when active; otherwise condition 4 is updated
						// only if the player's money is below its threshold.
						DataManager.limitedDealConditions[optionIndex].UpdateCondition(true);
					} else {
						optionIndex = 4;
						if( DataManager.user.player.money < DataManager.limitedDealConditions[optionIndex]._condition ) {
							DataManager.limitedDealConditions[optionIndex].UpdateCondition(true);
						}
					}
				}
				ExitSeqCompose("ComposeResult", TransitionType.FadeWait, true);

				// Five or more materials report full progress on the achievement.
				if( materials.Length > 4 ) {
					AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_5, 100.0f);
				}
			} else {
				// チュートリアルの時は、強制終了(リトライでは合成失敗しているはずなので)
				if( SequenceManager.IsTutorial() ) {
					throw new Exception("ReturnToTitle");
				} else {
					SequenceManager.SetErrorWindow(delegate(bool res) {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if( this == null ) {
							return;
						}
						_curPanel = PanelState.Compose;
						DisableAllButtons(false);
					}, Text.Get("SeqCompose_636") + (int)result + ")", Text.Get("U_Panel_Common_17"));	// 合成
					_curPanel = PanelState.Error;
				}
			}
		}, _baseCharaIdx, materials);
	}

	/// <summary>
	/// Takes the sell selection from the PartyManager rather than the list widget, builds the card
	/// index list and opens a confirm dialog with the totals. Any card above rarity 2 adds a
	/// caution line and title; cancel returns to the card list with buttons restored.
	/// </summary>
	private void Sell()
	{
		 PartyManager.MemberData[] sellings = _partyManager.GetSellingCards();
		if( sellings == null || sellings.Length == 0 ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		DisableAllButtons(true);

		bool showRarityWarning = false;
		long[] soldList = new long[sellings.Length];
		for( int i=0; i<soldList.Length; i++ ) {
			soldList[i] = sellings[i]._cardInfo.idx;
			if( sellings[i].GetRarity() > 2 ) {
				showRarityWarning  = true;
			}
		}

		string text = string.Empty;
		text += Text.Get("SeqCompose_637") + " " + NGUIFontColorTag.green + _curSellingVal.ToString("#,0") + "G[-]\n"; // 売却後売却額
		if( _curRingEquivalence > 0 ) {
			text += Text.Get("SeqCompose_638") + " " + NGUIFontColorTag.green + _curRingEquivalence.ToString("#,0") + "[-]"; // 運命の指輪
		}
		text += "\n";

		PanelCommonDialog.TitleType titleType = PanelCommonDialog.TitleType.None;
		string spriteName = string.Empty;
		if( showRarityWarning ) {
			text += NGUIFontColorTag.red + Text.Get("SeqCompose_640"); // ★以上のキャラを選択しています。\nこのまま進めると大切なカードを売却してしまう事がありますが、よろしいですか？
			titleType = PanelCommonDialog.TitleType.Texture;
			spriteName = "com_gui_Caption_Caution";
		}

		GameObject dialogObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		PanelCommonDialog dialog = dialogObj.GetComponent<PanelCommonDialog>();
		dialog.SetCommonDialog(delegate(bool ret) {
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if( this == null ) {
				return;
			}

			dialog.Dismiss(true);
			dialog = null;

			if (ret == false) {
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
				_curPanel = PanelState.CardList;
				DisableAllButtons(false);
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_FIX");

			ExecSell(soldList);
		}, titleType, spriteName, text, true, true);
		dialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
		dialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));	// キャンセル
	}

	/// <summary>
	/// Shows the progress icon and holds SendRequest until the server answers.
	/// </summary>
	private void ExecSell(long[] soldList)
	{
		// ローディング表示
		SequenceManager.ShowProgressIcon(true);

		_curPanel = PanelState.SendRequest;
		
		DataManager.accessor.sellCard(delegate (DP_RESULT result) {
			
			// ロード画面を隠す
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if( this == null ) {
				return;
			}
			
			if( result == DP_RESULT.DP_RESULT_SUCCEEDED ) {
				_curSellingVal = 0;
				// The ring total is copied before being reset so the banner can still show it.
				int ringEquivalence = _curRingEquivalence;
				_curRingEquivalence = 0;
				_txtSellGoldVal.text = "+0G";
				_txtSellRingVal.text = string.Empty;
				UpdateCurrentGoldVal();

				_partyManager.RemoveComposedCards(PartyManager.ComposeType.Sell);
				if( _partyManager.IsPartyMemberChanged() ) {
					_isPartyMemberChanged = true;
					_partyManager.ClearChangedFlgParty();
				}

				// The list is rebuilt so sold cards disappear, and its textures and counter are
				// refreshed.
				_panelCardList.CreateCardList(PartyManager.ListType.Selling, _partyManager.MainPartyIdx);
				_panelCardList.SetCardTex();
				_panelCardList.SetCardNumInfo();

				if( ringEquivalence > 0 ) {
					string sprite = "2D/Texture/Common/banner_GetFortuneRing";
					// French text uses its own banner texture.
					if( Text.Language == Language.FRENCH ) {
						sprite = "2D/Texture/Common/banner_GetFortuneRing_FR";
					}
					GameObject dialogObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
					PanelCommonDialog dialog = dialogObj.GetComponent<PanelCommonDialog>();
					dialog.SetCommonDialog(delegate(bool ret) {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if( this == null ) {
							return;
						}
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						dialog.Dismiss( true );
						dialog	= null;
						DisableAllButtons(false);
						_curPanel		= PanelState.CardList;
					}, PanelCommonDialog.TitleType.SimpleTexture, sprite, Text.Get("SeqCompose_641") + NGUIFontColorTag.green + ringEquivalence.ToString("#,0") + Text.Get("SeqCompose_642"), true, false);

				} else {
					DisableAllButtons(false);
					_curPanel = PanelState.CardList;
				}
			} else {
				// A negative result ends the session by throwing; a positive failure code shows an
				// error window and keeps the Error state until it is closed.
				if( result < 0 ) {
					throw new Exception("ReturnToTitle");
				} else {
					SequenceManager.SetErrorWindow(delegate(bool res) {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if( this == null ) {
							return;
						}
						DisableAllButtons(false);
						_curPanel = PanelState.CardList;
					}, Text.Get("SeqCompose_643"), Text.Get("U_Panel_Common_17"));
					_curPanel = PanelState.Error;
				}
			}
			
		}, soldList);
	}

	/// <summary>
	/// Disabling turns off every action button. Enabling recomputes the exec buttons from the
	/// current state, so callers set _curPanel before calling this with false.
	/// </summary>
	private void DisableAllButtons(bool disable)
	{
		_btnSwitch.isEnabled = !disable;
		_btnMap.isEnabled = !disable;

		if( disable ) {
			// すべてのボタンを無効
			_btnExecCompose.isEnabled = false;
			_btnExecCompose.animation.Stop();
			_btnExecCompose.gameObject.SampleAnimation(_btnExecCompose.animation.clip, 0);

			_btnExecSell.isEnabled		= false;
		} else {
			// コンポーズボタンの状態
			SetComposeButtonState();
			
			SetSellButtonState();
		}
	}

	/// <summary>
	/// Same readiness rule as UpdateComposePanelState, using the cached cost and gold values.
	/// </summary>
	private void SetComposeButtonState()
	{
		bool ready = false;
		if( _reqGoldVal > 0 && _curGoldVal >= _reqGoldVal && _baseCharaIdx >= 0 ) {
			if( _curPanel != PanelState.SendRequest ) {
				ready = true;
			}
		}
		if( ready ) {
			_btnExecCompose.isEnabled = true;
			_btnExecCompose.animation.Play();
		} else {
			_btnExecCompose.isEnabled = false;
			_btnExecCompose.animation.Stop();
			_btnExecCompose.gameObject.SampleAnimation(_btnExecCompose.animation.clip, 0);
		}
	}

	private void SetSellButtonState()
	{
		// Uses the list's selected count, not the gold sum.
		int num = _panelCardList.GetSelectedCardNum();
		if( num > 0 ) {
			_btnExecSell.isEnabled = true;
		} else {
			_btnExecSell.isEnabled = false;
		}
	}
	
	private void UpdateCurrentGoldVal()
	{
		// Reads the current money into both gold labels.
		_curGoldVal = DataManager.user.player.money;
		_txtCurGoldVal.text = _curGoldVal.ToString("#,0") + "G";
		_txtCurGoldVal_Sell.text = _curGoldVal.ToString("#,0") + "G";

		int curRingNum = 0;
		// The count stored under item key 13 goes to the ring label, or 0 when the key is absent.
		if (DataManager.user.player.item.ContainsKey(13)){
			curRingNum = DataManager.user.player.item[13];
		}
		_txtCurRingVal.text = curRingNum.ToString("#,0");
	}

	/// <summary>
	/// Creates the card info view on first use. If the prefab has no CharaInfo component, it
	/// returns without hiding anything or changing the state. It hides whichever panel _type says
	/// is showing; OnClickExit uses the same _type to bring it back.
	/// </summary>
	public void ShowCardInfo(CardInfo card)
	{
		if( _charaInfo == null ) {
			GameObject obj = Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject;
			GameObject item = NGUITools.AddChild(_nullCharaInfo, obj);
			item.name = "UI_Root_CharaInfo";
			CharaInfo[] trans = item.GetComponentsInChildren<CharaInfo>(true);
			if( trans != null && trans.Length > 0 ) {
				_charaInfo = trans[0];
				_charaInfo.Initialize(_camera, gameObject, CharaInfo.SideMenuType.Compose);
			} else {
				_charaInfo = null;
				return;
			}
		}

		if( _type == ComposeType.Max ) {
			DismissComposePanel();
		} else if( _type == ComposeType.Sell ) {
			_rootPanelSell.SetActive(false);
		} else {
			_nullCardList.SetActive(false);
		}
		_charaInfo.Show(card);
		_curPanel = PanelState.CardInfo;
	}

	/// <summary>
	/// From the compose panel it fades to the sell panel. From a card list it closes the list: a
	/// resource list rebuilds the rows from what was selected, and a sell list clears the shared
	/// selection. The fade-out then ends in DoneTweenCharaList, which brings the compose panel back
	/// because the state is Compose. In other states only the sound plays and the button hides.
	/// </summary>
	private void Switch()
	{
		if( _curPanel == PanelState.LimitedDeal ||
		    _curPanel == PanelState.LimitedDealWait ) {
			return;
		}
		if( _switchLabel.spriteName == _labelBack ) {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		} else {
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		}

		_btnSwitch.gameObject.SetActive(false);

		switch( _curPanel ) {
		case PanelState.Compose:
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				DismissComposePanel();
				BringSellPanel();
			});
			break;
		case PanelState.CardList:
			if( _type == ComposeType.Resource ) {
				ResetResourceList();
			} else if( _type == ComposeType.Sell ) {
				DismissSellPanel();
			}

			_curPanel = PanelState.Compose;
			_type = ComposeType.Max;




			_nullSelNumInfo.animation.Stop();
			_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0);
			_nullSelNumInfo.SetActive(false);
			_btnDecideResource.gameObject.SetActive(false);
			_btnSwitch.gameObject.SetActive(false);
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				_panelCardList.Dismiss();
			});
			break;
		}
	}

	/// <summary>
	/// Setting the state to Max and disabling the buttons stops further actions while leaving. The
	/// switch button stays drawn as enabled but its collider is off. When party members changed,
	/// the parties are uploaded first and the sequence changes in that callback; otherwise it
	/// changes at once.
	/// </summary>
	private void ExitSeqCompose(string nextSeqName, TransitionType transType, bool stopBGM)
	{
		_curPanel = PanelState.Max;
		goToSell = false;
		DisableAllButtons(true);
		_btnSwitch.isEnabled = true;
		_btnSwitch.collider.enabled = false;

		if( _isPartyMemberChanged ) {
			SequenceManager.ShowProgressIcon(true);

			int forceMain = _partyManager.MainPartyIdx;

			DataManager.accessor.setParties(delegate(DP_RESULT result) {
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if( this == null ) {
					return;
				}

				if( stopBGM ) {
					SoundManager.GetBgmPlayer().FadeOut(0.5f);
				}
				SequenceManager.ChangeSequence(nextSeqName, transType);
			}
			, _partyManager.MainPartyIdx
			, _partyManager.setForm
			, null
			, null
			);
		} else {
			if( stopBGM ) {
				SoundManager.GetBgmPlayer().FadeOut(0.5f);
			}
			SequenceManager.ChangeSequence(nextSeqName, transType);
		}
	}

	/// <summary>
	/// Only acts while the card info view is open, restoring the panel and state that ShowCardInfo
	/// hid.
	/// </summary>
	private void OnClickExit()
	{
		if( _curPanel != PanelState.CardInfo ) {
			return;
		}
		if( _type == ComposeType.Max ) {
			BringComposePanel();
			_curPanel = PanelState.Compose;
		} else if( _type == ComposeType.Sell ) {
			_rootPanelSell.SetActive(true);
			_curPanel = PanelState.CardList;
		} else {
			_nullCardList.SetActive(true);
			_curPanel = PanelState.CardList;
		}
	}

	private void OnClickMap()
	{
		// The confirm sound is skipped while the card info view is open.
		if( _curPanel != PanelState.CardInfo ) {
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
		}
		ExitSeqCompose("Map", TransitionType.FadeWait, false);
	}

	private void OnClickGo()
	{
		ExitSeqCompose("Map", TransitionType.FadeWait, false);
	}

	/// <summary>
	/// Rebuilds the resource rows from the list selection and fades the list out.
	/// DoneTweenCharaList then shows the compose panel, whose BringComposePanel recomputes the
	/// costs.
	/// </summary>
	private void DecideResources()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		ResetResourceList();

		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;

		_nullSelNumInfo.animation.Stop();
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0);
		_nullSelNumInfo.SetActive(false);
		_btnDecideResource.gameObject.SetActive(false);
		_btnSwitch.gameObject.SetActive(false);

		if( SequenceManager.IsTutorial() ) {
			_composeTutorial.OnTapGUI();
		}


		SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
			_panelCardList.Dismiss();
		});
	}

	/// <summary>
	/// Syncs the row widgets with the PartyManager's resource array. Existing rows are reused,
	/// missing ones created and extra ones destroyed. Example: 3 rows and 5 resources update rows
	/// 0–2 and create 3–4; 5 rows and 2 resources update 0–1 and remove 4, 3, 2.
	/// </summary>
	private void ResetResourceList()
	{
		_texManager.UnloadResouces(0, false);

		PartyManager.MemberData[] composeResources = _partyManager.GetComposeResources();
		int resourceNum = 0;
		if( composeResources != null ) {
			resourceNum = composeResources.Length;
		}
		int itemNum = _resouceListItems.Count;

		ItemComposeResource newItem = null;
		for( int i=0; i<resourceNum; i++ ) {
			if( i >= itemNum ) {
				GameObject obj = Resources.Load("2D/Prefab/Compose/ResourceListItem") as GameObject;
				GameObject item = NGUITools.AddChild(_nulResourceCard.gameObject, obj);
				item.name = string.Format("ResourceListItem_{0:D3}", i);
                // iPad layouts narrow each row to 90% width.
                item.transform.localScale = Utility.CheckForIPAD() ? new Vector3(0.9f, 1f, 1f) : item.transform.localScale;

                newItem = item.GetComponent<ItemComposeResource>();
				newItem.Initialize(_texManager, this, composeResources[i]);

				_resouceListItems.Add(newItem);
			} else {
				newItem = _resouceListItems[i];
				newItem.SetResourceInfo( composeResources[i] );
			}
		}
		// Removal runs from the end so RemoveAt doesn't shift the indexes still to be visited.
		for( int i=itemNum-1; i>=resourceNum; i-- ) {
			_resouceListItems[i].gameObject.SetActive(false);
			NGUITools.Destroy(_resouceListItems[i].gameObject);
			_resouceListItems.RemoveAt(i);
		}
	}

	/// <summary>
	/// Clears the card's compose role and rebuilds the rows. The cost recompute waits for the next
	/// Update through _updateComposeInfo.
	/// </summary>
	public void RemoveResourceCard(long cardIndex)
	{
		CardInfo Card = DataManager.user.player.GetCardInfoByIndex(cardIndex);
		_partyManager.ChangeTypeCompose(Card, PartyManager.ComposeType.None);
		ResetResourceList();

		if( _resouceListItems.Count > 0 ) {
			foreach( ItemComposeResource item in _resouceListItems ) {
				item.SetCharaIcon();
			}
			_nulResourceCard.Reposition();
			_panelResources.ResetPosition();
		}

		_updateComposeInfo = true;
	}

	/// <summary>
	/// Opens the base card's info view inside a fade; ShowCardInfo hides the compose panel because
	/// _type is Max there.
	/// </summary>
	private void Info()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SequenceManager.StartTransition(TransitionType.Fade, delegate() {
			CardInfo baseInfo = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
			ShowCardInfo(baseInfo);
		});
	}

	/// <summary>
	/// Called when the list's slide tween ends. In CardList the list has just arrived, so the
	/// switch button turns into a wider back button. Otherwise the list has left and the compose
	/// panel returns. The limited-deal states leave the transition unfinished until they end.
	/// </summary>
	public void DoneTweenCharaList()
	{
		if( _curPanel == PanelState.LimitedDeal ||
		    _curPanel == PanelState.LimitedDealWait ) {
			return;
		}
		if( _curPanel == PanelState.CardList ) {
			SequenceManager.FinishTransition();

			_btnSwitch.gameObject.SetActive(true);
			_btnSwitch.isEnabled = true;
			
			_switchLabel.spriteName = _labelBack;
			_switchLabel.transform.localScale = new Vector3(100, 25);
		} else {
			SequenceManager.FinishTransition();
			BringComposePanel();
		}
	}

	private void GoToParty()
	{
		// Plays the confirm sound unless the card info view is open, then switches to the Party
		// sequence directly.
		if( _curPanel != PanelState.CardInfo ) {
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
		}
		SequenceManager.ChangeSequence("Party");
	}

	/// <summary>
	/// Creates the profile panel on first use and reinitializes it with the given id each time.
	/// </summary>
	private void DisplayUserProfile(string id)
	{
		if( _panelProfile == null ) {
			GameObject obj = Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject;
			GameObject item = NGUITools.AddChild(_nullCommonDialog, obj);
			_panelProfile = item.GetComponent<PanelDisplayProfile>();
		}
		_panelProfile.Initialize(id);
		_panelProfile.BringIn();
	}
}
