/*
 * Shows one rewarded card. InitCard reads its rarity and stats, starts an asset-bundle load of the
 * card image, sets the rarity textures and optional rarity effect, and resets the entry animation.
 * Callers can poll IsTextureReady, apply the image with SetCardTexture, play the entry with
 * BringCardIn and wait on IsCardIn, then use DismissCard and IsCardOut. _animState and _counter
 * form a timer: Update lowers the counter whenever the state is not Max, and the In and Out checks
 * pass once it reaches zero.
 */
using UnityEngine;
using System.Collections;

public class RewardedCard : MonoBehaviour {

	public UITexture	_charaCard;
	public UITexture	_cardBack;
	public UITexture[]	_cardFrame;
	public UILabel	_txtAtk;
	public UILabel	_txtHP;
	public GameObject	_newIcon;
	
	private	Animation	_effectAnim;
	private Texture2D	_loadedTex;
	private string		_texName;
	private GameObject	_rarityEffect;
	private string		_curRareAnim;
	private	CardInfo	_cardInfo;
	private	int		_rarity;
	private	bool	_playIntroDrama;
	private	bool	_isTextureReady;

	/// <summary>
	/// Indexed by rarity; entries 0 to 2 are empty because the effect object is only created for
	/// rarity above 2, and rarity 5 and 6 share the same clip.
	/// </summary>
	private readonly string[]	_rarityAnimName = {
		string.Empty, string.Empty, string.Empty,
		"CardGet_Rare00", "CardGet_Rare01", 
		"CardGet_Rare02", "CardGet_Rare02"
	};
	
	private AnimState	_animState;
	private	float		_animStartTime;
	/// <summary>
	/// Seconds left before IsCardIn or IsCardOut may report true.
	/// </summary>
	private	float		_counter;

	private enum AnimState {
		In	= 0,
		Out,
		Info,
		Max
	}

	void Awake() {
		_effectAnim = animation;
		_loadedTex = null;
		_texName = string.Empty;
		_rarityEffect = null;
		_animState = AnimState.Max;
	}

	void Update() {
		if(_animState != AnimState.Max) {
			_counter -= Time.deltaTime;
		}
	}

	void OnDisable() {
		if(_effectAnim != null) {
			_effectAnim.Stop();
		}
	}

	// カード表示に初期化
	public void InitCard(CardInfo cardInfo, GameObject nullRarityEffect, bool isNew, bool playIntro) {
		AssetBundleManager manager = AssetBundleManager.Get();

		gameObject.SetActive(true);
		
		_cardInfo = cardInfo;
		int charaId = cardInfo.ID;
		// Only character cards show attack and HP and can request the intro drama; other types
		// look up rarity in their own table and hide both labels.
		if(cardInfo.type == CardType.Chara) {
			// キャラクター
			charaParameter param = DataManager.chara.get(charaId);
			_playIntroDrama = playIntro;
			_rarity = param.rarity;
			_txtAtk.text = param.iniap.ToString();
			_txtHP.text = param.inihp.ToString();
			_txtAtk.gameObject.SetActive(true);
			_txtHP.gameObject.SetActive(true);
		} else {
			// 武器
			if(cardInfo.type == CardType.CharaReinforce) {
				charaReinParam param = DataManager.chara.getReinforce(charaId);
				_rarity = param.rarity;
			} else if(cardInfo.type == CardType.WeaponEvolve) {
				weaponEvolve param = DataManager.weapon.getEvolve(charaId);
				_rarity = param.rarity;
			} else if( cardInfo.type == CardType.WeaponReinforce ) {
				weaponReinforce param = DataManager.weapon.getReinforce(charaId);
				_rarity = param.rarity;
			} else if( cardInfo.type == CardType.CharaLimitBreak ) {
				charaLimitBreakParam param = DataManager.chara.getLimitBreak(charaId);
				_rarity = param.rarity;
			}

			_playIntroDrama = false;

			_txtAtk.gameObject.SetActive(false);
			_txtHP.gameObject.SetActive(false);
		}
		_animState = AnimState.Max;
		_animStartTime = 0.00f;
		// Starts at one second; BringCardIn subtracts the start time, e.g. 1.0 minus 0.33 leaves
		// 0.67 seconds after SetCardReady.
		_counter = 1.0f;
			
		// テクスチャの読み込みを待つようにする
		string bundle = "Bundle/Card_OrgSize";
		// ID 42 gives cha_2d_card_00042; the same name is released in DestroyCard.
		_texName = string.Format("cha_2d_card_{0:D5}", charaId);
		manager.LoadRequest(typeof(Texture2D), bundle, _texName);
		
		// レアリティごとのカード土台と裏面の設定
		SetRarity(_rarity);
		// Rarity above 2 gets the Panel_Rare effect under nullRarityEffect, kept inactive until
		// BringCardIn.
		if(_rarity > 2) {
			_rarityEffect = NGUITools.AddChild(nullRarityEffect, Resources.Load("2D/Prefab/Reward/Panel_Rare") as GameObject);
			_rarityEffect.SetActive(false);
		}
		_curRareAnim = string.Empty;

		// 初回獲得などのアイコンを表示/非表示
		_newIcon.SetActive(isNew);

		// エフェクトのアニメーションが動いたままの場合、止める
		_effectAnim.Rewind("CardGet01_In");
		_effectAnim.Rewind("CardGet01_Out");
		// Sampling CardGet01_In at time 0 puts the card back in its starting pose even though no
		// clip is playing.
		AnimationClip clip = _effectAnim.GetClip("CardGet01_In");
		gameObject.SampleAnimation(clip, 0.00f);
		
		_charaCard.enabled = false;
		_isTextureReady = false;
	
		// カード画像ロード
		StartCoroutine("LoadCharaCard");
	}

	// カード表示終了
	public void DestroyCard() {
		// Stopping the coroutine first keeps it from setting _loadedTex after the card is torn
		// down.
		StopCoroutine("LoadCharaCard");
		gameObject.SetActive(false);
		_loadedTex = null;
		
		if(_rarityEffect != null) {
			_rarityEffect.SetActive(false);
			NGUITools.Destroy(_rarityEffect);
			_rarityEffect = null;
		}
		if(_charaCard != null) {
			_charaCard.mainTexture = null;
		}

		if(AssetBundleManager.Get() != null) {
			AssetBundleManager.Get().ReleaseObject(_texName);
		}
	}

	public CardInfo GetCardInfo() {
		return _cardInfo;
	}

	public int GetCharaID() {
		return _cardInfo.ID;
	}

	public CardType GetCardType() {
		return _cardInfo.type;
	}

	public bool PlayIntroDrama() {
		return _playIntroDrama;
	}

	public bool IsTextureReady() {
		return _isTextureReady;
	}

	public void SetCardTexture() {
		_charaCard.enabled = true;
		_charaCard.mainTexture = _loadedTex;
	}

	// 立ち絵取得取得
	public Texture2D GetCardTexture() {
		return _loadedTex;
	}

	// カード登場準備が完了（立ち絵登場時までアニメーションを戻す）
	public void SetCardReady() {
		if(!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		// Advances the entry clip to 0.33 s, so BringCardIn resumes from there instead of
		// replaying the start.
		_animStartTime = 0.33f;	// [生成]演出完了後までに時間は進めておく
		gameObject.SampleAnimation(_effectAnim.GetClip("CardGet01_In"), _animStartTime);
	}

	// カード登場開始
	public void BringCardIn() {
		if(!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		_effectAnim.Play("CardGet01_In");
		// The clip plays from _animStartTime, which is 0 unless SetCardReady moved it to 0.33.
		_effectAnim["CardGet01_In"].time = _animStartTime;
		SetRarityEffect();	// the event of the clip CardGet01_In
		_animState = AnimState.In;
		_counter -= _animStartTime;
	}

	// カードを非表示
	public void DismissCard(float waitTime) {
		_effectAnim.Play("CardGet01_Out");
		if(_rarityEffect != null) {
			_rarityEffect.SetActive(false);
		}
		_animState = AnimState.Out;
		_counter = waitTime;
	}

	// 立ち絵演出をスキップする
	public void SkipEffect() {
		if(_animState != AnimState.In) {
			return;
		}
		AnimationState aState = _effectAnim["CardGet01_In"];
		// A first tap jumps the entry clip to 0.5 s; a later tap moves the rarity clip to half a
		// second before its end, and clearing _curRareAnim makes that happen only once.
		if(aState.time < 0.5f) {
			// キャラ登場まで飛ばす
			aState.time = 0.5f;
		} else {
			// 気持ち良いタイミングを待つ。レアリティエフェクトの再生終了時
			if(_rarityEffect != null && _curRareAnim.Length > 0) {
				AnimationClip aClip = _rarityEffect.animation.GetClip(_curRareAnim);
				float time = aClip.length - 0.5f;
				if(_rarityEffect.animation[_curRareAnim].time < time) {
					_rarityEffect.animation[_curRareAnim].time = time;
				}
				_curRareAnim = string.Empty;
			}
		}
	}

	public bool IsCardIn() {
		// While the state is Info from a first-time message, this stays false until the message
		// callback sets In again.
		if(_animState == AnimState.In && _counter <= 0.0f) {
			if(_rarityEffect != null && _rarityEffect.animation.isPlaying) {
				// レアリティエフェクトが動いてたら終了とは見なさない
				return false;
			}
			return true;
		}
		return false;
	}

	public bool IsCardOut() {
		if(_animState == AnimState.Out && _counter <= 0.0f) {
			return true;
		}
		return false;
	}

	public bool IsAnimEnd() {
		return !_effectAnim.isPlaying;
	}

	public void EnableCard(bool enable) {
		gameObject.SetActive(enable);
	}

	public int GetRarity() {
		return _rarity;
	}

	public bool isCharacterCard() {
		return (_cardInfo.type == CardType.Chara);
	}

	//=========================================================

	// レアリティごとのテクスチャ設定
	private void SetRarity(int rarity) {
		// The rarity index is formatted with two digits, e.g. index 3 loads card_reverse_v00_03
		// and card_base_v00_03.
		int rarityTex = CardInfo.GetRarityIndex(rarity);
		
		// 裏面
		string rarityBkPath = string.Format ("2D/Texture/Card/card_reverse_v00_{0:D2}",rarityTex);
		Texture2D tex = Resources.Load(rarityBkPath) as Texture2D;
		_cardBack.enabled = false;
		_cardBack.mainTexture = tex;
		_cardBack.enabled = true;
		
		// 土台
		string rarityBasePath = string.Format ("2D/Texture/Card/card_base_v00_{0:D2}",rarityTex);
		tex = Resources.Load(rarityBasePath) as Texture2D;
		foreach(UITexture cardBase in _cardFrame) {
			cardBase.enabled = false;
			cardBase.mainTexture = tex;
			cardBase.enabled = true;
		}

	}

	// カード獲得のサウンドを再生
	private void PlaySE() {
		SoundManager.GetSePlayer().PlaySE("SE_CHARA_GET_01");
	}
	private void SetRarityEffect() {
		if(_rarityEffect == null) {
			return;
		}
		
		// Needs _rarity to be a valid index into _rarityAnimName, which has seven entries (0 to
		// 6).
		string animName = _rarityAnimName[_rarity];
		_rarityEffect.SetActive(true);
		_rarityEffect.animation.Play(animName);
		_curRareAnim = animName;
		SoundManager.GetSePlayer().PlaySE("SE_EVENT_OPEN");
	}

	//-----------------------------------------------------------------------------------------

	// キャラカードセットまで待つ
	IEnumerator LoadCharaCard() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		_loadedTex = null;
		// Polls once per frame until the bundle manager returns the texture; IsTextureReady turns
		// true only after that.
		while(_loadedTex == null) {
			_loadedTex = bundleManager.GetObject(typeof(Texture2D), _texName) as Texture2D;
			yield return 0;
		}
		_isTextureReady = true;
		yield return 0;
	}

	// 1回限りの武器進化メッセージ
	public void SetFirstWeaponEvolveInfo() {
		// Info pauses IsCardIn until the description closes; the callback then restores In and
		// shows the touch prompt, guarded by Unity's null check in case the card was destroyed.
		FirstDesc.ShowFirstDesc(delegate{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if ( this != null ) {
			_animState = AnimState.In;
				SequenceManager.ShowTouchPlease(true);
			}
		}, eFirstDescID.WEAPON_EVOLVE, transform.parent.gameObject, true);
		_animState = AnimState.Info;
	}

	// 1回限りの武器強化メッセージ
	public void SetFirstWeaponReinforceInfo() {
		// Same flow as SetFirstWeaponEvolveInfo, with the weapon-reinforce description.
		FirstDesc.ShowFirstDesc(delegate{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if ( this != null ) {
			_animState = AnimState.In;
				SequenceManager.ShowTouchPlease(true);
			}
		}, eFirstDescID.WEAPON_REINFORCE, transform.parent.gameObject, true);
		_animState = AnimState.Info;
	}
}
