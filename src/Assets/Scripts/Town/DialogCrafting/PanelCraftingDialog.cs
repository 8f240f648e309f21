/*
 * Shows a confirmation dialog in one of two modes. With isFinished true it presents the weapon to
 * forge along with owned and required counts; with it false it asks to cancel a running fragment
 * craft and shows elapsed and total hours as text and a bar. The caller's callback gets true from
 * OnConfirm or false from OnExit or the Android back key, and the dialog then tweens out and
 * destroys itself when the reverse tween finishes.
 */
using UnityEngine;

public class PanelCraftingDialog : MonoBehaviour
{
	[SerializeField]
	private UITexture _charaIcon;
	[SerializeField]
	private UISprite _foregroundSprite;
	[SerializeField]
	private UISprite _backgroundSprite;
	[SerializeField]
	private UILabel _progressText;
	[SerializeField]
	private UILabel _descLabel;
	[SerializeField]
	private UILabel _titleLabel;
	[SerializeField]
	private UITexture _weaponIcon;
	[SerializeField]
	private UITexture _fragmentIcon;
	[SerializeField]
	private UILabel _itemCountText;
	[SerializeField]
	private UITweener _tweener;
	[SerializeField]
	private GameObject _cancelGroup;
	[SerializeField]
	private GameObject _craftGroup;

	[SerializeField]
	private UIButton _btnExit;

	private string _iconName;


	private bool _isFinished;
	/// <summary>
	/// Set by Dismiss so the back key cannot trigger OnExit again while the dialog closes.
	/// </summary>
	private bool _isPlayingTween;

	private System.Action<bool> _callback;

	private void Awake()
	{
		_isPlayingTween = false;
		// Routes the tween's finished event to TweenEventReceiver.
		_tweener.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEventReceiver";	// as the prefab set it
	}

	/// <summary>
	/// Fills the dialog for one mode and stores the callback; it needs the weapon to exist in
	/// DataManager.craftingInfo.
	/// </summary>
	public void Initialize(int weaponID, int itemcount, int countNeeded, MapTextureManager manager, bool isFinished, System.Action<bool> callback)
	{
		var weapon = DataManager.craftingInfo.GetWeaponByWeaponID(weaponID);

		if(isFinished)
		{
			_titleLabel.text = Text.Get ("Crafting_ForgeWeapon");
			weaponParameter weaponParam = DataManager.weapon.get(weaponID);
			_descLabel.text = Text.Get("Crafting_CraftWeapon_Desc").Replace("<weapon_name>", (weaponParam != null ? weaponParam.name : string.Empty));
			_iconName = manager.GetIconTexName(weapon.weapon_card_id);

			if(manager.IsIconTextureExists(_iconName))
			{
				_weaponIcon.mainTexture = manager.GetIconTexture(_iconName);
				_fragmentIcon.mainTexture = manager.GetIconTexture(_iconName);
			}
		}
		else
		{
			_titleLabel.text = Text.Get("Crafting_Cancel_Title");
			_descLabel.text = Text.Get("Crafting_Cancel_Desc");
			_iconName = manager.GetIconTexName(weapon.req_fragment.card_id);

			if(manager.IsIconTextureExists(_iconName))
			{
				_charaIcon.mainTexture = manager.GetIconTexture(_iconName);
			}

			var card = DataManager.user.player.GetCardInfoByIndex(weapon.req_fragment.card_idx);

			int totalTime = weapon.req_fragment.getCurrentCraftTimeInHours();

			int elapsedTime = totalTime - weapon.req_fragment.getRemainingTimeInHours();
			_progressText.text = elapsedTime + "/" + totalTime + " " + Text.Get("Common_Hrs");

			float barMaxWidth = _backgroundSprite.transform.localScale.x;
			var barWidthVector = _foregroundSprite.transform.localScale;
			// The foreground width is the elapsed fraction of the background width; for example, 8
			// total hours with 6 remaining shows 2/8 and a quarter-width bar.
			barWidthVector.x = ((float)elapsedTime / (float)totalTime) * barMaxWidth;
			_foregroundSprite.transform.localScale = barWidthVector;
		}
		_itemCountText.text = itemcount.ToString() + "/" + countNeeded.ToString();

		_cancelGroup.SetActive(!isFinished);
		_craftGroup.SetActive(isFinished);

		_isFinished = isFinished;

		_callback = callback;
	}

	/// <summary>
	/// The back key acts as OnExit only while nothing blocks input, the dialog is visible, and it
	/// is not already closing.
	/// </summary>
	void Update()
	{
		if(SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag() && _tweener.gameObject.activeSelf && !_isPlayingTween)
		{
			OnExit();
		}
	}

	private void OnConfirm()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_callback(true);
		Dismiss();
	}

	private void OnExit()
	{
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		_callback(false);
		Dismiss();
	}

	public void BringIn()
	{
		_tweener.Play(true);
	}

	/// <summary>
	/// Disables the exit button and plays the tween in reverse; TweenEventReceiver destroys the
	/// dialog when that finishes.
	/// </summary>
	public void Dismiss()
	{
		_btnExit.isEnabled = false;
		_tweener.Play(false);
		_isPlayingTween = true;
	}

	/// <summary>
	/// A reverse finish destroys the dialog, while a forward finish re-enables the exit button.
	/// </summary>
	private void TweenEventReceiver()
	{
		if(_tweener.direction != AnimationOrTween.Direction.Forward)
		{
			Destroy(this.gameObject);
		}
		else
		{
			_btnExit.isEnabled = true;
		}
	}
}
