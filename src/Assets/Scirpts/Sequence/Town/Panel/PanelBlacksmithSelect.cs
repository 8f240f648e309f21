/*
 * Builds a panel listing, for each card a crafted weapon requires, which owned character can do
 * the crafting and in what state. Initialize must run first: it derives BlackSmith entries from
 * crafting, party and card data, adds one list item per entry and stores the parent that receives
 * a choice. The tweener drives showing and hiding, and its finish callback enables exit after a
 * forward play or destroys the panel after a reverse one. Opening details hides the tweener object
 * behind a detail view until back or exit restores it.
 */
using System.Collections.Generic;

using UnityEngine;

///<summary>
///ブラックスミス選択画面のクラス
///</summary>
public class PanelBlacksmithSelect : MonoBehaviour
{
	[SerializeField] private NGUIGridClipping	_rootListObject;	// Gridコンポーネントへの参照
	[SerializeField] private UIButton			_btnExit;			// 終了ボタンへの参照
	[SerializeField] private UITweener			_tweener;			// パネル操作オブジェクト

	private List<CraftCharaItem>		_craftCharaList;					// クラフト可能なキャラ情報
	private BlackSmith[]				_blacksmithData;					// クラフト可能なキャラ情報
	
	private GameObject					_parentObject;						// 親オブジェクト
	
	public int							_assignedWeapon;					// 生成物
	private GameObject					_charaInfoObj;
	
	private void Start()
	{
		// The finish callback is bound by method name, so renaming TweenEventReceiver stops both
		// exit enabling and destruction.
		_tweener.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEventReceiver";	// as the prefab set it
	}

	private void Update()
	{
		// 端末のBackボタン取得
		if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag())
		{
			// Back closes the detail view if one is open, otherwise dismisses the whole panel.
			if (_charaInfoObj==null)
			{
				OnExit();
			}
			else
			{
				OnClickExit();
			}
		}
	}

	/// <summary>
	/// Returns true when id sits in the main or sub slots of any party form.
	/// </summary>
	private bool CheckIsInParty(long id)
	{
		foreach (PartyForm form in DataManager.user.player.forms)
		{
			foreach (long tag in form.mainForm) {
				if (tag == id)
				{
					return true;
				}
			}
			foreach (long tag in form.subForm)
			{
				if (tag == id)
				{
					return true;
				}
			}
		}

		return false;
	}

	private BlackSmith CreateBlackSmith(int charaID, long idx, CraftCharaItem.DisplayMode dm)
	{
		BlackSmith result = new BlackSmith();
		result.charaID = charaID;
		result.idx = idx;
		result.displayMode = dm;
		return result;
	}

	/// <summary>
	/// For each required card the first match wins: a character already crafting, then one in any
	/// party form, then owned copies as Available; with no owned copy it adds NotExist with index
	/// 0.
	/// </summary>
	private void GenerateSmithData(int craftingID)
	{
		List<BlackSmith> list = new List<BlackSmith>();

		daCraftingWeapon wepClass = DataManager.craftingInfo.GetWeaponByWeaponID(craftingID);
		foreach (int cardID in wepClass.req_card_list)
		{
			bool flag = false;
			if (DataManager.gameinfo.crafting != null)
			{
				foreach (CraftingCharacter chara in DataManager.gameinfo.crafting.crafting_character)
				{
					if (!flag && chara.card_id == cardID)
					{
						flag = true;
						list.Add(CreateBlackSmith(cardID, chara.idx, CraftCharaItem.DisplayMode.Crafting));
						break;
					}
				}
			}
			if (flag) continue;

			foreach (PartyForm form in DataManager.user.player.forms)
			{
				// Main and sub slots are merged so one break ends this form; flag stops later
				// forms from adding again.
				List<long> tagList = new List<long>();
				tagList.AddRange(form.mainForm);
				tagList.AddRange(form.subForm);
				foreach (long tag in tagList) {
					int cid = DataManager.user.player.GetCardIDByIndex(tag);
					if (!flag && cid == cardID)
					{
						flag = true;
						list.Add(CreateBlackSmith(cardID, tag, CraftCharaItem.DisplayMode.InParty));
						break;
					}
				}
			}
			if (flag) continue;

			bool exist = false;
			foreach (CardInfo card in DataManager.user.player.card)
			{
				if (card.ID == cardID)
				{
					exist = true;
					// The first owned copy adds an Available entry; later copies reuse it, raising
					// its index to a higher-level copy, e.g. copies at level 10 then 25 leave the
					// entry on the level 25 card.
					foreach (BlackSmith bs in list)
					{
						if (bs.charaID == card.ID)
						{
							flag = true;
							CardInfo tmpCard = DataManager.user.player.GetCardInfoByIndex(bs.idx);
							if (tmpCard != null)
							{
								if (tmpCard.lv < card.lv)
								{
									bs.idx = card.idx;
									break;
								}
							}
						}
					}
					if (!flag)
						list.Add(CreateBlackSmith(cardID, card.idx, CraftCharaItem.DisplayMode.Available));
				}
			}
			if (!exist)
			{
				list.Add(CreateBlackSmith(cardID, 0, CraftCharaItem.DisplayMode.NotExist));
			}
		}

		// Initialize reads this array right after, so it must be rebuilt before items are made.
		_blacksmithData = list.ToArray();
		_assignedWeapon = wepClass.weapon_id;
	}

	//リストの作成
	public void Initialize(MapTextureManager texManager, int craftingID, GameObject parentObject)
	{
		GenerateSmithData(craftingID);

		//リストを一回クリアする
		_craftCharaList = new List<CraftCharaItem>();

		//以降リストのセットアップ
		foreach (BlackSmith index in _blacksmithData)
		{
			//追加オブジェクトの生成
			GameObject obj = NGUITools.AddChild(_rootListObject.gameObject, 
				Resources.Load("2D/Prefab/Crafting/CraftCharaItem") as GameObject);
			if (obj != null)
			{
				//オブジェクトのスクリプト取得
				obj.name = "CraftCharaItem_" + _craftCharaList.Count;
				CraftCharaItem item = obj.GetComponent<CraftCharaItem>();

                daCraftingWeapon wepClass = DataManager.craftingInfo.GetWeaponByWeaponID(craftingID);

				// NotExist entries have no card to look up, so only the chara ID is passed; others
				// get a crafting time from the card's level, rarity and the weapon's base time.
				if (index.displayMode == CraftCharaItem.DisplayMode.NotExist)
				{
					item.Initialize(index.charaID, texManager);
				}
				else
				{
					CardInfo card = DataManager.user.player.GetCardInfoByIndex(index.idx);
					int time = DataManager.craftingInfo.GetCraftingTime(card.lv, card.rarity, wepClass.req_fragment.base_crafting_time);
					item.Initialize(index.idx, time, texManager, index.displayMode, gameObject);
				}

				_craftCharaList.Add(item);
			}
		}
		//Grid開始１
		_rootListObject.Initialize(true);

		_parentObject = parentObject;
	}

	// 表示開始
	public void BringIn()
	{
		_tweener.Play(true);
	}

	// 画面を閉じる
	public void Dismiss()
	{
		// Exit stays disabled while closing, so it cannot fire twice; only a finished forward play
		// enables it again.
		_btnExit.isEnabled = false;

		_tweener.Play(false);
	}

	//選択された
	private void OnCharaSelect(long idx)
	{
		// The parent gets the index under the same message name; Dismiss then ends in Destroy
		// through the reverse tween.
		_parentObject.SendMessage("OnCharaSelect", idx);

		Dismiss();
	}

	// TweenEventからの受信
	private void TweenEventReceiver()
	{
		if (_tweener.direction == AnimationOrTween.Direction.Forward)
		{
			_btnExit.isEnabled = true;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	// 詳細情報表示
	private void OnCharaInfo(long idx)
	{
		// The detail view is built inside the fade callback, with the list hidden beneath it.
		SequenceManager.StartTransition(TransitionType.Fade, () =>
		{
			SequenceManager.FinishTransition();

			this._tweener.gameObject.SetActive(false);

			Camera uiCamera = GameObject.Find("Camera").GetComponent<Camera>();
			this._charaInfoObj = NGUITools.AddChild(this.gameObject, 
							     (Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject));

			CharaInfo cInfo = this._charaInfoObj.GetComponentInChildren<CharaInfo>();

			cInfo.Initialize(uiCamera, this.gameObject, CharaInfo.SideMenuType.Helper);
			cInfo.Show(DataManager.user.player.GetCardInfoByIndex(idx));				
		});

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
	}

	// 終了ボタン
	private void OnExit()
	{
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");

		Dismiss();
	}

	// 詳細情報を閉じる
	private void OnClickExit()
	{
		// Clearing the reference sends the next back press to OnExit again.
		Destroy(this._charaInfoObj);
		this._charaInfoObj = null;
		this._tweener.gameObject.SetActive(true);
		SequenceManager.FinishTransition();
	}
}
