/*
 * Shows one character slot in a list panel: an icon for owned cards, a placeholder otherwise, and
 * up to three quest boxes filled by clear count. Icons load asynchronously. SetCharaIcon shows the
 * panel's dummy icon and asks the resource manager to load the texture, and the SetTexture
 * coroutine polls each frame until it arrives. Initialize must run before SetCharaInfo, since it
 * sets the manager, panel and transform.
 */
using UnityEngine;
using System.Collections;

public class CharaListItem : MonoBehaviour
{
	public GameObject	_nullItemRoot;
	public UITexture	_charaIcon;
	public UISprite[]	_checkBox;
	
	private CardResourceManager	_texManager;
	private Transform			_myTrans;

	private UIButtonOffset		_buttonOffset;
	
	private PanelCharacter		_listPanel;
	private int					_charaID;
	private string				_charaTexName;
	private bool				_selectable;
	
	void Awake()
	{
		_buttonOffset = gameObject.GetComponent<UIButtonOffset>();
	}
	
	void OnDestroy()
	{
		StopCoroutine("SetTexture");
	}
	
	public void Initialize(PanelCharacter owner, CardResourceManager texManager)
	{
		_texManager = texManager;
		// the quest boxes, as the prefab held them
		for(int i = _checkBox.Length; i < 3; i++)
		{
			System.Array.Resize(ref _checkBox, i + 1);
			_checkBox[i] = NGUITools.AddWidget<UISprite>(_nullItemRoot);
			_checkBox[i].name = "_checkBox" + i;
		}
		_myTrans = transform;
		_listPanel = owner;
		_charaID = 0;
		_charaTexName = string.Empty;
	}
	
	public void SetCharaInfo(int charaID, int questNum, int clearedNum)
	{
		_charaID = charaID;
		// An ID of 0 or less, or a card the player does not own, gets the unknown icon and cannot
		// be selected.
		if(charaID > 0 && DataManager.user.player.IsOwnedCard(charaID))
		{
			_selectable = true;
			_buttonOffset.enabled = true;
			_charaTexName = string.Format("cha_2d_icon_{0:D5}", charaID);
			SetCharaIcon(true);
		}
		else
		{
			_selectable = false;
			_buttonOffset.enabled = false;
			StopCoroutine("SetTexture");
			_charaIcon.enabled = false;
			_charaIcon.mainTexture = _listPanel.GetUnknownIcon();
			_charaIcon.enabled = true;
		}
		
		// Example: questNum 3 with clearedNum 1 gives one filled box and two empty ones; questNum
		// 2 hides the third box.
		for(int i = 0; i < 3; i++)
		{
			if(i >= questNum)
			{
				_checkBox[i].enabled = false;
			}
			else
			{
				_checkBox[i].enabled = true;
				if(i < clearedNum)
					_checkBox[i].spriteName = "main_gui_box_fill_01";
				else
					_checkBox[i].spriteName = "main_gui_box_empty_01";
				_checkBox[i].MakePixelPerfect();
			}
		}
	}
	
	public void SetCharaIcon(bool show)
	{
		StopCoroutine("SetTexture");
		if(show)
		{
			if(_charaID > 0 && _selectable)
			{
				// Keeps the current texture when its name already matches, so no reload is
				// started.
				if(_charaIcon.mainTexture != null && _charaIcon.mainTexture.name == _charaTexName)
				{
					_charaIcon.enabled = true;
				}
				else
				{
					_charaIcon.enabled = false;
					_charaIcon.mainTexture = _listPanel.GetDummyIcon();
					_charaIcon.enabled = true;
					
					if(!_texManager.IsExist(_charaTexName))
						_texManager.LoadIconTexture(_charaTexName);
					
					StartCoroutine("SetTexture");
				}
			}
			else
			{
				_charaIcon.enabled = false;
				_charaIcon.mainTexture = _listPanel.GetUnknownIcon();
				_charaIcon.enabled = true;
			}
		}
		else
		{
			_charaIcon.enabled = false;
		}
	}
	
	public void EnableItem(bool enable)
	{
		if(_nullItemRoot.activeSelf != enable)
			_nullItemRoot.SetActive(enable);
	}
	
	public int GetCharaID()
	{
		return _charaID;
	}
	
	public float GetCurrentPosY()
	{
		return _myTrans.position.y;
	}
	
	public float GetLocalPositionY()
	{
		return _myTrans.localPosition.y;
	}
	
	public void SetLocalPositionY(float posY)
	{
		Vector3 pos = _myTrans.localPosition;
		pos.y = posY;
		_myTrans.localPosition = pos;
	}
	
	void Select()
	{
		if(!_selectable)
			return;

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_listPanel.SelectMenu(gameObject);
	}
	
	IEnumerator SetTexture()
	{
		Texture2D tex = null;
		// Polls once per frame. StopCoroutine by name in SetCharaInfo, SetCharaIcon and OnDestroy
		// ends it early.
		while(tex == null)
		{
			tex = _texManager.GetTexture(_charaTexName);
			yield return null;
		}
		
		// The loaded texture is applied only while the item root is shown.
		if(_nullItemRoot.activeSelf)
		{
			_charaIcon.enabled = false;
			_charaIcon.mainTexture = tex;
			_charaIcon.enabled = true;
		}
		
		yield return null;
	}
}
