/*
 * Runs the daily login reward panel. Initialize reads the pool, won ids and rarity from
 * DataManager.dailylogin, shuffles the pool, creates six DailyLoginBox children and twenty empty
 * rarity slots, and requests icon textures. Update then places one rarity star every 0.2 s up to
 * the rarity level, pushes icons into boxes as they load, and enables the boxes once all icons are
 * in. A box click swaps that box with the next won box and opens it; after the last one,
 * ShowOtherBoxes reveals the rest. Exit dismisses the panel, and the reverse tween ends by
 * destroying it and notifying the owner.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PanelDailyLogin : MonoBehaviour
{
    public enum eEarlyBirdState
    {
        Disable = 0,    //!< 動かない

        QueryPurchases, //！〈 対象アイテムがあるか
        QueryWait,      //！< 対象アイテムリスト取得待ち

        UpdatePurchaseList,   //!< 対象アイテムリストの取得または更新

        Decide,         //!< 購入するか決める
        Purchasing,     //!< 購入中

        Confirming,     //!< 購入結果確認＆アイテム配布
        Finalizing,
        ConfirmWait,    

        Exit,
        FadeWait,
    }
    /// <summary>
    /// In this class _state is only assigned Disable, in Awake.
    /// </summary>
    private eEarlyBirdState _state;
    public TweenPosition _tweener;
    public TweenScale _scaleTweener;
    public UIGrid _itemListRoot;
    public UIGrid _rarityGrid;
    public UIButton _btnExit;
	[SerializeField]
	GameObject _rewardIndicator;
	[SerializeField]
	UILabel _rewardCountLabel;
	[SerializeField]
	UILabel _vipRankLabel;
    MapTextureManager _texManager;
    public UIAtlas _atlas;
    public UILabel _rarityLabel;
    bool _reqCreateList;

    public bool _isActive;
    GameObject _owner;
    public GameObject _raritySet;
    public GameObject _finishedSet;
    List<DailyLoginBox> _treasureList;
    
    
    bool _initialized;
    bool _isSelected;
    int _totalRewardCount;
    int _currentRewardedItem;
    int[] _actualItemIndices;

    daDailyLoginItem[] pool;
    string[] iconNames;
    UISprite[] raritySprites;
    bool iconsLoaded;
    int created;
    float countdown;
    int rarity;
    Animation rarityAnim;

    #region
    void Awake()
    {
        _texManager = null;
        _state = eEarlyBirdState.Disable;
        _reqCreateList = false;

        _treasureList = new List<DailyLoginBox>();
        // One callback handles both directions of the tween: forward finishes bring-in and reverse
        // finishes dismissal.
        _tweener.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEventReceiver";	// as the prefab set it
        created = 0;
        // Delay in seconds between rarity stars; it also delays the first star after Awake.
        countdown = 0.2f;

    }

    void Update()
    {
        countdown -= Time.deltaTime;

        // created counts the stars placed so far. Each star overlays raritySprites[created], so
        // Initialize must have built the slots first. With rarity 3 and steady frames, stars
        // appear about 0.2, 0.4 and 0.6 s after countdown starts, and the third star also adds the
        // rarity animation.
        if (countdown <= 0 && created < rarity && _rarityGrid != null) {
            
            var rarityImage = NGUITools.AddSprite(_rarityGrid.gameObject, _atlas, "com_gui_Clear_Chr03");
            rarityImage.gameObject.transform.localScale = new Vector2(24, 24);
            rarityImage.gameObject.transform.localPosition = raritySprites[created].transform.localPosition;
            

            if (created + 1 == rarity)
            {
                GameObject anim = NGUITools.AddChild(_rarityGrid.gameObject, Resources.Load("2D/Prefab/Map/Rarity_Anim") as GameObject);

                if (anim != null)
                {

                    anim.transform.localPosition = raritySprites[created].transform.localPosition;
                    rarityAnim = anim.GetComponent<Animation>();
                }
            }

            created++;
            countdown = 0.2f;

        }

        // Replays the rarity animation whenever it stops, so it loops for as long as the panel
        // lives.
        if(rarityAnim != null)
        {
            if(!rarityAnim.isPlaying)
            {
                rarityAnim.Play();
            }
        }



        // Polls every frame until all icon textures are found by name. Each texture that is found
        // goes to every box whose _textureName matches it. Box buttons stay disabled until the
        // count of found textures equals the count of names. With no icon names, 0 equals 0 and
        // the buttons are enabled on the first frame.
        if(!iconsLoaded)
        {
            int iconsLength = iconNames.Length;

            int loadedIconNo = 0;
            for(int i = 0; i < iconsLength; ++ i)
            {
                Texture2D tex = null;
                
                // Without a texture manager, textures are looked up directly in the asset bundle
                // manager.
                if(_texManager == null)
                    tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), iconNames[i]) as Texture2D;
                else
                    tex = _texManager.GetIconTexture(iconNames[i]);

                if(tex != null)
                {
                    loadedIconNo ++; 
                    foreach(DailyLoginBox treasure in _treasureList)
                    {
                        if(treasure._textureName == iconNames[i])
                        {
                            treasure.ChangeBoxContents(tex);
                        }
                    }
                }
            }

            if(loadedIconNo == iconsLength)
            {
                
                iconsLoaded = true;
                foreach(DailyLoginBox treasure in _treasureList)
                {
                    treasure.button.isEnabled = true;
                }
            }

        }
            

        // Android back only closes the panel after all boxes are revealed, because _isSelected is
        // set in ShowOtherBoxes.
        if(SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag())
        {
            if(_isSelected)
            {
                Dismiss();
            }
        }
    }
    
    /// <summary>
    /// Builds the error text from localized pieces, with one ending in the tutorial and another
    /// outside it, and appends the numeric result code, e.g. "\n(Err:5)".
    /// </summary>
    string networkErrorString(DP_RESULT result)
    {
        string strError = Text.Get("PanelHelperSelect_705") + Text.Get("PanelHelperSelect_706") + Text.Get("PanelHelperSelect_707");
        if(SequenceManager.IsTutorial())
        {
            strError += Text.Get("PanelHelperSelect_708");
        }
        else
        {
            strError += Text.Get("PanelHelperSelect_709") + Text.Get("PanelHelperSelect_710");
        }

        strError += "\n(Err:" + (int)result + ")";

        return strError ; 
    }
    #endregion
    

    public void InitializeDebug(GameObject ownerObject)
    {
        //RankNullのDEBUG時は、全アイテムマジックチェストがあるので
        int earlyBirdPackageID = 3; //3 = Magic Chest

        // Loads row 3 of the debug resource into DataManager.dailylogin, then runs the normal
        // setup.
        DataManager.dailylogin.LoadDebugPool(earlyBirdPackageID);
        Initialize(ownerObject);
    }

    /// <summary>
    /// Shuffles the pool in place by swapping each position with a random one. It runs before boxes
    /// are created, so box order and _actualItemIndices follow the shuffled order.
    /// </summary>
    void RandomizeItems()
    {
        for(int i = 0; i < this.pool.Length; i ++)
        {
            var tempDailyBonus = new daDailyLoginItem();
            tempDailyBonus = pool[i];
            int randomItem = UnityEngine.Random.Range(0, pool.Length - 1);
            pool[i] = pool[randomItem];
            pool[randomItem] = tempDailyBonus;
        }
    }

    /// <summary>
    /// Removes rarity slots and boxes left by an earlier setup.
    /// </summary>
    void ClearItems()
    {
        if(raritySprites != null && raritySprites.Length > 0)
        {
            foreach(UISprite raritySprite in raritySprites)
            {
                Destroy(raritySprite.gameObject);
            }
        }

        if(this._treasureList != null)
        {
            foreach(DailyLoginBox box in _treasureList)
            {
                Destroy(box.gameObject);
            }
            _treasureList.Clear();
        }
    }

    public void Initialize(GameObject ownerObject)
    {
        // Runs only once per panel; later calls do nothing.
        if(_initialized) return;

        _totalRewardCount = DataManager.dailylogin.rewardedItemCount;
        this.pool = DataManager.dailylogin.available_bonus;
        this.rarity = DataManager.dailylogin.rarityLevel;
		this._initialized = true;
		
		// The count label appears only when more than one reward is won. It starts at full, e.g.
		// "2/2", and ChangeBoxToReward counts it down.
		if(_totalRewardCount > 1)
		{
			_rewardCountLabel.text = this._totalRewardCount + "/" + this._totalRewardCount;
			if(DataManager.gameinfo.vipStatus != null)
				_vipRankLabel.text = string.Format(Text.Get("VIP_Common_Rank"), DataManager.gameinfo.vipStatus.details.level);
			else
				_vipRankLabel.enabled = false;
		}
		else{
			_rewardIndicator.SetActive(false);
		}

		
        ClearItems();
        RandomizeItems();
        

        iconsLoaded = false;
        if(_texManager == null)
        {
            GameObject texManagerObj = GameObject.Find("MapTextureManager");
            _texManager = texManagerObj.GetComponent<MapTextureManager>();
        }

        List<int> iconIDs = new List<int>();
        List<string> iconTextureNames = new List<string>();
        List<int> actualItems = new List<int>();
        // Needs at least six pool entries. Boxes are named "DailyLoginBox_0" plus the index, e.g.
        // "DailyLoginBox_03", and list position equals that index.
        for(int i = 0; i < 6; i++)
        {
            GameObject boxObj = NGUITools.AddChild(_itemListRoot.gameObject, Resources.Load("2D/Prefab/Map/DailyLoginBox") as GameObject);
            DailyLoginBox box = boxObj.GetComponent<DailyLoginBox>();
            var item = pool[i].GetItem();

            box.Initialize(item, this.gameObject);
            boxObj.name = "DailyLoginBox_0"+ i;

            // Only rewards that are neither items nor stones get an icon texture; the others keep
            // the sprite set up by the box.
            if(item.type != TreasureKind.item && item.type != TreasureKind.stone)
            {
                iconIDs.Add(item.id);
                box.SetFaceUp(true);
                box._textureName = _texManager.GetIconTexName(item.id);
                iconTextureNames.Add(box._textureName);
                
            }
            box.button.isEnabled = false;
            _treasureList.Add(box);
            // Records the shuffled positions of won entries in box order. If a bonus id appears
            // twice in rewardItemIDs, its position is added twice.
            foreach(int rewardItemID in DataManager.dailylogin.rewardItemIDs)
            {
                if(rewardItemID == pool[i].login_bonus_id)
                {
                    actualItems.Add(i);
                }
            }
        }


        _actualItemIndices = actualItems.ToArray();
        _currentRewardedItem = 0;

        List<UISprite> sprites = new List<UISprite>();
        // Twenty empty slots, matching the rarity cap in SetReward; Update overlays stars on them
        // later.
        for(int i = 0; i < 20; ++i)
        {
            var rarityImage = NGUITools.AddSprite(_rarityGrid.gameObject, _atlas, "com_gui_Clear_Chr02");
                rarityImage.gameObject.transform.localScale = new Vector2(32, 32);
            sprites.Add(rarityImage);
        }
        this.raritySprites = sprites.ToArray();

        _rarityLabel.text = Text.Get("Daily_Login_Rarity") + ' ' + rarity;
        _owner = ownerObject;
        _raritySet.SetActive(true);
        _finishedSet.SetActive(false);
        _isSelected = false;
        // Starts creating the icon textures; iconNames keeps their names so Update can poll for
        // them.
        _texManager.CreateIconTextures(iconIDs);
        this.iconNames = iconTextureNames.ToArray();
        SequenceManager.ShowProgressIcon(false);

    }

	public void DestroyItems()
	{
		
	}

    public void BringIn()
    {
        _tweener.Play(true);
        _scaleTweener.Play(true);
    }

    public void Dismiss()
    {
        _btnExit.isEnabled = false;
        _scaleTweener.Play(false);
        _tweener.Play(false);
    }

    /// <summary>
    /// Sent by a box when its opening animation ends. Only after the last won reward has opened are
    /// the other boxes skipped open and the finished view shown.
    /// </summary>
    void ShowOtherBoxes(string name)
    {
        if(_currentRewardedItem >= _totalRewardCount)
        {
            foreach(DailyLoginBox box in _treasureList)
            {
                if(box.name != name)
                {
                    box.SkipToOpen();

                }
            }

            _raritySet.SetActive(false);
            _finishedSet.SetActive(true);    
            this._isSelected = true;    
        }
    }


    void ChangeBoxToReward(string name)
    {
        // On the last pick, every button is disabled so no further clicks arrive.
        if(_currentRewardedItem + 1 >= this._totalRewardCount)
        {
            foreach(DailyLoginBox box in _treasureList)
            {
                box.button.isEnabled = false;
            }
        }
        
        // "DailyLoginBox_03" yields "03", which parses to 3. If parsing fails, buttonNo stays 0.
        string buttonID = name.Substring(name.LastIndexOf('_') + 1);

        int buttonNo = 0;
        int.TryParse(buttonID, out buttonNo);
           
        // Whichever box is tapped, the box that opens is the next won one; the two swap positions
        // so it appears where the player tapped. Tapping box 2 while the next won index is 4 moves
        // box 4 to box 2's place and opens box 4.
        int actualItemIndex = _actualItemIndices[_currentRewardedItem];
        Vector3 temp = _treasureList[buttonNo].transform.localPosition;
        _treasureList[buttonNo].transform.localPosition = _treasureList[actualItemIndex].transform.localPosition;
        _treasureList[actualItemIndex].transform.localPosition = temp;

        _treasureList[actualItemIndex].Open();
        _treasureList[actualItemIndex].button.isEnabled = false;

        _currentRewardedItem++;

        // Shows rewards still to open, e.g. "1/2" after the first of two.
        _rewardCountLabel.text = (_totalRewardCount - _currentRewardedItem) + "/" + _totalRewardCount;


    }

    void TweenEventReceiver()
    {
        // A non-forward finish means the panel was dismissed. Destroy takes effect at the end of
        // the frame, so _owner can still be messaged afterwards.
        if(_tweener.direction != AnimationOrTween.Direction.Forward)
        {
            Destroy(this.gameObject);
            _owner.SendMessage("GoToNextNotification");
        }
        else {
            _btnExit.isEnabled = true;
            _isActive = true;
        }
    }
    void OnClickDailyLoginExit()
    {
        _btnExit.isEnabled = false;

        // The open-bonus request is sent only when the rewards were not restored from saved prefs.
        if(!DataManager.dailylogin.isLoaded)
        {
            var proc = new Dictionary<string, object>();
            proc["present_cnt"] = 1;
            var body = new Dictionary<string, object>();
            body["type"] = (int)GACHA_API_TYPE.DAILY_LOGIN;
            body["proc"] = (int)GACHA_API_PROC.OPEN_LOGIN_BONUS;
            body["data"] = proc;

            var request = new Dictionary<string, object>();
            request["body"] = body;

            DataManager.accessor.dispatchServerData(request);
        }

        // Removing the flag stops LoadPool from restoring this reward again.
        PlayerPrefs.DeleteKey("DailyLoginSaved");
        
        
        Dismiss();
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
    }
}
