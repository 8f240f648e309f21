/*
 * Shows the player's inventory as a reusable list of rows and handles taps on them. InitItemList
 * fills rows from the player data, soul stones first, and reuses existing rows by position. It
 * destroys rows that are no longer needed. OnTapItem chooses between an info dialog, the soul
 * stone dialog and a use confirmation. Only one common dialog lives at a time in _commonDialog:
 * each dialog callback dismisses it and sets the field to null, so the next CreateCommonDialog
 * builds a fresh one. A confirmed use sends a server request, and its reply rebuilds the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelItemList : MonoBehaviour
{
	public GameObject	_msgItemNone;
	public UIDraggablePanel _dragPanel;
	public UITable		_listRoot;
	
	private PanelCommonDialog _commonDialog;
	private PanelWebDialog _webDialog;
	
	/// <summary>
	/// Rows in display order; slot 0 is the soul stone row whenever the player has stones.
	/// </summary>
	private List<ItemListItem> _listItems;
	private CardResourceManager _texManager;

	void Awake()
	{
		_commonDialog = null;
		_listItems = new List<ItemListItem>();
	}

	public void InitItemList()
	{
		_texManager = this.gameObject.GetComponent<CardResourceManager>();

		// Later calls rebuild the list in place, keeping as many existing rows as the new count
		// needs.
		int soulStone = DataManager.user.player.soulStone;
		Dictionary<int, int> itemlist = DataManager.user.player.item;
		
		GameObject objItem = null;
		ItemListItem itemItem = null;
		int slotCount = _listItems.Count;
		int itemCount = 0;
		if (soulStone > 0)
		{
			if (slotCount == 0)
			{
				objItem = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Option/ItemListItem") as GameObject);
				objItem.name = "ItemListItem_00";
				itemItem = objItem.GetComponent<ItemListItem>();
				_listItems.Add(itemItem);
			}
			else
			{
				itemItem = _listItems[0];
			}
			itemItem.InitSoulStone(this.gameObject, soulStone);
			++itemCount;
		}
		// Walks every possible id in ascending order, skipping ids 10–12, so rows appear sorted by
		// id.
		for (int i = 1; i < 1000000; ++i)
		{
			if (i == 10 || i == 11 || i == 12 ||
				!itemlist.ContainsKey(i))
			{
				continue;
			}
			bool showCheck1 = (i == 15 && DataManager.user.player.onStatueAffect);
			bool showCheck2 = (i == 16 && DataManager.user.player.onGoldEffect);
			// Boosters 15 and 16 stay listed while their effect is active, even at a count of
			// zero.
			if (itemlist[i] > 0 || showCheck1 || showCheck2)
			{
				// Rows are reused by position and only created once the existing ones run out; the
				// booster prefab is chosen only for newly created rows.
				if (itemCount >= slotCount)
				{
					if (i == 15 || i == 16)
					{
						objItem = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Option/ItemListBooster") as GameObject);
					}
					else
					{
						objItem = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Option/ItemListItem") as GameObject);
					}
					// Zero-padded position, e.g. itemCount 3 gives "ItemListItem_03".
					objItem.name = string.Format("ItemListItem_{0:D2}", itemCount);
					itemItem = objItem.GetComponent<ItemListItem>();
					_listItems.Add(itemItem);
				}
				else
				{
					itemItem = _listItems[itemCount];
				}
				itemItem.InitItem(this.gameObject, i, itemlist[i], _texManager);
				++itemCount;
			}
		}
		// Removes unused rows from the end backwards so RemoveAt indices stay valid; with 5 old
		// slots and 3 items, indices 4 and then 3 go.
		for (int i = slotCount - 1; i >= itemCount; --i)
		{
			if (_listItems[i] != null && _listItems[i].gameObject != null)
			{
				DestroyImmediate(_listItems[i].gameObject);
			}
			_listItems.RemoveAt(i);
		}
		if (itemCount == 0)
		{
			_listRoot.gameObject.SetActive(false);
			_msgItemNone.SetActive(true);
		}
		else
		{
			_msgItemNone.SetActive(false);
			_listRoot.gameObject.SetActive(true);
			// Reposition and a reset of the drag panel put the rebuilt list back at its start.
			_listRoot.Reposition();
			_dragPanel.DisableSpring();
			_dragPanel.ResetPosition();
		}
	}
	
	
	private void OnTapItem(ItemListItem item)
	{
		if (item.IsSoulStone())
		{
			this.SetStoneInfo(item);
			return;
		}
		
		ItemCode itemCode = (ItemCode)item.GetItemId();
		// Ids of 900000 and above are treated as crafting fragments and get the generic fragment
		// text.
		if ((int)itemCode >= 900000)
		{
			string strFragment = Text.Get("Crafting_Fragment_Detail");
			this.SetItemInfo(item, strFragment);
			return;
		}
		
		string msg = string.Empty;
		int value;
		string strStatue, strTime, strRing, strBooster;
		switch(itemCode)
		{
		case ItemCode.STAMINA_01:
		case ItemCode.GUTS_01:
		case ItemCode.STAMINA_02:
			msg = Text.Get("PanelItemList_906") + " ";
			// Only STAMINA_01 keeps the prefix from above; the other two branches overwrite msg
			// with their own text.
			if (itemCode == ItemCode.STAMINA_01)
			{
				msg += Text.Get("PanelItemList_907");
			}
			else if (itemCode == ItemCode.STAMINA_02)
			{
				msg = Text.Get("PanelItemList_908");
				msg += Text.Get("PanelItemList_v2_546");
				msg += Text.Get("PanelItemList_910");
			}
			else
			{
				msg = Text.Get("PanelItemList_911");
			}
			// A usable item goes to the use confirmation. Otherwise the text shows the stat at its
			// full value, such as "max/max".
			if (item.IsUseable())
			{
				this.UseRecoverItem(item, msg);
			}
			else
			{
				if (itemCode == ItemCode.STAMINA_01 || itemCode == ItemCode.STAMINA_02)
				{
					value = DataManager.user.player.staminaMax;
					msg += Text.Get("PanelItemList_912") + ": " +
						value + "/" + value + ")";
					
					if (itemCode == ItemCode.STAMINA_02 && DataManager.cover.feverMode == FeverType.None)
					{
						msg += ("\n\n" + NGUIFontColorTag.red
						         + Text.Get("PanelItemList_v2_547"));
						msg += Text.Get("PanelItemList_914");
					}
				}
				else
				{
					value = DataManager.user.player.powerMax;
					msg += Text.Get("PanelItemList_915") + ": " +
						value + "/" + value + ")";
				}
				this.SetItemInfo(item, msg);
			}
			break;
			
		case ItemCode.GUTS_02:
			msg = Text.Get("PanelItemList_916");
			msg += Text.Get("PanelItemList_917");
			msg += Text.Get("PanelItemList_918");
			this.SetItemInfo(item, msg);
			break;
			
		case ItemCode.REVIVAL_01:
		case ItemCode.REVIVAL_02:
			msg = Text.Get("PanelItemList_919");
			msg += Text.Get("PanelItemList_920");
			this.SetItemInfo(item, msg);
			break;
			
		case ItemCode.TICKET_01:
		case ItemCode.TICKET_02:
		case ItemCode.TICKET_03:
			msg = Text.Get("PanelItemList_921");
			this.SetItemInfo(item, msg);
			break;
			
		case ItemCode.RING_01:
			strRing = Text.Get("PanelItemList_v2_548");
			strRing += Text.Get("PanelItemList_923");
			this.SetItemInfo(item, strRing);
			break;
			
		case ItemCode.STATUE_01:
		{
			strTime = string.Empty;
			int expUp = DataManager.config.exp_up;
			// exp_up is taken as seconds and shown in the largest whole unit by integer division:
			// 7200 gives 2 hours, 5400 gives 1 hour, 120 gives 2 minutes.
			if (expUp >= 86400)
			{
				strTime = (expUp / 86400) + Text.Get("PanelItemList_924");
			}
			else if (expUp >= 3600)
			{
				strTime = (expUp / 3600) + Text.Get("PanelItemList_925");
			}
			else
			{
				strTime = (expUp / 60) + Text.Get("PanelItemList_926");
			}
			
			strStatue = Text.Get("PanelItemList_927");
			strStatue += Text.Get("PanelItemList_928") + NGUIFontColorTag.red + strTime;
			strStatue += Text.Get("PanelItemList_929");

			if (item.IsUseable())
			{
				strStatue += "\n\n";
				this.UseRecoverItem(item, strStatue);
			}
			else
			{
				this.SetItemInfo(item, strStatue);
			}
		}
			break;

		case ItemCode.EXP_BOOSTER:
		case ItemCode.GOLD_BOOSTER:
			if (item.IsUseable())
			{
				this.UseRecoverItem(item, string.Empty);
			}
			else
			{
				strBooster = (itemCode == ItemCode.EXP_BOOSTER) ?
					Text.Get("EXP_Booster_Message") : Text.Get("Gold_Booster_Message");
				this.SetItemInfo(item, strBooster);
			}
			break;

		case ItemCode.GAUNTLET_COIN:
			string strCoin = Text.Get("PanelItemList_939");
			this.SetItemInfo(item, strCoin);
			break;
			
		case ItemCode.FORTUNE_TICKET:
			string strTicket2 = Text.Get("Anni_Item_Detail");
			this.SetItemInfo(item, strTicket2);
			break;
		}
	}

	
	private void SetItemInfo(ItemListItem item, string msg)
	{
		this.CreateCommonDialog();
		this._commonDialog.SetCommonDialog(delegate(bool ret)
		{
			// Unity's overloaded equality makes this true once the panel is destroyed, so late
			// callbacks do nothing.
			DebugUtils.Assert(this != null);
			if(this == null)
			{
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SoundFileData.SE_TOUCH);
			this._commonDialog.Dismiss(true);
			// Clearing the field makes CreateCommonDialog build a new dialog next time.
			this._commonDialog = null;
			item.EnableButton(true);
		},
		PanelCommonDialog.TitleType.None, string.Empty, msg,
		true, false);
		
		this._commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}
	
	private void SetStoneInfo(ItemListItem item)
	{
		string msg = Text.Get("PanelItemList_903");
		msg += Text.Get("PanelItemList_904");
		msg += Text.Get("PanelItemList_905");

		this.CreateCommonDialog();
		this._commonDialog.SetCommonDialog(delegate(bool ret)
		{
			DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
			if(this == null)
			{
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SoundFileData.SE_TOUCH);
			this._commonDialog.Dismiss(true);
			this._commonDialog = null;
			item.EnableButton(true);
			// The cancel button, labelled separately below, opens the stone support page in a web
			// dialog instead of just closing.
			if (!ret)
			{
				this.CreateWebDialog();
				this._webDialog.SetWebViewDialog(delegate(bool sel)
				                                 {
					DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
					if(this == null)
					{
						return;
					}
					this._webDialog.Dismiss(true);
					this._webDialog = null;
				},
				Text.Get("PanelItemList_v2_549"),
				DataManager.accessor.getWebURL("web/support/stone_info"));
			}
		},
		PanelCommonDialog.TitleType.None, string.Empty, msg,
		true, true);
		
		this._commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		this._commonDialog.SetCancelButtonTxt(Text.Get("PanelItemList_v2_550"));
	}
	
	private void UseRecoverItem(ItemListItem item, string effectInfo)
	{
		int itemId = item.GetItemId();
		
		string msg = effectInfo;
		bool fever = false;
		// Item 4 warns when a fever is running; fever records that state as it was when the dialog
		// opened.
		if (itemId == 4)
		{
			if (DataManager.cover.feverMode == FeverType.GreatFever)
			{
				msg += (NGUIFontColorTag.red + Text.Get("PanelItemList_v2_551"));
				fever = true;
			}
			else if (DataManager.cover.feverMode == FeverType.Fever)
			{
				msg += (NGUIFontColorTag.red + Text.Get("PanelItemList_v2_552"));
				fever = true;
			}
		}
		
		msg += Text.Get("PanelItemList_932");
		// The localized text has a "{1}" placeholder, which is filled with the item name in green.
		msg = msg.Replace("{1}", NGUIFontColorTag.green +
		                  DataManager.item.GetName(itemId) + "[-]");
		
		if (itemId == 1 || itemId == 4)
		{
			int staminaNow = DataManager.user.player.staminaNow;
			int staminaMax = DataManager.user.player.staminaMax;
			msg += Text.Get("PanelItemList_912") + staminaNow + "/" + staminaMax + "）";
			
			if (itemId == 4 && fever == false)
			{
				msg += ("\n\n" + NGUIFontColorTag.red
				         + Text.Get("PanelItemList_v2_547"));
				msg += Text.Get("PanelItemList_914");
			}
		}
		else if (itemId == 2)
		{
			int powerNow = DataManager.user.player.powerNow;
			int powerMax = DataManager.user.player.powerMax;
			msg += Text.Get("PanelItemList_915") + powerNow + "/" + powerMax + ")";
		}
		else if (itemId == 15)
		{
			// Boosters replace the whole message, dropping effectInfo, and add the extension text
			// when their effect is already active.
			msg = Text.Get("EXP_Booster_Message");
			if (DataManager.user.player.onStatueAffect)
			{
				msg += Text.Get("Extend_Booster_Message");
			}
		}
		else if (itemId == 16)
		{
			msg = Text.Get("Gold_Booster_Message");
			if (DataManager.user.player.onGoldEffect)
			{
				msg += Text.Get("Extend_Booster_Message");
			}
		}
		
		this.CreateCommonDialog();
		this._commonDialog.SetCommonDialog(delegate(bool sel)
		{
			DebugUtils.Assert(this != null);
			if(this == null)
			{
				return;
			}
			if (sel)
			{
				SoundManager.GetSePlayer().PlaySE(SoundFileData.SE_FIX);
				if (itemId == 1)
				{
					this.RecoverAP();
					return;
				}
				if (itemId == 2)
				{
					this.RecoverSoul();
					return;
				}
				// Items 1 and 2 use dedicated recover requests; items 4, 14, 15 and 16 go through
				// the generic use request after rechecking the conditions.
				if (itemId == 4 || itemId == 14
					|| itemId == 15 || itemId == 16)
				{
					bool check1 = item.IsUseable();

					bool check2 = false;
					if (itemId == 4)
					{
						// The fever state is read again at confirm time, because it can change
						// while the dialog is open.
						check2 = (DataManager.cover != null && DataManager.cover.feverMode != FeverType.None);
					}

					// Item 4 proceeds when the fever state is unchanged since the dialog opened;
					// otherwise, like the others, it proceeds only if still usable.
					if ((itemId == 14 && check1) ||
						(itemId == 4 && fever == check2))
					{
						this.UseItem(itemId);
					}
					else
					{
						if (check1 == true)
						{
							this.UseItem(itemId);
							return;
						}
						else
						{
							this._commonDialog.Dismiss(true);
							this._commonDialog = null;
							
							msg = Text.Get("PanelItemList_933");
							// Item 4 with no fever at confirm time gets its own error text instead
							// of the generic one.
							if (itemId == 4 && check2 == false)
							{
								msg = Text.Get("PanelItemList_v2_554");
							}
							SequenceManager.SetErrorWindow(delegate(bool isOK)
							{
							DebugUtils.Assert(this != null);
							if(this == null)
							{
								return;
							}
								item.EnableButton(true);
							},
							msg, Text.Get("U_Panel_Common_17"));
						}
					}
				}
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE(SoundFileData.SE_CANCEL);
				this._commonDialog.Dismiss(true);
				this._commonDialog = null;
				item.EnableButton(true);
			}
		},
		PanelCommonDialog.TitleType.None, string.Empty, msg,
		true, true);
		
		this._commonDialog.SetOKButtonTxt(Text.Get("PanelItemList_934"));
		this._commonDialog.SetCancelButtonTxt(Text.Get("SeqLottery_697"));
	}
	

	private void CreateCommonDialog()
	{
		// Lazy creation keeps a single dialog while the field is set. It is parented to this
		// panel's parent, and z = -10 places it in front.
		if (this._commonDialog == null)
		{
			var dialog = NGUITools.AddChild(this.transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			dialog.name = "Panel_Common";
			Vector3 pos = dialog.transform.localPosition;
			pos.z = -10;
			dialog.transform.localPosition = pos;
			this._commonDialog = dialog.GetComponent<PanelCommonDialog>();
		}
	}
	
	private void CreateWebDialog()
	{
		if(this._webDialog == null)
		{
			// The web dialog is instantiated at the scene root, not under this panel.
			var dialog = GameObject.Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
			dialog.name = "Panel_Web";
			this._webDialog = dialog.GetComponent<PanelWebDialog>();
		}
	}


	private void RecoverAP()
	{
		SequenceManager.ShowProgressIcon(true);
		
		// The progress icon covers the request; the callback hides it before anything else, even
		// if the panel is gone.
		DataManager.accessor.recoverAP((DP_RESULT res) =>
		{
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null);
			if(this == null)
			{
				return;
			}
			// The confirmation dialog stays open during the request and is closed here, when the
			// reply arrives.
			this._commonDialog.Dismiss(true);
			this._commonDialog = null;
			
			if (res == DP_RESULT.DP_RESULT_OK)
			{
				// Rebuilding the list reflects the new item counts after a successful use.
				this.InitItemList();
			}
			else
			{
				string msg = Text.Get("PanelItemList_935");
				// Full stamina has its own message; any other failure shows the generic one.
				if (res == DP_RESULT.ERR_USER_FULL_STAMINA)
				{
					msg = Text.Get("PanelItemList_936");
				}

				SequenceManager.SetErrorWindow(delegate(bool isOK)
				{
					DebugUtils.Assert(this != null);
					if(this == null)
					{
						return;
					}
					// The list is rebuilt after an error too, so the rows match the player data.
					this.InitItemList();
				},
				msg, Text.Get("U_Panel_Common_17"));
			}
		},
		ITEMUSE_TYPE.USE_ITEM);
	}
	
	private void RecoverSoul()
	{
		SequenceManager.ShowProgressIcon(true);
		
		DataManager.accessor.recoverBP((DP_RESULT res) =>
		{
			SequenceManager.ShowProgressIcon(false);

			DebugUtils.Assert(this != null);
			if(this == null)
			{
				return;
			}
			this._commonDialog.Dismiss(true);
			this._commonDialog = null;
			
			if (res == DP_RESULT.DP_RESULT_OK)
			{
				this.InitItemList();
			}
			else
			{
				string msg = Text.Get("PanelItemList_935");
				// Same flow as RecoverAP, for the power stat; full power gets its own message.
				if (res == DP_RESULT.ERR_USER_FULL_POWER)
				{
					msg = Text.Get("PanelItemList_937");
				}
				
				SequenceManager.SetErrorWindow(delegate(bool isOK)
				{
					DebugUtils.Assert(this != null);
					if(this == null)
					{
						return;
					}
					this.InitItemList();
				},
				msg, Text.Get("U_Panel_Common_17"));
			}
		},
		ITEMUSE_TYPE.USE_ITEM);
	}
	
	private void UseItem(int itemCode)
	{
		// The reply closes the confirmation dialog left open by UseRecoverItem and rebuilds the
		// list on success or after the error window.
		DataManager.accessor.useItem((DP_RESULT res) =>
		{
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null);
			if(this == null)
			{
				return;
			}
			this._commonDialog.Dismiss(true);
			this._commonDialog = null;
			if (res == DP_RESULT.DP_RESULT_OK)
			{
				this.InitItemList();
			}
			else
			{
				SequenceManager.SetErrorWindow(delegate(bool isOK)
				{
					DebugUtils.Assert(this != null);
					if(this == null)
					{
						return;
					}
					this.InitItemList();
				}, Text.Get("PanelItemList_938"), 
				Text.Get("U_Panel_Common_17"));
			}
		}, itemCode);
	}
}
