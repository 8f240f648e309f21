/*
 * Fills one row of an item list from an item id and count. It chooses a sprite or character
 * texture, label text, a button style and whether the use label shows. InitItem or InitSoulStone
 * must run after Awake. Update then rechecks usability every frame and, for the two booster items,
 * rewrites a countdown of the remaining effect time. Taps go to the parent as OnTapItem, after
 * which the button stays inactive until EnableButton turns it back on.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// アイテムリスト画面での各アイテムクラス.
/// </summary>
public class ItemListItem : MonoBehaviour
{
	private readonly	string		_itemBaseNormal			= "main_gui_window_21";
	private readonly	string		_itemBaseButton			= "main_gui_window_21a";
	public		UISprite	_itemBaseSprite;
	public		GameObject	_useLabel;				// Use可能ラベル
	public		UISprite	_itemIcon;				// アイテムアイコン
	public		UILabel		_itemName;				// アイテム名
	public		UILabel		_itemNum;				// 所有アイテム数
	public 		UILabel		_boosterDuration;		// ブースター期限表示
	private		GameObject	_parentObj;				// 親オブジェクト
	private 	int			_itemId;				// アイテムのID
	private		int			_itemCount;				// アイテムの数も格納しておく
	private		bool		_isSoulStone;			// 幻の石判定
	private		bool		_isUsable;				// そのアイテムが使用可能かどうか
	private		bool		_isButtonActive;		// 使用ボタンが押せるかどうか
	private		CardResourceManager _texManager;
	private		string		_charaTexName;			// キャラテクスチャ名
	[SerializeField]private		UITexture _itemTexture;

	/// <summary>
	/// 初期化
	/// </summary>
	void Awake()
	{
		_parentObj				= null;
		_itemId					= -1;
		_itemCount				= 0;
		_isUsable				= false;
	}
	
	/// <summary>
	/// 毎フレーム呼ばれる
	/// </summary>
	void Update()
	{
		//毎フレーム使用可能かどうかチェック
		if(_isUsable){
			// Usability can only drop here, never come back. Once false, the use label stays
			// hidden until InitItem runs again.
			bool issueUsable	= CheckUsability((ItemCode)_itemId, _itemCount);
			if(!issueUsable){
				_useLabel.SetActive(false);
				_isUsable		= false;
			}
		}

		//効果時間の表示
		if(_itemId == (int)ItemCode.EXP_BOOSTER || _itemId == (int)ItemCode.GOLD_BOOSTER){
			long buffDuration	= 0L ;
			if(_itemId == (int)ItemCode.EXP_BOOSTER){
				if(DataManager.user.player.onStatueAffect){
					buffDuration= DataManager.user.player.exp_up.validtime;
				}
			}else{
				if(DataManager.user.player.onGoldEffect){
					buffDuration= DataManager.user.player.gold_up.validtime;
				}
			}
			
			//効果中でなければ終了
			if(buffDuration == 0){
				return;
			}
			
			//残り時間の計算
			long remain		= buffDuration - DataManager.getServerTime();
			// The remaining seconds are split by 60. For example, 3725 gives 5 seconds, 2 minutes
			// and 1 hour, shown in red as 01:02:05.
			long seconds	= remain % 60;
			long minutes 	= (remain / 60) % 60;
			long hours		= (remain / 60) / 60;
			_boosterDuration.text = NGUIFontColorTag.red
				+ string.Format("{0:D2}:", hours) + string.Format("{0:D2}:", minutes) + string.Format("{0:D2}", seconds)
					+ "[-]";
		}
	}

	/// <summary>
	/// アイテム情報の初期化
	/// </summary>
	/// <param name="parentObj">親</param>
	/// <param name="itemId">アイテムID</param>
	/// <param name="itemNum">所持アイテム数</param>
	public void InitItem(GameObject parentObj, int itemId, int itemNum, CardResourceManager texManager)
	{
		_parentObj				= parentObj;
		_itemId					= itemId;
		_itemCount				= itemNum;
		
		//アイテムと通貨で共通アイテムアイコン画像を使用
		//通貨でないアイテムアイテムIDは900000未満とする
		_itemTexture.gameObject.SetActive(false);
		// An id of zero or below, or of 1000000 and above, gives a blank plain row with no icon or
		// text and returns early.
		if(itemId <= 0 || itemId >= 1000000){
			_itemBaseSprite.spriteName = _itemBaseNormal;
			_itemBaseSprite.MakePixelPerfect();
			_itemIcon.enabled= false;
			_itemName.text	= string.Empty;
			_itemNum.text	= string.Empty;
			_isButtonActive	= false;
			return;
		}else if(itemId < 900000){
			_itemName.lineHeight = 30;
			_itemName.shrinkToFit= true;
			//ここから処置
			if(itemId != 810001){
				_itemIcon.spriteName= ItemTreasureBox._itemIconName[itemId];
			}else{
				_itemIcon.spriteName= ItemTreasureBox._fortuneTicketSprite;
			}
			//ここまで処置
			_itemIcon.MakePixelPerfect();
		}else{
			// Ids from 900000 to 999999 show a character texture. A blank texture shows first, the
			// named texture is loaded if the manager lacks it, and SetTexture swaps it in when
			// ready. For example, id 900123 asks for cha_2d_icon_900123.
			_itemTexture.gameObject.SetActive(true);
			_itemIcon.gameObject.SetActive(false);
			_texManager = texManager;
			_itemTexture.enabled	= false;
			_itemTexture.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
			_itemTexture.enabled	= true;
			_charaTexName			= string.Format("cha_2d_icon_{0:D5}", _itemId);
			if(_texManager.IsExist(_charaTexName) == false){
				_texManager.LoadIconTexture(_charaTexName);
			}
			StartCoroutine("SetTexture");
		}
		_isUsable					= false;
		// While the statue effect runs, the statue row puts the count into the name and shows the
		// remaining effect time in green in the count label.
		if(DataManager.user.player.onStatueAffect == true && _itemId == (int)ItemCode.STATUE_01){
			string itemName			= DataManager.item.GetName(itemId);
			if(itemNum>0){
				// The #,0 format adds group separators, so 1234 shows as 1,234 under a culture
				// that groups with commas.
				itemName			+= "　×" + itemNum.ToString("#,0");
			}
			_itemName.text			= itemName;
			string buffDuration		= DataManager.getDiffTime(DataManager.user.player.StatueAffectTime , true);
			_itemNum.text 			= "[44FF66]"+ buffDuration  + "[-]";
		}else if(_itemId < 900000){
			_itemName.text			= DataManager.item.GetName(itemId);
			_itemNum.text			= "×" + itemNum.ToString("#,0");
		}else{
			
			_itemName.text			= DataManager.item.GetName(itemId);
			// Character-texture rows put the count on a second line of the name and hide the count
			// label.
			_itemName.text			+= "\nx" + itemNum.ToString("#,0");
			_itemNum.enabled		= false;
		}
		// These recovery and booster items get the button base. They are the only items whose use
		// label can show, through CheckUsability.
		if( _itemId == (int)ItemCode.STAMINA_01 ||
		    _itemId == (int)ItemCode.GUTS_01||
		    _itemId == (int)ItemCode.STAMINA_02||
		    _itemId == (int)ItemCode.STATUE_01||
		    _itemId == (int)ItemCode.EXP_BOOSTER||
		    _itemId == (int)ItemCode.GOLD_BOOSTER){
			// スタミナ等回復アイテムは使用ボタン設定
			_isButtonActive		= true;
			_itemBaseSprite.spriteName = _itemBaseButton;
			_itemBaseSprite.MakePixelPerfect();
			_isUsable			= CheckUsability((ItemCode)_itemId, itemNum);
		}else if( _itemId == (int)ItemCode.RARE_POINT ||
		         _itemId == (int)ItemCode.SR_SELECT_SCROLL ||
		         _itemId == (int)ItemCode.FRIEND_TICKET ||
		         _itemId == (int)ItemCode.PERMANENT_STONE ||
		         _itemId == (int)ItemCode.PLAYER_EXP ||
		         _itemId == (int)ItemCode.CHARACTER_EXP ||
		         _itemId == (int)ItemCode.BONUS_TICKET ||
		         _itemId == 810001 ){
			// レアポイント、誓約書はアイテムボックスを開くボタン設定
			_isButtonActive		= true;
			_itemBaseSprite.spriteName = _itemBaseButton;
			_itemBaseSprite.MakePixelPerfect();
		}else if( _itemId >= 900000 || _itemId == (int)ItemCode.MEDAL){
			//宝石を購入ボタン設定
			_isButtonActive		= true;
		}else{
			_isButtonActive		= false;
			_itemBaseSprite.spriteName = _itemBaseNormal;
			_itemBaseSprite.MakePixelPerfect();
		}
		_useLabel.SetActive(_isUsable);
		_isSoulStone			= false;
	}

	/// <summary>
	/// 幻の石の初期化(ItemCode.SOUL_STONEが付いていない)
	/// </summary>
	/// <param name="parentObj">親</param>
	/// <param name="stoneNum">幻の石の数</param>
	public void InitSoulStone(GameObject parentObj, int stoneNum)
	{
		_parentObj				= parentObj;
		// An id of -1 keeps Update from doing any per-frame work for this row, and _isSoulStone
		// lets the parent tell this row apart.
		_itemId					= -1;
		_itemIcon.spriteName	= ItemTreasureBox._fairyStone;
		_itemIcon.MakePixelPerfect();
		_itemName.text			= ItemTreasureBox._fairyStoneName;
		_itemNum.text			= "×" + stoneNum.ToString("#,0");
		
		// 幻の宝石は使用ボタンを設定し、なおかつアクティブとする
		_isButtonActive			= true;
		_itemBaseSprite.spriteName = _itemBaseButton;
		_itemBaseSprite.MakePixelPerfect();
		_useLabel.SetActive(false);
		_itemTexture.gameObject.SetActive(false);
		_isSoulStone			= true;
	}

	/// <summary>
	/// 現在のアイテムが幻の石アイテムかどうか
	/// </summary>
	/// <returns></returns>
	public bool IsSoulStone()
	{
		return _isSoulStone;
	}

	/// <summary>
	/// 格納したアイテムのIDを返す
	/// </summary>
	/// <returns>The item identifier.</returns>
	public int GetItemId()
	{
		return _itemId;
	}

	/// <summary>
	/// 使用可能なアイテムかどうか
	/// </summary>
	/// <returns></returns>
	public bool IsUseable()
	{
		return _isUsable;
	}

	/// <summary>
	/// ボタン使用の有効化を行う
	/// </summary>
	/// <param name="enable"></param>
	public void EnableButton(bool enable)
	{
		_isButtonActive			= enable;
	}

	/// <summary>
	/// 使用可能かどうかを返す
	/// </summary>
	/// <returns></returns>
	private bool CheckUsability(ItemCode item, int itemNum)
	{
		switch (item) {
			case ItemCode.STAMINA_01:
				// Stamina and guts items are usable only below their maximum. STAMINA_02 is also
				// usable at full stamina when the fever mode is not DEFAULT.
				int stamina		= DataManager.user.player.staminaNow;
				int maxStamina	= DataManager.user.player.staminaMax;
				if (stamina < maxStamina) {
					return true;
				}
				return false;				

			case ItemCode.STAMINA_02:
				int nowStamina	= DataManager.user.player.staminaNow;
				int maxStaminaER= DataManager.user.player.staminaMax;
				if (nowStamina < maxStaminaER || DataManager.cover.feverMode != CoverFeverMode.DEFAULT) {
					return true;
				}
				return false;

			case ItemCode.GUTS_01:
				int guts		= DataManager.user.player.powerNow;
				int maxGuts		= DataManager.user.player.powerMax;
				if (guts < maxGuts) {
					return true;
				}
				return false;

			case ItemCode.STATUE_01:
				// Statue and booster items need only one or more in stock.
				if (itemNum > 0) {
					return true;
				}
				return false;

			case ItemCode.EXP_BOOSTER:
			case ItemCode.GOLD_BOOSTER:
				if(itemNum > 0){
					return true;
				}
				return false;

			default:
				return false;
		}
	}
	
	/// <summary>
	/// アイテムが選択された
	/// </summary>
	private void OnTapItem()
	{
		if (_parentObj == null || !_isButtonActive) {
			return;
		}
		
		// タップのSE設定
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		// Cleared on each tap so one tap sends one message until the parent calls EnableButton.
		_isButtonActive = false;
		_parentObj.SendMessage("OnTapItem", this);
	}

	/// <summary>
	/// テクスチャ読込完了待ち
	/// </summary>
	/// <returns></returns>
	private IEnumerator SetTexture()
	{
		Texture2D tex		= null;
		// Waits frame by frame for the card resource manager to return the texture, then assigns
		// it with the widget briefly disabled.
		while(tex == null){
			tex				= _texManager.GetTexture(_charaTexName);
			yield return null;
		}
		
		_itemTexture.enabled= false;
		_itemTexture.mainTexture = tex;
		_itemTexture.enabled= true;
		yield return null;
	}
}
