/*
 * Fills a quest-chain banner with a logo, a colour scheme and a numbered title for one BannerInfo,
 * and forwards taps to its parent. Initialize looks up the quest digest, then picks campaign or
 * special-episode numbering and colours. All title labels get the same text but different effect
 * colours.
 */
using UnityEngine;

/// <summary>
/// クエストチェイン用のバナー
/// </summary>
public class TopBannerChain : MonoBehaviour
{
	public	UISprite	_bannerBase;
	public	UISprite	_logoTex;
	public	UILabel[]	_questTitle;					// 影をつけるためにtitle表示ラベルは2種類
	private	GameObject	_parentObj;						// 親オブジェクト
	private BannerInfo	_info;

	// 地底神殿系バナー色
	private readonly Color	_chainBanner	= new Color(0.6f, 1.0f, 1.0f, 1f);
	private readonly Color	_chainTxtBase	= new Color(0.0f, 0.12f, 0.63f, 1f);
	private readonly Color	_chainTxtShadow	= new Color(0.01f, 0.14f, 0.68f, 1f);

	// スペシャルエピソード系バナー色
	private readonly Color	_spEpiBanner	= new Color(1.0f, 0.09f, 0.09f, 1f);
	private readonly Color	_spEpiTxtBase	= new Color(0.39f, 0f, 0f, 1f);			// 640000
	private readonly Color	_spEpiTxtShadow	= new Color(0.43f, 0f, 0f, 1f);			// 6e0000

	void Awake()
	{
		// the prefab's title label and its shadow
		if (_questTitle.Length == 0) {
			// When no labels are assigned, two are created so that Initialize's loop has a title
			// label and a shadow label to fill.
			_questTitle = new UILabel[] { NGUITools.AddChild<UILabel>(gameObject), NGUITools.AddChild<UILabel>(gameObject) };
			_questTitle[0].name = _questTitle[1].name = "_questTitle";
		}
	}

	/// <summary>
	/// バナー初期化
	/// </summary>
	/// <param name="parentObj">Parent object.</param>
	/// <param name="info">Info.</param>
	public void Initialize(GameObject parentObj, BannerInfo info)
	{
		_parentObj		= parentObj;
		_info			= info;

		QuestDigest dig	= DataManager.quest.findDigest(_info.quest_id);
		int index		= 0;
		int step		= 0;
		Color textCol, textShadowCol;
		if (dig.type == QuestType.Campaign) {
			DataManager.episode.getCampaginIndex(_info.quest_id, out index, out step);
			_logoTex.spriteName = "Reward_gui_Drama_Camp";
			_bannerBase.color	= _chainBanner;
			textCol		= _chainTxtBase;
			textShadowCol	= _chainTxtShadow;
		} else {
			EpisodeDesc desc= DataManager.episode.getEpisodeDesc(_info.quest_id);
			// Episode index and step count from zero, so one is added to each for display. For
			// example, index 0, step 2 and name X give "1-3. X".
			index		= desc.index+1;
			step		= desc.step+1;
			_logoTex.spriteName = "Reward_gui_Drama_Special";
			_bannerBase.color	= _spEpiBanner;
			textCol		= _spEpiTxtBase;
			textShadowCol = _spEpiTxtShadow;
		}
		_logoTex.MakePixelPerfect();
		for (int i = 0; i < _questTitle.Length; i++) {
			_questTitle[i].text = string.Format("{0}-{1}. {2}", index, step, dig.name);
			// The first label takes the base colour and every later label takes the shadow colour.
			if (i == 0) {
				_questTitle[i].effectColor = textCol;
			} else {
				_questTitle[i].effectColor = textShadowCol;
			}
		}
	}

	/// <summary>
	/// イベントが選択された
	/// </summary>
	void SelectChain()
	{
		// Sent without DontRequireReceiver, so Unity logs an error if the parent has no
		// SelectBanner method.
		_parentObj.SendMessage("SelectBanner", _info);
	}
}
