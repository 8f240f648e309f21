/*
 * Drives the arena party screen's six card slots, four main and two sub, from a party form.
 * InitPartyList must run first. It stores the sequence object, has PanelPartyList build the slot
 * anchors and empty boxes, and creates the two item lists that CreatePartyList then fills or
 * reuses. A tapped item is turned into a flat slot number and sent to the sequence object by
 * message. BringIn, Dismiss and Hide play or toggle the panel tween and switch _updatePanel, which
 * gates all tap input. TweenReceiverPartyList deactivates the panel after a forward play and
 * reloads card textures otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelArenaPartyList : MonoBehaviour
{
//------------------------------------------------------------------
	public enum PartyType
	{
		ATTACK = 0,
		DEFEND, 
	}

	public CardResourceManager	_resourceManager;
	public UITable				_uiTable;
	public UITweener			_tweenParty;
	/// <summary>
	/// Slot anchors: indices 0–3 are the main slots and 4–5 the sub slots, and CreatePartyList
	/// parents each new item under its anchor.
	/// </summary>
	public GameObject[]			_nullPartyItem;
	/// <summary>
	/// Per-slot placeholders with the same indexing as _nullPartyItem. A box is shown when its slot
	/// holds -1, and its UIButtonMessage is retargeted to that slot's item.
	/// </summary>
	public GameObject[]			_emptyBox;
	public UIDraggablePanel		_dragPanel;
	
	public UIButton				_btnSetMainParty;
	
	public GameObject			_mainBtnAnim;
	public UISprite				_btnSprite;

	private GameObject			_seqObj;
	private List<CardListItem>	_listItemsMain;
	private List<CardListItem>	_listItemsSub;
	/// <summary>
	/// When false, OnCardTap and OnButtonSelect ignore input. BringIn and Hide(false) set it true;
	/// Dismiss and Hide(true) set it false.
	/// </summary>
	private bool				_updatePanel;
	private PartyType			_partyType;
	
	private readonly string		_spriteSetMain = "main_gui_ButtonParty_01";
	private readonly string		_spriteMainParty = "main_gui_ButtonParty_02";
//------------------------------------------------------------------
	
//------------------------------------------------------------------	
	void Awake()
	{
		_updatePanel = false;
		_mainBtnAnim.SetActive(false);
	}
	
	public void BringIn()
	{
		if (_tweenParty.gameObject.activeSelf == false)
		{
			_tweenParty.gameObject.SetActive(true);
		}

		_tweenParty.collider.enabled = true;
		// Play(false) runs the tween in reverse, which brings the panel in. A reverse finish makes
		// TweenReceiverPartyList reload card textures.
		_tweenParty.Play(false);
		_updatePanel = true;
	}
	
	public void Dismiss()
	{
		_tweenParty.collider.enabled = true;
		// A forward play takes the panel out. The panel is only deactivated later, when
		// TweenReceiverPartyList sees the forward direction.
		_tweenParty.Play(true);
		_mainBtnAnim.SetActive(false);
		
		_updatePanel = false;
	}
	
	public void Hide(bool hide)
	{
		_tweenParty.gameObject.SetActive(!hide);
		_updatePanel = !hide;
		
		if (hide == false)
		{
			SetAllCardTex(true);
		}
	}
	
	public GameObject GetSubCardItem(int idx)
	{
		if(idx < 0 || idx >= _listItemsSub.Count)
		{
			return null;
		}
		// Sub slots come after the four main slots in _emptyBox, so sub index 1 maps to box 5. The
		// bound check uses the sub item count, so this returns null until CreatePartyList has made
		// sub items.
		int index = 4 + idx;
		return _emptyBox[index].gameObject;
	}
	
	public void DisableScrollList(bool disable)
	{
		_dragPanel.enabled = !disable;
	}

	//################################################################
	public void OnCardTap(CardListItem listItem)
	{
		if (_updatePanel == false)
		{
			return;
		}
		// Taps are ignored while the sequence shows another card list.
		if (_seqObj.GetComponent<SeqArena>().GetDispState() == SeqArena.DispState.CardList_Other)
		{
			return;
		}
		
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		//ARENA
		if (DataManager.arenaInfo != null)
		{
			DataManager.arenaInfo.GetPartyManager().SetChangeTarget(listItem);	
		}
		string name = listItem.gameObject.name;

		// The slot number is the text after the last underscore of the names CreatePartyList
		// gives, e.g. "Sub_1" gives 1. A name without a numeric suffix makes Convert.ToInt32
		// throw.
		int pos = name.LastIndexOf("_")+1;
		string posString = name.Substring(pos);
		int numPos = System.Convert.ToInt32(posString);
		
		// Local value, separate from the field: items named with "Main" count as ATTACK (0) and
		// all others as DEFEND (1).
		int _partyType = 0;
		if (name.Contains("Main"))
		{
			_partyType = (int)PartyType.ATTACK;
		}
		else
		{
			_partyType = (int)PartyType.DEFEND;
		}

		// Flattened slot: main items send 0–3 and sub items add 4, so "Sub_1" sends 5.
		_seqObj.SendMessage("ChangePartyMember", numPos + (_partyType * 4));
	}
	
	public void OnButtonSelect(CardListItem listItem)
	{
		if (_updatePanel == false)
		{
			return;
		}

		CardInfo card = listItem.GetCardInfo();
		// Only an item holding a card opens card info; empty slots do nothing.
		if (card != null)
		{
			_seqObj.SendMessage("ShowCardInfo", card);
		}
		
	}

//################################################################
	
	
	
	private void SetAllCardTex(bool set)
	{
		// The null checks let this run before InitPartyList. Every item is also set back to
		// locked.
		if (_listItemsMain != null)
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
	
	private void TweenReceiverPartyList()
	{
		_tweenParty.collider.enabled = false;
		// Forward means the dismiss play, so the panel is switched off; a reverse play means it
		// has just come in.
		if (_tweenParty.direction == AnimationOrTween.Direction.Forward)
		{
			_tweenParty.gameObject.SetActive(false);
		}
		else
		{
			SetAllCardTex(true);
		}
	}
	
	
	private void ResetListPositon()
	{
		// Negating the current local position and moving by it returns the drag panel to its
		// origin, e.g. (0,-120,0) moves by (0,120,0).
		_dragPanel.DisableSpring();
		Vector3 currentListPos = _dragPanel.transform.localPosition;
		currentListPos *= -1;
		_dragPanel.MoveRelative(currentListPos);
	}
	
	
//##########################################################################################	
//##########################################################################################	
	
	public void InitPartyList(GameObject sequenceObj, PartyType type)
	{
		_seqObj = sequenceObj;
		_partyType = type;
		// Fills _nullPartyItem and _emptyBox by reference, replacing whatever arrays were assigned
		// in the inspector.
		PanelPartyList.CreatePartySlots(_uiTable, ref _nullPartyItem, ref _emptyBox);
		_listItemsMain = new List<CardListItem>();
		_listItemsSub = new List<CardListItem>();
	}

	public void CreatePartyList(daPartyForm party)
	{
		// System-depth card resources are unloaded before the slots are rebuilt.
		_resourceManager.UnloadResouces((int)CardResourceManager.RESOURCE_DEPTH.System, true);

		_tweenParty.gameObject.SetActive(true);
		PartyManager partyManager = DataManager.arenaInfo.GetPartyManager();
		daPartyForm partyTemp = party.Clone();
		
		PartyManager.MemberData memData = null;
		GameObject obj = null;
		CardListItem listItem = null;
		UIButtonMessage button = null;
		
		//main
		for (int i = 0; i < 4; ++i)
		{
			// -1 marks an empty slot, which gets null card info and shows its empty box. Any other
			// value is an index into the player's cards.
			if(partyTemp.main[i] == -1)
			{
				memData = new PartyManager.MemberData(null, PartyManager.CharacterType.Party);
				_emptyBox[i].SetActive(true);
			} 
			else
			{
				memData = new PartyManager.MemberData(DataManager.user.player.GetCardInfoByIndex(partyTemp.main[i]), PartyManager.CharacterType.Sub);
				_emptyBox[i].SetActive(false);
			}
			
			// Items are created once per slot on the first build and reused afterwards, so later
			// calls only swap card info. The "Main_i" names are what OnCardTap parses.
			if(i >= _listItemsMain.Count)
			{
				obj = NGUITools.AddChild(_nullPartyItem[i], Resources.Load("2D/Prefab/Party/CardListItem") as GameObject);
				obj.name = "Main_" + i;
				listItem = obj.GetComponent<CardListItem>();
				_listItemsMain.Add(listItem);
				
				listItem.Initialize(_resourceManager, gameObject, memData); 
			}
			else 
			{
				listItem = _listItemsMain[i];
				listItem.SetCardInfo(memData); 
			}
			listItem.SetPartyTag(PartyManager.CharacterType.Party, i, true);
			listItem.SetLockState(true);
			
			// The empty box's button now targets this slot's item, so tapping the placeholder
			// reaches the same item.
			button = _emptyBox[i].GetComponent<UIButtonMessage>();
			button.target = listItem.gameObject;
			
			listItem.SetItemForSale(false);
			listItem.SetCostInfo(false);
            listItem.EnableCollider(true);
			listItem.SetScrollBorder(0, 0);
		}
		
		//sub
		int listIndex = 4;
		for (int i = 0; i < 2; ++i)
		{
			if(partyTemp.sub[i] == -1)
			{
				memData = new PartyManager.MemberData(null, PartyManager.CharacterType.Party);
				_emptyBox[listIndex].SetActive(true);
			} 
			else
			{
				memData = new PartyManager.MemberData(DataManager.user.player.GetCardInfoByIndex(partyTemp.sub[i]), PartyManager.CharacterType.Sub);
				_emptyBox[listIndex].SetActive(false);
			}
			
			if(i >= _listItemsSub.Count)
			{
				obj = NGUITools.AddChild(_nullPartyItem[listIndex], Resources.Load("2D/Prefab/Party/CardListItem") as GameObject);
				obj.name = "Sub_" + i;
				listItem = obj.GetComponent<CardListItem>();
				_listItemsSub.Add(listItem);
				
				listItem.Initialize(_resourceManager, gameObject, memData); 
			}
			else 
			{
				listItem = _listItemsSub[i];
				listItem.SetCardInfo(memData); 
			}
			listItem.SetPartyTag(PartyManager.CharacterType.Sub, listIndex, true);
			listItem.SetLockState(true);
			
			button = _emptyBox[listIndex].GetComponent<UIButtonMessage>();
			button.target = listItem.gameObject;
			
			listIndex++;
			listItem.SetItemForSale(false);
			listItem.SetCostInfo(false);
            listItem.EnableCollider(true);
			listItem.SetScrollBorder(0,0);
		}
		
		_mainBtnAnim.SetActive(false);

		// The table is laid out first and the scroll reset afterwards, so the list starts at its
		// origin with the new layout.
		_dragPanel.DisableSpring();
		_uiTable.Reposition();
		ResetListPositon();
		SetAllCardTex(true);
	}


}
