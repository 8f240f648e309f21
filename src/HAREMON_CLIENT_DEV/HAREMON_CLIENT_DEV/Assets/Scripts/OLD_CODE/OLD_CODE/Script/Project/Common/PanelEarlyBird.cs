/*
 * A modal panel of early-bird and sale bundles with tabs, driving a store purchase through a state
 * machine polled in Update. Initialize builds the tabs and sets QueryPurchases. Update then
 * queries the server for the current tab, rebuilds the package cards, arms them once prices
 * download, and follows PurchaseDelegate's status through purchase and commit to a result dialog.
 * BringIn and Dismiss play the open and close tweens. When a close tween finishes,
 * TweenEventReceiver destroys cards and tabs and notifies the owner, except during the Confirming
 * through ConfirmWait states. TabSelected messages from the tab buttons switch tabs and requery.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PanelEarlyBird : MonoBehaviour 
{
	/// <summary>
	/// Declaration order matters, because TweenEventReceiver compares numeric values from
	/// Confirming through ConfirmWait.
	/// </summary>
	public enum eEarlyBirdState
	{
		Disable = 0,
		QueryPurchases,
		QueryWait,
		UpdatePurchaseList,
		Decide,
		Purchasing,
		Confirming,
		Finalizing,
		ConfirmWait,
		Exit,
		FadeWait,
	}

	/// <summary>
	/// States with no case in Update stay put until a callback moves them. QueryWait is left by the
	/// server reply, and ConfirmWait by the dialog callback.
	/// </summary>
	private eEarlyBirdState _state = eEarlyBirdState.Disable;

	public GameObject _rootObject;
	
	public UIDraggablePanel _listPanel;
	
	public UIGrid _listRoot;
	
	public NGUIGridClipping _bundleListRoot;
	
	public GameObject _grid;

    public TweenPosition _tweener;

    public TweenScale _scaleTweener;

    public UIButton _btnExit;

    public UILabel _txtSortType;

    public UILabel _timeRemaining;

	private MapTextureManager _texManager = null;
	
	private GameObject _charaInfoObj = null;
	
	private PanelPartyCheck _panelParty = null;
	
	private bool _reqCreateList = false;
	
	private int _currentTab = 0;
	
	public bool _isActive = false;

	private List<EarlyBirdPackage> _earlyBirdPackageList;

	private List<BundleTabButton> _saleTabBtnList;

	[SerializeField]
	private UIGrid _tabListRoot;
	
	private GameObject _owner;
	
	// Use this for initialization
	private void Awake ()
	{
		_texManager = null;
		_state = eEarlyBirdState.Disable;
		_reqCreateList = false;
		_charaInfoObj = null;
		// The panel stays hidden until BringIn.
		_rootObject.SetActive(false);
		_earlyBirdPackageList = new List<EarlyBirdPackage>();
		_isActive = false;
		// TweenEventReceiver runs whenever the position tween finishes in either direction.
		_tweener.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEventReceiver";	// as the prefab set it
	}
	
	// Update is called once per frame
	private void Update ()
	{
		switch (_state)
		{
		case eEarlyBirdState.QueryPurchases:
			queryServer();
			// The state moves on at once, so the query is sent only one time.
			_state = eEarlyBirdState.QueryWait;
			break;
		case eEarlyBirdState.UpdatePurchaseList:
			if (PurchaseDelegate.IsDownloadComplete())
			{
				foreach(var item in _earlyBirdPackageList)
				{
					// Only products the store returned a title for get a price and become armed.
					// The rest stay unarmed.
					if(PurchaseDelegate.GetTitle(item.itemID) != null)
					{
						item.SetPrice(PurchaseDelegate.GetPrice( item.itemID ));
					}
				}

				_state = eEarlyBirdState.Decide;
			}
			break;
		case eEarlyBirdState.Decide:
			if (PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Complete)
			{	// to Purchasing
				// All cards are disarmed so no second Buy can start while this purchase is in
				// flight.
				_state = eEarlyBirdState.Purchasing;
				foreach(var item in _earlyBirdPackageList)
				{
					item.EnablePurchase(false);
				}
			}
			break;
		case eEarlyBirdState.Purchasing:
			if (PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Success)
			{
				// Confirming is set before Dismiss so the close tween's end keeps the panel and
				// its objects alive during the commit.
				_state = eEarlyBirdState.Confirming;
				Dismiss();
				PurchaseDelegate.ExecTransactionCommit();
			}
			else if (PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Fail)
			{
				// On failure the state returns to Decide and every card is re-armed.
				_state = eEarlyBirdState.Decide;
				foreach(var item in _earlyBirdPackageList)
				{
					item.EnablePurchase(true);
				}
			}
			break;
		case eEarlyBirdState.Confirming:
			// Waits until no commits remain or the commit reports failure.
			if (PurchaseDelegate.GetCommitingNum() <= 0 ||
				PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitFail)
			{	// to Finalizing
				_state = eEarlyBirdState.Finalizing;
			}
			break;
		case eEarlyBirdState.Finalizing:
			{
				// ConfirmWait is set before the dialog is built, so Finalizing creates only one
				// dialog.
				_state = eEarlyBirdState.ConfirmWait;
				
				var status = PurchaseDelegate.GetPurchaseStatus();
				string msg;
				if(status == PurchaseDelegate.ePurchaseStatus.CommitSuccess )
				{	// success
					msg = Text.Get("PanelCoinShop_1101");
				}
				else if(status == PurchaseDelegate.ePurchaseStatus.CommitFail )
				{	// already owned
					msg = Text.Get("SeqMapNotify_769");
				}
				else
				{	// else failed
					msg = Text.Get("PanelCoinShop_1102");
				}
				
				// The result dialog is added under this panel at z -20.
				GameObject objFinalizing = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				objFinalizing.transform.localPosition = new Vector3(0,0,-20);
				PanelCommonDialog _dialog = objFinalizing.GetComponent<PanelCommonDialog>();
				_dialog.SetCommonDialog((bool resultTmp) =>
				                        {
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if (this == null)
					{
						return;
					}
					
					if (PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitSuccess)
					{
						_owner.SendMessage("OnEarlyBirdPurchase");
					}
					
					_state = eEarlyBirdState.Decide;
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

					// push away the msg box
					_dialog.Dismiss(true);
					_dialog = null;
					_rootObject.SetActive(false);
				
					// Check if the "Early Bird" was purchased
					if(status == PurchaseDelegate.ePurchaseStatus.CommitSuccess && DataManager.sale.saleAvailable)
					{
						// After a successful commit during a sale, the bought package's
						// time_remaining is set to -1, so the next Initialize skips its tab. The
						// early-bird tab, index -1 or tab 0 while the early bird runs, is left
						// alone.
						if(EarlyBird.earlybirdOver && _saleTabBtnList[_currentTab].GetSaleIdx() >= 0)
						{
							DataManager.sale.packages[_saleTabBtnList[_currentTab].GetSaleIdx()].time_remaining = -1;
						}
						else if(_currentTab > 0)
						{
							DataManager.sale.packages[_saleTabBtnList[_currentTab].GetSaleIdx()].time_remaining = -1;
						}
					}
					
					ClearPackageObjects();
					ClearTabButtons();
					
					// Closing the dialog on tab 0 while the early bird runs sets earlybirdOver, so
					// the next Initialize adds no early-bird tab.
					if (_currentTab == 0 && !EarlyBird.earlybirdOver)
					{
						EarlyBird.earlybirdOver = true;
					}
					
				}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false);
			}
			break;
		}

		// The Android back button closes the panel unless input is blocked.
		if (SequenceManager.IsAndroidBack () && !SequenceManager.GetBlockFlag())
        {
            Dismiss();
        }
	}
	
	private void queryServer()
	{	// サーバーからストーンの数を取得
		
		// 0→アイテム一覧、 1→宝玉一覧 のどっちかを呼ぶ、今回は宝玉のみ
		int specialType = 1;
		// The query defaults to specialType 1 with bundle id 0. A sale-package tab switches it to
		// specialType 3 with that package's id. Once the early bird is over every tab is a package
		// tab; otherwise only tabs above 0 are.
		int bundleID = 0;
		if(DataManager.sale.saleAvailable)
		{
			if(EarlyBird.earlybirdOver && _saleTabBtnList[_currentTab].GetSaleIdx() >= 0)
			{
				specialType = 3;
				bundleID = DataManager.sale.packages[_saleTabBtnList[_currentTab].GetSaleIdx()].id;
			}
			else if(_currentTab > 0)
			{
				specialType = 3;
				bundleID = DataManager.sale.packages[_saleTabBtnList[_currentTab].GetSaleIdx()].id;
			}
		}
		
		SequenceManager.ShowProgressIcon (true);
		DataManager.accessor.checkStoneList( (DP_RESULT res) => {
			
			SequenceManager.ShowProgressIcon (false);
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if (this == null)
			{
				return;
			}
			// Once the server answers, the store download for the returned items starts, and
			// Update waits in UpdatePurchaseList for it to finish.
			PurchaseDelegate.DownloadProducts (DataManager.shop.purchase.GetItems ());
			_state = eEarlyBirdState.UpdatePurchaseList;
			
			reloadPanel();
			
		}, specialType, bundleID);
	}
	
	private void setDummyData()
	{
	}
	
	// パッケージリストの再生成(現状)
    private void reloadPanel()
    {
		// New List
		LoadAllCharaIcons();
		
		if(_earlyBirdPackageList.Count > 0)
		{
			// Only the list is reset here. The old card objects are destroyed by
			// ClearPackageObjects, which TabSelected calls before it requeries.
			_earlyBirdPackageList.Clear();
		}

		// Cards use the early-bird background only on tab 0 while the early bird is running.
		bool isEb = (!EarlyBird.earlybirdOver && _currentTab == 0);

		// 表示数をフィルタリング...
		foreach(var bundle in DataManager.shop.purchase.list)
		{
			// Bundles without add-on items are skipped, the same filter LoadAllCharaIcons uses.
			if(bundle.add_itemlist == null || bundle.add_itemlist.Length <= 0)
			{	// 宝玉とアイテムが入っていないものは表示しない
				continue;
			}
			
			GameObject packagePrefab = (GameObject)NGUITools.AddChild ( _grid, Resources.Load("2D/Prefab/Map/BundlePackage") as GameObject);
			EarlyBirdPackage package = packagePrefab.GetComponent<EarlyBirdPackage>();
			package.InitPackage (bundle, _texManager, isEb, gameObject);
			
			_earlyBirdPackageList.Add(package);
		}
		
		_listRoot.Reposition();
		
    }

	public void Initialize( GameObject ownerObject )
	{
		// Tabs are named "BundleTab_" plus a one-based counter, and TabSelected parses that number
		// minus one as the list index. Example: early bird running, package 0 expired, package 1
		// live gives BundleTab_1 (early bird) and BundleTab_2 (package 1). Clicking BundleTab_2
		// selects index 1.
		_saleTabBtnList = new List<BundleTabButton>();
		int saleIndex = 0;
		if (EarlyBird.earlybirdOver)
		{
			_timeRemaining.enabled = false;
		}
		else
		{
            _timeRemaining.enabled = true;
			// Add the tab for the "Early Bird" sale.
			saleIndex = 1;
			GameObject bundleTabObj = (GameObject)NGUITools.AddChild ( _tabListRoot.gameObject, Resources.Load("2D/Prefab/Map/BundleTabBtn") as GameObject);
			BundleTabButton bundleTab = bundleTabObj.GetComponent<BundleTabButton>();
			bundleTab.Initialize(gameObject, -1);
			_saleTabBtnList.Add(bundleTab);
			bundleTabObj.name = "BundleTab_" + saleIndex;
		}

		// Add the tab for the "Bundle" sale.
		for(int saleIdx=0; saleIdx<DataManager.sale.packages.Length; saleIdx++)
		{
			if ( DataManager.sale.packages[saleIdx].time_remaining <= 0 ){continue;}
			saleIndex++;
            
			GameObject bundleTabObj = (GameObject)NGUITools.AddChild ( _tabListRoot.gameObject, Resources.Load("2D/Prefab/Map/BundleTabBtn") as GameObject);
			BundleTabButton bundleTab = bundleTabObj.GetComponent<BundleTabButton>();
			bundleTab.Initialize(gameObject, saleIdx);
			_saleTabBtnList.Add(bundleTab);
			bundleTabObj.name = "BundleTab_" + saleIndex;
		}

		_state = eEarlyBirdState.QueryPurchases;
        _currentTab = 0;
		// The first tab starts as the current one, so at least one tab must have been created.
		_saleTabBtnList[0].Disable();
		_owner = ownerObject;
	}
	
	private void LoadAllCharaIcons()
	{
		if (_texManager == null)
		{
			// On first use, the texture manager is looked up in the scene by GameObject name.
			GameObject texManObj = GameObject.Find ("MapTextureManager");
			_texManager = texManObj.GetComponent<MapTextureManager>();
		}

		List<int> assetList = new List<int>();

		// 載せる画像を取得する...
		foreach(var bundle in DataManager.shop.purchase.list)
		{
			if(bundle.add_itemlist == null || bundle.add_itemlist.Length <= 0)
			{	// 空のものは除外
				continue;
			}

            foreach (bundledItemInfo item in bundle.add_itemlist)
            {
                // Only add-on items with asset_type_id below 4 are queued for icon texture
                // creation.
                if (item.asset_type_id < 4)    // character or assets
			{
					assetList.Add(item.asset_id);
				}
			}
		}
		
		// texManagerにアセットIDを渡して取得する
		_texManager.CreateIconTextures(assetList);
	}


	private void TabSelected(GameObject btnObject)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		ClearPackageObjects();

        string tempName = btnObject.name;
        string numberOnly = tempName.Substring(tempName.LastIndexOf('_') + 1);
        int myIndex = 0;
        // A name whose suffix doesn't parse leaves myIndex at 0, making _currentTab -1.
        int.TryParse(numberOnly, out myIndex);
        _currentTab = myIndex-1;

		for(int i=0; i<_saleTabBtnList.Count; i++)
		{
			// The current tab is shown disabled and every other tab is enabled.
			if(i == _currentTab)
			{
				_saleTabBtnList[i].Disable();
			}
			else
			{
				_saleTabBtnList[i].Enable();
			}
		}

		// Requerying rebuilds the cards for the newly chosen tab.
		_state = eEarlyBirdState.QueryPurchases;
	}
	
	private void CreateHelperList()
	{
	}

	public void DestroyItems()
	{
	}
	

    public eEarlyBirdState GetState()
    {
        return _state;
    }

    public void BringIn()
    {
        _rootObject.SetActive(true);
        // A finished forward tween re-enables the exit button and sets _isActive.
        _tweener.Play(true);
        _scaleTweener.Play(true);
    }

    public void Dismiss()
    {
        // The exit button stays disabled until the next forward tween finishes.
        _btnExit.isEnabled = false;
        _scaleTweener.Play(false);
        _tweener.Play(false);
    }


    /// <summary>
    /// Called when the purchase is completed
    /// </summary>
    private void Purchased()
    {
        Dismiss();
		// Goes straight to the result dialog, which is chosen from the current purchase status.
		_state = eEarlyBirdState.Finalizing;
    }

	private void TweenEventReceiver()
	{
		if (_tweener.direction == AnimationOrTween.Direction.Forward)
		{
			_btnExit.isEnabled = true;
            _isActive = true;
        }
        else
        {
			// Keep the panel while the purchase is being confirmed.
			if ((int)_state >= (int)eEarlyBirdState.Confirming && (int)_state <= (int)eEarlyBirdState.ConfirmWait)
			{
				return ;
			}

			// Full teardown: hide the panel, destroy cards and tabs, and tell the owner with
			// "OnEarlyBirdClose".
			_rootObject.SetActive(false);
			
			ClearPackageObjects();
			ClearTabButtons();
			_owner.SendMessage("OnEarlyBirdClose", false);
		}
	}

    private void OnClickEarlyBirdExit()
	{
        _btnExit.isEnabled = false;
        Dismiss();
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
    }

	private void ClearTabButtons()
	{
		foreach(BundleTabButton tabButton in _saleTabBtnList)
		{
			Destroy(tabButton.gameObject);
		}

		// Unity's Destroy takes effect at the end of the frame, but the list is emptied
		// immediately so no destroyed tab is reused.
		_saleTabBtnList.Clear();
	}

	private void ClearPackageObjects()
	{
		foreach(EarlyBirdPackage package in _earlyBirdPackageList )
		{
			Destroy(package.gameObject);
		}
		
		_earlyBirdPackageList.Clear();
	}
}
