/*
 * Shows one party as six card slots, four main members and two sub members, taken from
 * PartyManager. InitPartyList must run first to store the manager and the sequence object and to
 * make sure the slots exist. CreatePartyList then fills the slots, creating CardListItem objects
 * on the first call and reusing them after that. Taps are forwarded to
 * PartyManager.SetChangeTarget and to the sequence object by SendMessage, and only while
 * _updatePanel is set. The tween runs in reverse to open and forward to close, and
 * TweenReceiverPartyList deactivates the panel after a forward run.
 */
using UnityEngine;
using System.Collections.Generic;

// パーティリストパネル管理用コンポーネント
public class PanelPartyList : MonoBehaviour
{
	public CardResourceManager _resourceManager;
	public UITable _uiTable;
	/// <summary>
	/// Played backward to open and forward to close.
	/// </summary>
	public UITweener _tweenParty;			// パーティリストのトゥイーン
	public GameObject[] _nullPartyItem;		// 親となるダミーオブジェクト
	public GameObject[] _emptyBox;			// 空箱
	public UIDraggablePanel _dragPanel;

	public UIButton _btnSetMainParty;
	public GameObject _mainBtnAnim;			// メイン設定ボタンのアニメオブジェクト
	public UISprite _btnSprite;

	GameObject _seqObj;						// 親シーケンスオブジェクト（カードタップイベント転送用）
	PartyManager _partyManager;				// パーティ管理人

	List<CardListItem> _listItemsMain;		// リストアイテム
	List<CardListItem> _listItemsSub;		// (パートナー用)

	int _curPartyIdx;						// 表示中パーティのインデックス
	/// <summary>
	/// Set by BringIn and Hide(false), and cleared by Dismiss and Hide(true); card taps and
	/// selections are ignored while it is false.
	/// </summary>
	bool _updatePanel;						// 表示されているかどうか

	readonly string _spriteSetMain = "main_gui_ButtonParty_01";		// メインパーティ設定ボタンのスプライト名
	readonly string _spriteMainParty = "main_gui_ButtonParty_02";	// 表示中パーティがメインの場合のボタンのスプライト名


	// =========================================================================
	// Unity patterns
	// =========================================================================

	// MonoBehaviour
	void Awake()
	{
		_partyManager = null;
		_updatePanel = false;
		_mainBtnAnim.SetActive(false);
	}


	// =========================================================================
	// Public functions
	// =========================================================================

	// パーティリスト初期化（最初に呼ぶ）
	public void InitPartyList(GameObject sequenceObj, PartyManager partyManager)
	{
		_partyManager = partyManager;
		_seqObj = sequenceObj;

		// リストアイテム情報の作成
		_listItemsMain = new List<CardListItem>();
		_listItemsSub = new List<CardListItem>();
		// Arrays are passed by ref so any replacements made for an empty prefab are written back
		// into the fields.
		CreatePartySlots(_uiTable, ref _nullPartyItem, ref _emptyBox);
	}

	// the prefab's six slots (4 main, 2 sub), each with its empty box
	public static void CreatePartySlots(UITable table, ref GameObject[] partyItems, ref GameObject[] emptyBoxes)
	{
		// An empty array is replaced by six new slots; slots that are already present are kept.
		if (partyItems.Length == 0) { partyItems = new GameObject[6]; emptyBoxes = new GameObject[6]; }
		for (int i = 0; i < 6; i++)
		{
			if (partyItems[i] == null)
			{
				partyItems[i] = NGUITools.AddChild(table.gameObject);
				partyItems[i].name = "NullPartyItem_" + i;
				emptyBoxes[i] = NGUITools.AddChild(partyItems[i]);
				emptyBoxes[i].name = "EmptyBox";
				// The target is not set here; CreatePartyList points it at the card item in the
				// same slot.
				emptyBoxes[i].AddComponent<UIButtonMessage>().functionName = "OnClick";
			}
		}
	}

	// 指定インデックスのパーティリストを作成（InitPartyList()を先に呼んでおくのこと）
	public void CreatePartyList(int partyIdx)
	{
		// カード画像配置部分はContentsの仕様上この位置で一度削除しないと都合が悪い
		_resourceManager.UnloadResouces(0, true);

		// パーティパネルを可視化
		_tweenParty.gameObject.SetActive(true);

		_curPartyIdx = partyIdx;
		// Either list may be null, and a null list is treated as zero members.
		List<PartyManager.MemberData> members = _partyManager.GetPartyMember(partyIdx);
		List<PartyManager.MemberData> subMembers = _partyManager.GetSubMember(partyIdx);

		int memNum = 0;
		if (members != null)
		{
			memNum = members.Count;
		}
		int subMemNum = 0;
		if (subMembers != null)
		{
			subMemNum = subMembers.Count;
		}

		// ------------------------
		// メインメンバーリストアイテムを表示
		// ------------------------
		GameObject obj = null;
		CardListItem listItem = null;
		PartyManager.MemberData data = null;
		UIButtonMessage uiMessage = null;

		bool isMainParty = _partyManager.MainPartyIdx == partyIdx;
		for (int i = 0; i < 4; i++)
		{
			// カードがセットされていなければカード無しに
			if (i < memNum)
			{
				data = members[i];
				_emptyBox[i].SetActive(false);
			}
			else
			{
				// An empty slot gets a member with no card and shows its empty box.
				data = new PartyManager.MemberData(null, PartyManager.CharacterType.Party);
				_emptyBox[i].SetActive(true);
			}

			if (i >= _listItemsMain.Count)
			{
				// ====
				// Instantiate
				obj = NGUITools.AddChild(_nullPartyItem[i], Resources.Load("2D/Prefab/Party/CardListItem") as GameObject);
				obj.name = "CardListItem_Main_" + i;
				listItem = obj.GetComponent<CardListItem>();
				_listItemsMain.Add(listItem);

				// 情報を設定
				listItem.Initialize(_resourceManager, gameObject, data);
			}
			else
			{
				// =====
				// 再利用
				listItem = _listItemsMain[i];
				listItem.SetCardInfo(data);
			}

			listItem.SetPartyTag(PartyManager.CharacterType.Party, i, isMainParty);
			listItem.SetLockState(true);

			// 空箱にリストアイテムのOnHoverイベントを転送
			//データのないアイテムのタップが反応しない為送信先を変更、参照バグをスルー
			uiMessage = _emptyBox[i].GetComponent<UIButtonMessage>();
			// A tap on the empty box then reaches the card item, so empty slots can still start a
			// member change.
			uiMessage.target = listItem.gameObject;

			listItem.SetItemForSale(false, false);
			listItem.SetCostInfo(false);

			listItem.EnableCollider(true);

			listItem.SetScrollBorder(0f, 0f);
		}
		// ------------------------
		// サブメンバーリスト表示（パートナー用）
		// ------------------------
		int count = 4;
		for (int i = 0; i < 2; i++)
		{
			// カードがセットされていなければカード無しに
			if (i < subMemNum)
			{
				data = subMembers[i];
				_emptyBox[count].SetActive(false);
			}
			else
			{
				data = new PartyManager.MemberData(null, PartyManager.CharacterType.Sub);
				_emptyBox[count].SetActive(true);
			}

			if (i >= _listItemsSub.Count)
			{
				// ====
				// Instantiate
				obj = NGUITools.AddChild(_nullPartyItem[count], Resources.Load("2D/Prefab/Party/CardListItem") as GameObject);
				obj.name = "CardListItem_Sub_" + i;
				listItem = obj.GetComponent<CardListItem>();
				_listItemsSub.Add(listItem);

				// 情報を設定
				listItem.Initialize(_resourceManager, gameObject, data);
			}
			else
			{
				// =====
				// 再利用
				listItem = _listItemsSub[i];
				listItem.SetCardInfo(data);
			}

			listItem.SetPartyTag(PartyManager.CharacterType.Sub, count, isMainParty);
			listItem.SetLockState(true);

			// 空箱にリストアイテムのOnHoverイベントを転送
			//データのないアイテムのタップが反応しない為送信先を変更、参照バグをスルー
			uiMessage = _emptyBox[count].GetComponent<UIButtonMessage>();
			uiMessage.target = listItem.gameObject;

			count++;

			listItem.SetItemForSale(false, false);
			listItem.SetCostInfo(false);

			listItem.EnableCollider(true);

			listItem.SetScrollBorder(0f, 0f);
		}

		_mainBtnAnim.SetActive(false);

		_dragPanel.DisableSpring();

		// アイテムの並べ直し
		_uiTable.Reposition();

		// リストの位置をリセット
		ResetListPositon();

		SetAllCardTex(true);
	}

	// リストの位置をリセット
	private void ResetListPositon()
	{
		// スクロールを終端まで行ってしまった状態から復帰させるには（？）
		_dragPanel.DisableSpring();

		// DragPanelの中の方でリストビューを動かす計算をして移動している様子。
		Vector3 panelPos = _dragPanel.transform.localPosition;
		// Moving by the negated local position returns the panel to its origin: at (0, -120, 0) it
		// moves by (0, 120, 0).
		panelPos *= -1f;
		_dragPanel.MoveRelative(panelPos);
	}

	// 開く
	public void BringIn()
	{
		if (!_tweenParty.gameObject.activeSelf)
		{
			_tweenParty.gameObject.SetActive(true);
		}
		_tweenParty.collider.enabled = true;
		// Playing backward opens the panel, and the collider stays on while the tween runs.
		_tweenParty.Play(false);
		SetMainPartyTagState();

		_updatePanel = true;
	}

	// 閉じる
	public void Dismiss()
	{
		_tweenParty.collider.enabled = true;
		_tweenParty.Play(true);
		_mainBtnAnim.SetActive(false);

		_updatePanel = false;
	}

	// 非表示状態にする
	public void Hide(bool hide)
	{
		_tweenParty.gameObject.SetActive(!hide);
		_updatePanel = !hide;

		if(!hide)
		{
			// カードリストを更新
			SetAllCardTex(true);
		}
	}

	// リーダータグ対策
	public void SetLeaderTag()
	{
		for (int i = 0; i < _listItemsMain.Count; i++)
		{
			// Finds the first main item with party index 0 and retags it as part of the main
			// party.
			if (_listItemsMain[i].GetPartyIdx() == 0)
			{
				_listItemsMain[i].SetPartyTag(PartyManager.CharacterType.Party, 0, true);
				break;
			}
		}
	}

	// パートナーシールド制御用（子アイテムにアクセスして設定し直す処理の為、ここにゲームオブジェクトの所在を用意して返す）
	public GameObject GetSubCardItem(int idx)
	{
		if (idx < 0 || idx >= _listItemsSub.Count)
		{
			return null;
		}

		// Returns the empty box in slot 4 + idx rather than the card item, and returns null for
		// sub items not created yet.
		int num = 4 + idx;
		return _emptyBox[num].gameObject;
	}

	// リストのスクロールに関する制御を封じる
	public void DisableScrollList(bool disable)
	{
		// DragableObjectの状態を更新
		_dragPanel.enabled = !disable;
	}


	// =========================================================================
	// Private/Protected methods
	// =========================================================================

	// カードアイテムにタップがありました
	public void OnCardTap(CardListItem listItem)
	{
		// 無効な状態ならブロック
		if(!_updatePanel)
		{
			return;
		}

		// SE再生
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// カード入れ替えを行う必要があると伝達
		_partyManager.SetChangeTarget(listItem);

		// 伝達を送る
		_seqObj.SendMessage("ChangePartyMember");
	}

	// カードリストアイテムから項目選択が行われた（リストアイテム以外の部分のみ）
	public void OnButtonSelect(CardListItem listItem)
	{
		// 無効な状態ならブロック
		if (!_updatePanel)
		{
			return;
		}

		// 項目がセットされていなければ無視
		CardInfo info = listItem.GetCardInfo();
		// A slot with no card sends no message.
		if (info != null)
		{
			_seqObj.SendMessage("ShowCardInfo", info);
		}
	}

	// 表示中パーティのメインパーティチェック状態を管理
	public void SetMainPartyTagState()
	{
		int mainPartyIdx = _partyManager.MainPartyIdx;

		// このパーティがメインパーティの場合は、押せないメインボタンを見せておくだけでよし
		if (mainPartyIdx == _curPartyIdx)
		{
			_btnSetMainParty.gameObject.SetActive(true);
			_btnSetMainParty.isEnabled = false;
			_btnSprite.spriteName = _spriteMainParty;
		}
		else
		{
			// 1人でもメンバーがいる場合のみ設定可能、そうでなければボタンを非表示
			int nums = _partyManager.GetPartyMemberNum(_curPartyIdx);
			if (nums > 0)
			{
				// 活性状態で表示
				_btnSetMainParty.gameObject.SetActive(true);
				_btnSetMainParty.isEnabled = true;
				_btnSprite.spriteName = _spriteSetMain;
				_mainBtnAnim.SetActive(true);
			}
			else
			{
				// 隠しておく
				_btnSetMainParty.gameObject.SetActive(false);
			}
		}
	}

	// メインパーティ設定ボタン
	private void SelectSetMain()
	{
		// SE再生
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		_btnSetMainParty.isEnabled = false;
		_btnSprite.spriteName = _spriteMainParty;
		_mainBtnAnim.SetActive(false);
		// The main party is changed before SetLeaderTag runs again.
		_partyManager.ResetMainPartyList(_curPartyIdx);
		SetLeaderTag();
	}

	// 全てのカードテクスチャをセット・クリア
	private void SetAllCardTex(bool set)
	{
		// Both lists are null until InitPartyList runs, so Hide can call this earlier without
		// failing.
		if(_listItemsMain != null)
		{
			foreach (CardListItem listItem in _listItemsMain)
			{
				listItem.SetCardTex(set);
				listItem.SetLockState(true);
			}
		}

		if (_listItemsSub != null)
		{
			foreach (CardListItem listItem in _listItemsSub)
			{
				listItem.SetCardTex(set);
				listItem.SetLockState(true);
			}
		}
	}

	// パーティリストのTween用ハンドラ
	private void TweenReceiverPartyList()
	{
		// Turned off when each tween ends, after BringIn and Dismiss enabled it.
		_tweenParty.collider.enabled = false;

		// 終了時の状態によって、オブジェクトを無効化
		if (_tweenParty.direction == AnimationOrTween.Direction.Forward)
		{
			// Forward means a close just finished; a finished open reloads the card textures
			// instead.
			_tweenParty.gameObject.SetActive(false);
		}
		else
		{
			SetAllCardTex(true);
		}
	}

}
