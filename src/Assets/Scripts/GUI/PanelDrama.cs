/*
 * Plays dramas chapter by chapter through a child EventPlayer, using a state machine that Update
 * advances each frame. PlayQuestDrama uses locally stored dramas when they match the quest's
 * chapters and otherwise fetches and stores them; PlayEventDrama always fetches one cover drama.
 * Both fill _dramaData and call InitDramaData, which loads the current chapter's opening, or its
 * ending part, skipping chapters that have neither. Update starts playback once textures and
 * resources are ready, then moves to the ending part or the next chapter behind a fade. Callers
 * poll IsDramaDone and call ExitEvent to unload resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ドラマ再生パネル
/// </summary>
public class PanelDrama : MonoBehaviour
{
	/// <summary>
	/// Max is the idle state set on Awake and by ExitEvent; Update acts only in TextureLoading and
	/// PlayingDrama.
	/// </summary>
	enum DramaState {
		DramaLoading,
		TextureLoading,
		PlayingDrama,
		NextDrama,
		FadeWait,
		Done,
		Max
	}

	private dramaDataBase _dramaDB;
	private EventPlayer _eventPlayer;
	private DramaState _dramaState;
	private List<daDrama> _dramaData;
	/// <summary>
	/// Index into _dramaData of the chapter being played.
	/// </summary>
	private int _curChapter;
	/// <summary>
	/// True while a chapter's ending part is loaded; tells Update to advance the chapter when
	/// playback finishes.
	/// </summary>
	private bool _isEnding;

	void Awake()
	{
		_dramaDB = null;
		_eventPlayer = null;
		_dramaState = DramaState.Max;

		_dramaData = new List<daDrama>();
		_curChapter = 0;
		_isEnding = false;
	}

	void Update()
	{
		switch (_dramaState) {
		case DramaState.DramaLoading:
			// Waits for a server callback, which either calls InitDramaData or sets Done.
			break;
		case DramaState.TextureLoading:
			// Playback starts only when character textures, background and other resources all
			// report ready; the loading icon and transition are closed first.
			if (_eventPlayer.IsCharaTexReady () &&
				_eventPlayer.IsBgTexReady () && _eventPlayer.IsResourceReady ()) {
				SequenceManager.ShowLoadingIcon(false);
				SequenceManager.FinishTransition();
				_eventPlayer.StartEvent();
				_dramaState = DramaState.PlayingDrama;
			}
			break;
		case DramaState.PlayingDrama:
			if (_eventPlayer.IsDone()) {
				// The ending part just finished, so this chapter is complete.
				if (_isEnding) {
					_curChapter++;
					_isEnding = false;
				} else {
					// 演出終了して、会話がある場合には会話を読み込むようにする。
					if (_dramaData[_curChapter].ending != null) {
						// エンディングストーリーパートを読み込む
						_isEnding = true;
						// The ending part is addressed by chapter number plus "E", e.g. chapter 2
						// gives "2E".
						string chapName = _curChapter.ToString();
						chapName += "E";

						// FadeWait keeps Update idle during the transition; the callback then
						// moves to TextureLoading.
						_dramaState = DramaState.FadeWait;
						SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
							_eventPlayer.Initialize(chapName);
							_dramaState = DramaState.TextureLoading;
							if (!_eventPlayer.IsCharaTexReady () || !_eventPlayer.IsBgTexReady () || !_eventPlayer.IsResourceReady ()) {
								SequenceManager.ShowLoadingIcon(true);
							}
						});
						// Leaves the switch without advancing _curChapter, so the ending plays as
						// part of the same chapter.
						break;
					} else {
						_curChapter++;
					}
				}

				// 次のチャプターの演出を読み込む
				if (_curChapter >= _dramaData.Count ||
				    _dramaData [_curChapter] == null) {
					// 終了
					_dramaState = DramaState.Done;
				} else {
					// The next chapter loads behind a fade; a null entry or the end of the list
					// sets Done instead.
					_dramaState = DramaState.FadeWait;
					SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
						InitDramaData();
					});
				}
			}
			break;
		}
	}

	/// <summary>
	/// クエストIDを指定してドラマ再生
	/// </summary>
	public void PlayEventDrama(int eventID, int mode) {
		// Dramaの読み込み&再生
		if (_eventPlayer == null) {
			// EventPlayer Prefabを読み込んで初期化
			GameObject go = NGUITools.AddChild(this.gameObject,
			                                   Resources.Load("2D/Prefab/Event/Null_Event") as GameObject);
			go.name = "EventPlayer";
			_eventPlayer = go.GetComponent<EventPlayer>();
		}

		// Earlier chapters are dropped; DramaLoading keeps Update idle until the reply arrives.
		_dramaData.Clear();
		_dramaState = DramaState.DramaLoading;

		SequenceManager.ShowProgressIcon(true);

		DataManager.accessor.getCoverDrama(delegate(DP_RESULT res, daDrama drama) {
			// pramaはquest_id以外の構造には変更はないので、questと同じ処理でOK
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			
			// Lamda式でゲームオブジェクトにアタッチされているスクリプトにアクセスし、
			// 処理中にゲームオブジェクトが破棄された場合にMissing参照で怒られるので回避
			if (this == null) return; 
			gameObject.SetActive(true);

			// Drama情報の取得
			if (res != DP_RESULT.SUCCESS) {
				string resultText = string.Empty;
				// A cover-not-closed error gets its own message; other errors append the numeric
				// result code and a closing parenthesis.
				if (res == DP_RESULT.ERR_COVER_NOT_CLOSE) {
					resultText = Text.Get ("PanelDrama_1097");
				} else {
					resultText = Text.Get("PanelDrama_1095") + (int)res + ")";
				}
				SequenceManager.SetErrorWindow(
					delegate(bool ret) {
					// 中止して、予定通りの会話を表示する
					_dramaState = DramaState.Done;
				},
				resultText,
				Text.Get("U_Panel_Common_17"),
				null
			);
			} else {
				// Dramaのペア
				if (drama == null) {
					// A successful reply without a drama ends at once.
					_dramaState = DramaState.Done;
					return;
				}
				_dramaData.Add(drama);

				_curChapter = 0;
				_isEnding = false;
				// Dramaを再生する
				InitDramaData();
			}			
		}, eventID, mode);
	}

	/// <summary>
	/// クエストIDを指定してストーリー再生
	/// </summary>
	public void PlayQuestDrama(int questID, bool isNewComer)
	{
		_dramaDB = new dramaDataBase();

		// EventPlayerの準備
		if (_eventPlayer == null) {
			// EventPlayer Prefabを読み込んで初期化
			GameObject go = NGUITools.AddChild(this.gameObject,
			                                   Resources.Load("2D/Prefab/Event/Null_Event") as GameObject);
			go.name = "EventPlayer";
			_eventPlayer = go.GetComponent<EventPlayer>();
		}

		_dramaData.Clear();
		// Local lookup first; the quest digest supplies the expected chapter count.
		List<daDrama> dramaData = _dramaDB.findDrama(questID);
		QuestDigest question = DataManager.quest.getDigestProgress(questID);
		DebugUtils.Assert(question != null, "No quest with questID " + questID + " found in questDigest!");

		// ローカルから取得結果を返し、章数や問題ないかを確認
		bool hasStoryPart = false;
		if (dramaData != null && question != null) {
			// For Free quests, any entry without an opening sets hasStoryPart and forces a server
			// fetch.
			if (question.kind_prm == QuestKindPrm.Free) {
				for (int i = 0; i < dramaData.Count; i++) {
					// 0章は1つだけストーリーパートが存在しているので、ストーリーパートがないものを探す
					if (dramaData[i].opening == null) {
						hasStoryPart = true;
						break;
					}
				}
			}
		}

		// 章数があわない、ストーリーパートがない場合は通信する
		if (dramaData == null || question == null ||
		    question.chapter_list.Length != dramaData.Count || hasStoryPart) {
			// Dramaの読み込み&再生
			_dramaState = DramaState.DramaLoading;

			// Dramaを貰ってきて、その後 dramaDB.Add( drama, false ); でローカルに保存して、dramaDB.Save();
			// でローカルに記録しておく。
			SequenceManager.ShowProgressIcon(true);

			// Reached when local data or the digest is missing, the chapter count differs from
			// chapter_list, or the Free-quest check failed.
			DataManager.accessor.getDramaData(delegate(DP_RESULT res, List<daDrama> dramaList) {
				// pramaはquest_id以外の構造には変更はないので、questと同じ処理でOK
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");

				// Lamda式でゲームオブジェクトにアタッチされているスクリプトにアクセスし、
				// 処理中にゲームオブジェクトが破棄された場合にMissing参照で怒られるので回避
				if (this == null) return;

				// Drama情報の取得
				if (res != DP_RESULT.SUCCESS) {
					SequenceManager.SetErrorWindow(
						delegate(bool ret) {
						// 中止して、予定通りの会話を表示する
						_dramaState = DramaState.Done;
					},
					Text.Get ("PanelDrama_1096") + (int)res + ")",
					Text.Get("U_Panel_Common_17"),
					null
				);
				} else {
					// 問題なく取得したので、ローカルにDramaを入れておく
					foreach (daDrama drama in dramaList) {
						// Only non-null executable dramas are stored locally and queued; Save
						// writes them once after the loop.
						if (drama != null && drama.isExecutable()) {
							_dramaDB.add (drama, false);
							_dramaData.Add(drama);
						}
					}
					_dramaDB.Save();

					gameObject.SetActive(true);

					// When every entry is filtered out the drama ends without playing.
					if (_dramaData.Count == 0) {
						_dramaState = DramaState.Done;
						return;
					}

					_curChapter = 0;
					_isEnding = false;
					// Dramaを再生する
					InitDramaData();

					// Checked after InitDramaData so the loaded chapter has its chance to set a
					// background; a newcomer without one gets a fixed default.
					if (isNewComer && !_eventPlayer.IsBgSet()) {
						// ドラマデータに背景が指定されていなかったら、チュートリアルの画面を表示する
						_eventPlayer.SetBgTexture(16);
					}
				}				
			}, questID);
		} else {
			// Dramaを再生する
			_dramaData = dramaData;
			// The local list is used directly when it passed every check.
			gameObject.SetActive(true);
			_curChapter = 0;
			_isEnding = false;
			// Dramaを再生する
			InitDramaData();

			if (isNewComer && !_eventPlayer.IsBgSet()) {
				// ドラマデータに背景が指定されていなかったら、チュートリアルの画面を表示する
				_eventPlayer.SetBgTexture(16);
			}
		}
	}

	/// <summary>
	/// ドラマの終了判定
	/// </summary>
	public bool IsDramaDone()
	{
		// Only Done reads as finished; the idle Max state does not.
		return (_dramaState == DramaState.Done);
	}

	/// <summary>
	/// ドラマの初期化
	/// </summary>
	private void InitDramaData()
	{
		// The chapter is loaded into the player before deciding which part to initialise.
		_eventPlayer.LoadDramaData (_dramaData [_curChapter]);
		string chapName = _curChapter.ToString();
		// An opening present uses the chapter number; no opening but an ending uses "<n>E" with
		// _isEnding set; neither skips to the next chapter, and past the last one the state
		// becomes Done.
		if (_dramaData[_curChapter].opening == null ||
			_dramaData[_curChapter].opening.Length == 0) {
			// 冒頭演出の会話がない場合は、ストーリーパートを読み込む。
			if (_dramaData[_curChapter].ending != null && _dramaData[_curChapter].ending.Length > 0) {
				// エンディングストーリーパートを読み込む
				_isEnding = true;
				chapName += "E";
			} else {
				// 次のチャプターへ
				_curChapter++;
				if (_curChapter >= _dramaData.Count) {
					// すべてのチャプターが終了したのでドラマもすべて終了し、
					// 待機状態に切り替わる
					_dramaState = DramaState.Done;
					return;
				}
				// Each recursion advances _curChapter first, so depth is bounded by the chapter
				// count.
				InitDramaData();
				return;
			}
		}

		// 登場キャラクターのテクスチャ読み込み
		bool success = _eventPlayer.Initialize (chapName);
		// A false result means the part cannot play: the ending is tried if not already chosen,
		// otherwise the chapter is skipped.
		if (success) {
			// ドラマが再生できれば、次にプレイヤーが動きだすまで動作しない
			_dramaState = DramaState.TextureLoading;

			// 読み込みが長引くならローディングアイコンを表示、ローディングが短いならしない
			if (!_eventPlayer.IsCharaTexReady () || !_eventPlayer.IsBgTexReady () || !_eventPlayer.IsResourceReady ()) {
				SequenceManager.ShowLoadingIcon (true);
			}
		} else {
			if (_isEnding == false &&
				_dramaData [_curChapter].ending != null &&
				_dramaData [_curChapter].ending.Length > 0) {
				chapName += "E";

				// The opening failed, so the same chapter's ending part is tried before skipping.
				success = _eventPlayer.Initialize (chapName);
				if (success) {
					// ドラマが再生できれば、次にプレイヤーが動きだすまで動作しない
					_isEnding = true;
					_dramaState = DramaState.TextureLoading;

					// 読み込みが長引くならローディングアイコンを表示、ローディングが短いならしない
					if (!_eventPlayer.IsCharaTexReady () || !_eventPlayer.IsBgTexReady () || !_eventPlayer.IsResourceReady ()) {
						SequenceManager.ShowLoadingIcon (true);
					}
				} else {
					//次のチャプターを確認する
					_curChapter++;
					if (_curChapter >= _dramaData.Count) {
						_dramaState = DramaState.Done;
						return;
					}
					//まだあるみたいやし、再読み込みしに行こか	
					InitDramaData ();
				}
			} else {
				//ストーリーパートはない（なのに会話がないらしい）
				_isEnding = false;
				_curChapter++;
				if (_curChapter >= _dramaData.Count) {
					_dramaState = DramaState.Done;
					return;
				}
				//まだあるみたいやし、再読み込みしに行こか	
				InitDramaData ();
			}
		}
	}

	/// <summary>
	/// ドラマの終了
	/// </summary>
	public void ExitEvent()
	{
		if (_eventPlayer != null) {
			_eventPlayer.UnloadResources();
		}
		// Max leaves Update idle and keeps IsDramaDone false until a new drama is played.
		_dramaState = DramaState.Max;
	}
}
