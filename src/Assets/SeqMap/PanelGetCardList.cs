/*
 * Builds a card list from a reward result. Each CardInfo is wrapped in a PartyManager.MemberData,
 * and a CardListItem prefab is spawned for it under the UIGrid. The grid is repositioned once,
 * after all items are added. CreateCardList must run before any message handler, because it stores
 * the parent object that OnButtonSelect and OnTapOK send their messages to.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// レンジャーズリスト
/// 獲得したキャラ/武器カードのリストを、NGUIのUIGridで管理する.
/// ＊アイテム使用の結果は、CardListItem.Textureのみを使用する.
/// </summary>
public class PanelGetCardList : MonoBehaviour
{
	public UIGrid _listRoot;		// リストのルートになるオブジェクト

	// スクロールバーの左右の範囲の参照用.
	public Transform _scrollBorderLeft;
	public Transform _scrollBorderRight;

	private CardResourceManager _resourceManager;
	private GameObject _parentObj;
	private List<CardListItem> _listItems;

	//=========================================================================
	// インターフェース
	//=========================================================================

	// 初期化.
	void Awake()
	{
		// リソースマネージャを参照しておく.
		_resourceManager = gameObject.GetComponent<CardResourceManager>();

		// リストアイテムのインスタンスを保持しておく.
		_listItems = new List<CardListItem>();
	}

	//-----------------------------------------------------------
	// リストアイテムの作成
	public void CreateCardList(GameObject parentObj, List<CardInfo> getList, bool isLottery)
	{
		_parentObj = parentObj;

		// Character cards become members of type None and every other card type becomes SP; the
		// list keeps getList order, so item i matches card i.
		List<PartyManager.MemberData> memberList = new List<PartyManager.MemberData>(getList.Count);
		foreach (CardInfo card in getList)
		{
			if (card.type == CardType.Chara)
			{
				memberList.Add(new PartyManager.MemberData(card, PartyManager.CharacterType.None));
				// The recruit achievement counts once per character card, and only for a lottery
				// result holding at least two cards; a single-card lottery counts nothing.
				if (isLottery && getList.Count > 1) {
					AchievementManager.RecruitUnit();
				}
			}
			else
			{
				memberList.Add(new PartyManager.MemberData(card, PartyManager.CharacterType.SP));
			}
		}

		// スクロールバーの左右の範囲を取っておく.
		float scrollBorderLeft = _scrollBorderLeft.position.x;
		float scrollBorderRight = _scrollBorderRight.position.x;

		// リストアイテムを作成する.
		GameObject itemObj = null;
		CardListItem item = null;
		for (int i = 0; i < memberList.Count; ++i)
		{
			itemObj = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Party/CardListItem") as GameObject);
			// Names are zero-padded to three digits, e.g. index 7 gives CardListItem_007.
			itemObj.name = string.Format("CardListItem_{0:D3}", i);

			item = itemObj.GetComponent<CardListItem>();
			item.Initialize(_resourceManager, gameObject, memberList[i]);
			item.SetCardTex(true); // キャラ/武器カードのテクスチャを設定する.
			item.SetNewTag(memberList[i]._cardInfo.is_new); // New見出しを設定する.
			item.SetItemForSale(false, false); // 売却状態にする場合は、一番最後の引数をtrueにする.

			item.SetCostInfo(false);	//コスト表示しない
			// Cards the player does not own are switched to the present-box display after the
			// normal setup above.
			if(memberList[i]._cardInfo.notOwnedCard) {
				item.SetItemForPresentBox();	//所持していないカードの場合はプレゼントボックスへ
			}

			// スクロールバーの左右の範囲を設定しておく.
			item.SetScrollBorder(scrollBorderLeft, scrollBorderRight);

			// リストアイテムのインスタンスを保持しておく.
			_listItems.Add(item);
		}

		// アイテムを登録したら、リストの再描画を実行する.
		_listRoot.Reposition();
	}

	//=========================================================================
	// メッセージハンドラ
	//=========================================================================

	// テクスチャのロードが終わると通知される.
	void OnCardTap()
	{
	}

	// 選択されたアイテムが通知される.
	void OnButtonSelect(CardListItem item)
	{
		// キャラ情報ボタンの表示を更新する.
		_parentObj.SendMessage("SetCharaInfoPanel", item.GetCardInfo());
	}

	// タップされたら呼ばれる.
	void OnTapOK()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_parentObj.SendMessage("ExitRewardSequence");
	}
}
