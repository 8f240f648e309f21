/*
 * Shows a popup listing up to one button per menu slot (four when Awake builds them) for a
 * character's dramas and reports the chosen quest to a parent object. Initialize fills the slots:
 * an optional first-appearance entry first, then each found quest of the character's episodes in
 * order. The same running count indexes the buttons and _questID, so a button's slot number is
 * also its quest index. BringIn opens the panel and locks the parent's drama button, and the close
 * tween's callback unlocks it again.
 */
using UnityEngine;
using System.Collections.Generic;

// ドラマ選択パネル用コンポーネント
public class PanelDramaSelect : MonoBehaviour
{
	public UITweener _panelTweener;
	public Transform _transBase;
	public UIButton[] _menuButton;
	public UILabel[] _txtMenu;

	GameObject _parentObj;
	UIButton _btnDrama;

	int _charaID;
	List<int> _questID;
	bool _playDrama;

	bool _hasNewComer;


	// =========================================================================
	// Unity patterns
	// =========================================================================

	// MonoBehaviour
	private void Awake()
	{
		// the prefab's menu buttons (Btn_Drama_n sends Select) with their labels
		if (_menuButton.Length == 0)
		{
			// Four slots are created only when none were assigned; each button is named with its
			// slot index, which Select parses back.
			_menuButton = System.Array.ConvertAll(new int[4], i => NGUITools.AddChild<UIButton>(gameObject));
			_txtMenu = new UILabel[_menuButton.Length];
			for (int i = 0; i < _menuButton.Length; i++)
			{
				GameObject b = _menuButton[i].gameObject;
				b.name = "Btn_Drama_" + i;
				UIButtonMessage m = b.AddComponent<UIButtonMessage>();
				m.target = gameObject;
				m.functionName = "Select";
				_txtMenu[i] = NGUITools.AddChild<UILabel>(b);
			}
		}

		_parentObj = null;
		_btnDrama = null;
		_charaID = 0;
		_questID = new List<int>();
		_playDrama = false;
		_hasNewComer = false;
	}

	// =========================================================================
	// Private/Protected methods
	// =========================================================================

	// 指定したキャラの情報で表示を更新
	public void Initialize(GameObject parentObj, int charaID, UIButton btnDrama)
	{
		// Parent and button are stored before the early return, so a repeat call for the same
		// character still updates them.
		_parentObj = parentObj;
		_btnDrama = btnDrama;

		// 更新の必要があるかどうかをチェック
		if (_charaID == charaID)
		{
			return;
		}

		_charaID = charaID;
		_questID.Clear();

		_hasNewComer = false;

		int cnt = 0;
		// 初登場クエストボタンは別処理
		charaParameter chara = DataManager.chara.get(charaID);
		// Slot 0 becomes the first-appearance entry only when this test passes; _hasNewComer
		// records that so Select can route slot 0 differently.
		if (chara != null && (chara.first_quest > 9 && chara.first_quest != 40))
		{
			_questID.Add(chara.first_quest);

			// こちらはタイトル表記が固定
			_menuButton[cnt].gameObject.SetActive(true);
			_txtMenu[cnt].text = Text.Get("PanelDramaSelect_1010") + chara.name;
			_menuButton[cnt].gameObject.collider.enabled = true;
			_menuButton[cnt].UpdateColor(true, true);

			_hasNewComer = true;
			cnt++;
		}

		EpisodeInfo[] episode = DataManager.episode.getCharaEpisode(charaID);
		if (episode != null)
		{
			bool isCleared = false;
			foreach (EpisodeInfo info in episode)
			{
				// Stops at the button count, so any further episodes or quests are left out.
				if (cnt >= _menuButton.Length)
				{
					break;
				}

				int[] questIds = info.quest;
				if (questIds == null)
				{
					continue;
				}

				for (int idx = 0; idx < questIds.Length; idx++)
				{
					if (cnt >= _menuButton.Length)
					{
						break;
					}

					QuestDigest quest = DataManager.quest.findDigest(questIds[idx]);
					// A quest with no digest takes no slot, so cnt and _questID stay in step.
					if (quest != null)
					{
						_questID.Add(questIds[idx]);
						_menuButton[cnt].gameObject.SetActive(true);
						string title = info.name + "\n";
						title += quest.name;
						_txtMenu[cnt].text = title;

						isCleared = DataManager.quest.isCleared(questIds[idx]);
						// Uncleared quests are still shown but lose their collider and enabled
						// colour, so they cannot be tapped.
						_menuButton[cnt].gameObject.collider.enabled = isCleared;
						_menuButton[cnt].UpdateColor(isCleared, true);

						cnt++;
					}
				}
			}
		}

		// メニュー数をパネルのスケールと表示状態に反映
		for (int i = cnt; i < _menuButton.Length; i++)
		{
			_menuButton[i].gameObject.SetActive(false);
		}

		Vector3 scale = _transBase.localScale;
		// Panel height grows with the entry count: one entry gives 137, three give 137 + 178 =
		// 315.
		scale.y = 137f + 89f * (cnt - 1);
		_transBase.localScale = scale;
	}

	// パネル内容をトゥイーンさせながら表示する
	public void BringIn()
	{
		// メニュー無しの場合は、利用しない
		if (_questID.Count == 0)
		{
			// With no entries the panel stays closed and the drama button keeps working.
			return;
		}

		gameObject.SetActive(true);

		_panelTweener.Play(true);

		// 親がいるならドラマボタンタップ阻止
		if (_btnDrama != null)
		{
			_btnDrama.isEnabled = false;
		}

		// ドラマの再生フラグをリセット
		_playDrama = false;
	}

	// パネルをトゥイーンさせながら非表示にする
	public void Dismiss()
	{
		_panelTweener.Play(false);
	}

	// 開閉トゥイーン中かどうかをチェック
	public bool IsWindowOpen()
	{
		// Forward means the last Play was an open (BringIn), whether or not the tween has
		// finished.
		return (_panelTweener.direction == AnimationOrTween.Direction.Forward);
	}

	public bool IsWindowActive()
	{
		return gameObject.activeSelf;
	}

	public bool IsDramaPlayed()
	{
		// True once an entry was selected since the last BringIn.
		return _playDrama;
	}

	// 非表示指定による表示制御
	public void Hide(bool hide)
	{
		gameObject.SetActive(!hide);
	}

	// 項目選択
	private void Select(GameObject obj)
	{
		// 末尾の_n を
		string str = obj.name;
		// "Btn_Drama_2" gives "2", which is both the button slot and the _questID index.
		str = str.Substring(str.LastIndexOf('_') + 1);

		int idx = 0;
		int.TryParse(str, out idx);
		if(idx < 0 || idx >= _questID.Count)
		{
			return;
		}

		// SE再生
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		// 初登場クエストのみ特殊処理
		if (idx == 0 && _hasNewComer)
		{
			// The receiver gets the quest ID; a parent without the method is ignored because of
			// DontRequireReceiver.
			_parentObj.SendMessage("PlayNewComerDrama", _questID[idx], SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			_parentObj.SendMessage("PlayQuestDrama", _questID[idx], SendMessageOptions.DontRequireReceiver);
		}

		_playDrama = true;
	}

	// =========================================================================
	// NGUI's event receivers
	// =========================================================================

	// トゥイーン完了時のコールバック
	private void TweenEventReceiver()
	{
		// 開閉トゥイーン終了時は何もしない
		if (_panelTweener.direction == AnimationOrTween.Direction.Forward)
		{

		}
		else
		{
			// クローズ時は非表示にして、ドラマボタンを再度有効にする
			gameObject.SetActive(false);
			// Only the close tween hides the panel, and the drama button disabled in BringIn is
			// re-enabled here.
			if (_btnDrama != null)
			{
				_btnDrama.isEnabled = true;
			}
		}
	}

}
