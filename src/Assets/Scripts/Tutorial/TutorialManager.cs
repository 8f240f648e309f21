/*
 * Tracks the player's place in the tutorial and moves them between game sequences as steps
 * advance. The step comes from DataManager.user.player.tutorial and is mirrored in _tutorialStep.
 * StartTutorial seeds that step along with the map position and drama chapter.
 * NextTutorialSequence asks the server to advance, and its callback re-reads the step from player
 * data before changing sequence. Quest steps go through questEntry and branch to Event or Battle,
 * while other steps map to a sequence name through _tutorialSeqName; the remaining methods are
 * queries that screens use to decide whether tutorial behaviour applies.
 */
using UnityEngine;
using System;

/*
 * チュートリアル進行状況管理クラス
 * */
public static class TutorialManager
{
	/// <summary>
	/// Values run consecutively from 0 and index _tutorialSeqName, so a new step needs a name
	/// inserted at the same position. The aliases after Max reuse existing values and add no steps.
	/// </summary>
	public enum TutorialStep : int
	{
		None = -1,

		IntroDrama = 0,		// 基礎パート
		UserNameEntry,
		IntroEnd,

		TutorialQuest_1,	// 戦闘パート①
		TutorialQuest_2,

		SelectRouteQuest,	// チュートリアルクエスト
		RouteBattle_1,
		TownEvent_IntroToMainQuest,
		MainQuest_1_1,
		TownEvent_ChapterInfo,
		MainQuest_1_2,
		TownEvent_DirectToBar,

		FortuneTellerComment,	// 酒場パート
		MainQuest_2_1,
		TownEvnet_PartyInfo,
		MainQuest_2_2,

		TownEvent_HelperActive,	// ヘルパー
		IntroduceCompose,		// 合成ドラマ
		DirectToPresent,		// SRガチャ
		
		Max,

		// names used by screens of other versions
		Intro = IntroDrama, Begin = IntroDrama, Battle_End = TutorialQuest_2, PlaceQuest_1 = SelectRouteQuest, PlaceQuest_2 = MainQuest_1_1,
		CutinMap = TownEvent_IntroToMainQuest, FIRST_HELPER = TownEvent_HelperActive, TutorialShop = Max,
	}

	// パート
	static readonly string[] _tutorialSeqName = 
	{
		"Intro",	// IntroDrama = 0,	// 基礎パート
		"Intro",	// UserNameEntry,
		"Intro",	// IntroEnd,

		"Event",	// TutorialQuest_1,	// 戦闘パート①
		"Event",	// TutorialQuest_2,

		"Map",		// SelectRouteQuest,	// チュートリアルクエスト
		"Map",		// RouteBattle_1,
		"Map",		// TownEvent_IntroToMainQuest,
		"Map",		// MainQuest_1_1,
		"Map",		// TownEvent_ChapterInfo,
		"Map",		// MainQuest_1_2,
		"Map",		// TownEvent_DirectToBar,

		"Lottery",	// FortuneTellerComment,	// 酒場パート
		"Map",		// MainQuest_2_1,
		"Map",		// TownEvnet_PartyInfo,
		"Map",		// MainQuest_2_2,

		"Map",		// TownEvent_HelperActive,	// ヘルパー
		"Map",		// IntroduceCompose,		// 合成ドラマ
		"Map",		// DirectToPresent,			// SRガチャ
	};

	/// <summary>
	/// The current drama chapter. StartTutorial keeps it at 1 or above, and it is otherwise
	/// replaced only by positive results from GetDramaChapter.
	/// </summary>
	static int _tutorialDramaChapter = 1;
	/// <summary>
	/// The quest sent to questEntry on quest steps. Steps without a tutorial quest set it to -1,
	/// and ClearTutorialData restores it.
	/// </summary>
	public static int _tutorialQuestID = 210001;

	// チュートリアルの進行状況
	static TutorialStep _tutorialStep = TutorialStep.Max;

	// チュートリアル終了メッセージ
	public static bool _showTutorialEndMsg = false;
	// チュートリアルスキップ
	public static bool _tutorialSkipped = false;


	public static string StartTutorial(bool changeSequence)
	{
		// Resumes from the step stored in the player's server data.
		return StartTutorial((TutorialStep) DataManager.user.player.tutorial, changeSequence);
	}
	public static string StartTutorial(TutorialStep step, bool changeSequence)
	{
		// Clears the per-run flags so a restarted tutorial does not carry them over.
		_showTutorialEndMsg = false;
		_tutorialSkipped = false;
		SeqCompose._baseCharaIdx = -1L;

		_tutorialStep = step;

		// GetDramaChapter returns -1 for steps without a chapter, such as IntroDrama or
		// TutorialQuest_1, so the chapter falls back to 1.
		_tutorialDramaChapter = GetDramaChapter(step);
		if (_tutorialDramaChapter <= 0)
			_tutorialDramaChapter = 1;

		// This stays the result when changeSequence is false or the step is a quest step; only the
		// non-quest branch below replaces it.
		string nextSequence = "Map";
		switch (step)
		{
		case TutorialStep.IntroDrama:
		case TutorialStep.UserNameEntry:
		case TutorialStep.IntroEnd:
			{
				_tutorialQuestID = 210001;

				SeqMap._currentMapType = SeqMap.MapType.Area;
				SeqMap._currentWorldID = 1;
				SeqMap._currentAreaID = 1;
				SeqMap._currentTownID = -1;

				// Only the intro steps reset the saved world, party and per-area route prefs.
				InitPlayerPrefs();
			}break;

		case TutorialStep.TutorialQuest_1:
		case TutorialStep.TutorialQuest_2:
			{
				// チュートリアルクエスト中
				_tutorialQuestID = 210001;

				SeqMap._currentMapType = SeqMap.MapType.Area;
				SeqMap._currentWorldID = 1;
				SeqMap._currentAreaID = 1;
				SeqMap._currentTownID = -1;
				
			}break;

		case TutorialStep.SelectRouteQuest:
		case TutorialStep.RouteBattle_1:
		case TutorialStep.TownEvent_IntroToMainQuest:
		case TutorialStep.IntroduceCompose:
		case TutorialStep.DirectToPresent:
			{
				_tutorialQuestID = -1;

				SeqMap._currentMapType = SeqMap.MapType.Area;
				SeqMap._currentWorldID = 1;
				SeqMap._currentAreaID = 1;
				SeqMap._currentTownID = -1;

				// SelectRouteQuest returns early by advancing the step through
				// NextTutorialSequence(false). That call ignores this method's changeSequence and
				// returns the next step's sequence name.
				if (step == TutorialStep.SelectRouteQuest)
				{
					// クエスト直前
					return NextTutorialSequence(false);
				}
			}break;

		case TutorialStep.FortuneTellerComment:
			{
				_tutorialQuestID = -1;

				SeqMap._currentMapType = SeqMap.MapType.Town;
				SeqMap._currentWorldID = 1;
				SeqMap._currentAreaID = 1;
				SeqMap._currentTownID = 1;

			}break;
			
		// Every other step, including None and Max, starts in town 1 of world 1.
		default:
			{
				_tutorialQuestID = -1;

				SeqMap._currentMapType = SeqMap.MapType.Town;
				SeqMap._currentWorldID = 1;
				SeqMap._currentAreaID = 1;
				SeqMap._currentTownID = 1;
			}break;
		}

		if (changeSequence)
		{
			// Quest steps need a server quest entry before any scene change, so the callback picks
			// the sequence: Event when the quest opens with a drama, Battle otherwise.
			if (_tutorialStep == TutorialStep.TutorialQuest_1 ||
				_tutorialStep == TutorialStep.TutorialQuest_2)
			{
				// チュートリアルクエスト
				DataManager.battle.selectedHelper = null;
				SequenceManager.ShowProgressIcon(true);			
				DataManager.accessor.questEntry(delegate(DP_RESULT result) {
				
					SequenceManager.ShowProgressIcon(false);
					// Any result other than OK throws "ReturnToTitle" from the callback, so no
					// flags or sequence change follow.
					if (result != DP_RESULT.OK)
						throw new System.Exception("ReturnToTitle");

					PanelTown._setQuestEffect = true;
					PanelAreaMap._setRouteOpenEffect = true;

					// The server response updates player data, so the step is re-read instead of
					// assumed.
					_tutorialStep = (TutorialStep) DataManager.user.player.tutorial;

					if (DataManager.battle.hasDrama)
					{
						SeqEvent.SetDramaInfo(
							DataManager.battle.drama.dramaID, 
							DataManager.battle.drama.chapter, 
							false, 
							DataManager.battle.drama
							);
					
						SequenceManager.ChangeSequence("Event", TransitionType.FadeWait);
					}
					else
					{
						SequenceManager.ChangeSequence("Battle");
					}
				
				}, QuestType.Main, _tutorialQuestID, -1, 0);
			}
			else
			{
				nextSequence = GetTutorialSeqName(_tutorialStep);
				SequenceManager.ChangeSequence(nextSequence);
			}
		}

		return nextSequence;
	}

	/// <summary>
	/// Resets saved map and party choices and sets each area's LastFrom and LastTo to -1. For each
	/// place, a gacha value of 1 sets FirstTimeGachaFlg_1 to 1, and values above 1 set their own
	/// flag to 0; null area or place lists are skipped.
	/// </summary>
	public static void InitPlayerPrefs()
	{
		PlayerPrefs.SetInt("WorldId", 1);
		PlayerPrefs.SetInt("BattlePartyIdx", 0);		
		daAreaInfo[] areaInfos = DataManager.map.getAreas();
		if(areaInfos != null)
		{
			for(int areaIdx = 0; areaIdx < areaInfos.Length; areaIdx++)
			{
				PlayerPrefs.SetInt("LastFrom" + areaInfos[areaIdx].areaId, -1);
				PlayerPrefs.SetInt("LastTo" + areaInfos[areaIdx].areaId, -1);			
				System.Collections.Generic.List<daPlaceInfo> placeInfos = areaInfos[areaIdx].places;
				if(placeInfos != null)
				{
					for(int i = 0; i < placeInfos.Count; i++)
					{
						if(placeInfos[i].gacha == 1)
						{
							PlayerPrefs.SetInt("FirstTimeGachaFlg_1", 1);
						}
						if(placeInfos[i].gacha > 1)
						{
							PlayerPrefs.SetInt("FirstTimeGachaFlg_" + placeInfos[i].gacha, 0);
						}
					}
				}
			}
		}
	}

	// チュートリアル中か。
	public static bool IsTutorial()
	{
		// Reads the server-side step, not _tutorialStep. Steps 0 through DirectToPresent (18)
		// count as tutorial, so None (-1) and Max (19) or higher do not.
		if (DataManager.user == null || DataManager.user.player == null) {
			return false;
		}
		int tstep = DataManager.user.player.tutorial;
		if (tstep < 0 || tstep > (int) TutorialStep.DirectToPresent)
			return false;

		return true;
	}

	// 戦闘チュートリアル中か。
	public static bool IsTutorialBattle()
	{
		// Uses the local step. RouteBattle_1 and the two MainQuest_1 steps count as tutorial
		// battles only outside the Battle scene, while every other active step counts everywhere.
		if (_tutorialStep == TutorialStep.None || _tutorialStep == TutorialStep.Max)
			return false;

		if (_tutorialStep == TutorialStep.RouteBattle_1 ||
			_tutorialStep == TutorialStep.MainQuest_1_1 ||
			_tutorialStep == TutorialStep.MainQuest_1_2) {
			var name = Application.loadedLevelName;
			if (name == "Battle") {
				return false;
			}
		}

		return true;
	}

	// 次のチュートリアルに進める。
	public static string NextTutorialSequence(bool changeSequence)
	{
		// The target is the next enum value; for example, from DirectToPresent (18) goStep is Max
		// (19), which GetTutorialSeqName maps to Map.
		int currentStep = (int) _tutorialStep;
		TutorialStep goStep = (TutorialStep)(currentStep + 1);
		string nextSeq = GetTutorialSeqName(goStep);

		// Quest steps skip proceedTutorial because the questEntry response moves the step. The
		// callback switches sequence even when changeSequence is false.
		if (goStep == TutorialStep.TutorialQuest_1 || goStep == TutorialStep.TutorialQuest_2)
		{
			DataManager.battle.selectedHelper = null;
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.questEntry(delegate(DP_RESULT result) {
				SequenceManager.ShowProgressIcon(false);
				if (result != DP_RESULT.OK)
					throw new System.Exception("ReturnToTitle");

				PanelTown._setQuestEffect = true;
				PanelAreaMap._setRouteOpenEffect = true;

				_tutorialStep = (TutorialStep) DataManager.user.player.tutorial;

				// A step without a chapter leaves the current chapter as it is, unlike
				// StartTutorial, which falls back to 1.
				int drachapter = GetDramaChapter(_tutorialStep);
				if (drachapter > 0)
					_tutorialDramaChapter = drachapter;

				if (DataManager.battle.hasDrama)
				{
					SeqEvent.SetDramaInfo(
						DataManager.battle.drama.dramaID,
						DataManager.battle.drama.chapter,
						false,
						DataManager.battle.drama
						);

					SequenceManager.ChangeSequence("Event", TransitionType.FadeWait);
				}
				else
				{
					SequenceManager.ChangeSequence("Battle");
				}

			}, QuestType.Main, _tutorialQuestID, -1, 0);

		}
		else 
		{
			// Arriving at RouteBattle_1 from the Event scene skips the server call and only
			// re-syncs from player data. The returned name is recomputed from that step, so it can
			// differ from goStep's.
			if (goStep == TutorialStep.RouteBattle_1 && Application.loadedLevelName == "Event")
			{
				_tutorialStep = (TutorialStep) DataManager.user.player.tutorial;
				nextSeq = GetTutorialSeqName(_tutorialStep);
				int chapterNo = GetDramaChapter(_tutorialStep);
				if (chapterNo > 0)
					_tutorialDramaChapter = chapterNo;

				if (changeSequence)
				{
					string curSeq = Application.loadedLevelName;
					if (curSeq != nextSeq)
						SequenceManager.ChangeSequence(nextSeq);
				}

				return nextSeq;
			}

			// Otherwise the server is asked to advance from the current step. The callback
			// re-reads the step and changes scene only if the loaded scene differs from the name
			// worked out from goStep.
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.proceedTutorial(delegate(DP_RESULT ret) {

				SequenceManager.ShowProgressIcon(false);

				_tutorialStep = (TutorialStep) DataManager.user.player.tutorial;
				int chapterNo = GetDramaChapter(_tutorialStep);
				if (chapterNo > 0)
					_tutorialDramaChapter = chapterNo;

				if (changeSequence)
				{
					string curSeq = Application.loadedLevelName;
					if (curSeq != nextSeq)
						SequenceManager.ChangeSequence(nextSeq);
				}

			}, (int)_tutorialStep);
		}

		// On server paths this returns before the callback runs, so callers get the expected
		// sequence, not a confirmed one.
		return nextSeq;
	}

	public static void UpdateTutorialStep()
	{
		_tutorialStep = (TutorialStep) DataManager.user.player.tutorial;
	}

	// チュートリアル進行状況を取得。
	public static TutorialStep GetCurrentTutorialStep()
	{
		return _tutorialStep;
	}

	// 次のシーケンス名を取得。
	public static string GetNextTutorialSequence()
	{
		int currentStep = (int) _tutorialStep;
		return GetTutorialSeqName((TutorialStep) (currentStep + 1));
	}

	public static string GetTutorialSeqName(TutorialStep step)
	{
		// Max and anything above it map to Map, and None maps to Intro; other values index the
		// table directly.
		if ((int) step >= (int) TutorialStep.Max)
			return "Map";

		if (step == TutorialStep.None)
			return "Intro";

		return _tutorialSeqName[(int) step];
	}

	// いまチュートリアルシーケンス中か
	public static bool IsTutorialSequence()
	{
		// Works in two stages. The first switch returns true only when certain steps are in their
		// expected scene, such as TutorialQuest_1 while Battle is loaded. Failing that, the second
		// switch decides by step alone, and only TownEvent_IntroToMainQuest, TownEvent_ChapterInfo
		// and DirectToPresent return true.
		if (!IsTutorial())
			return false;

		string currentSeq = Application.loadedLevelName;
		string lastSeq = SequenceManager.GetLastSequenceName();
		TutorialStep step = GetCurrentTutorialStep();
		switch (step)
		{
		case TutorialStep.TutorialQuest_1:
		case TutorialStep.TutorialQuest_2:
			// Battle to Eventで使われる。
			if (currentSeq == "Battle")
				return true;
			break;
			
		case TutorialStep.SelectRouteQuest:
			// 前クエスト結果を表示時に使われる
			if (currentSeq == "Reward")
				return true;
			break;

		case TutorialStep.FortuneTellerComment:
			// 酒場パート開始
			if (currentSeq == "Lottery")
				return true;
			break;

		case TutorialStep.TownEvent_HelperActive :
			if (currentSeq == "Map")
				return true;
			break;
		}

		switch (step)
		{
		case TutorialStep.RouteBattle_1:
		case TutorialStep.MainQuest_1_1:
		case TutorialStep.MainQuest_1_2:
		case TutorialStep.TownEvent_DirectToBar:
		case TutorialStep.MainQuest_2_1:
		case TutorialStep.TownEvnet_PartyInfo:
		case TutorialStep.MainQuest_2_2:
		case TutorialStep.IntroduceCompose:
			return false;
			
		case TutorialStep.TownEvent_IntroToMainQuest:
		case TutorialStep.TownEvent_ChapterInfo:
		case TutorialStep.DirectToPresent:
			return true;

		default:
			return false;
		}
	}

	public static string GetPartName(TutorialStep step)
	{
		// Relies on enum order: steps 0-2 are A, 3-4 are B, 5-12 (through FortuneTellerComment)
		// are C, and the rest are D. None (-1) falls in A and Max in D.
		if (step <= TutorialStep.IntroEnd)
			return "A";
		if (step <= TutorialStep.TutorialQuest_2)
			return "B";
		if (step <= TutorialStep.FortuneTellerComment)
			return "C";
		return "D";
	}

	// チュートリアルのPart名を返します
	public static string GetCurrentPartName()
	{
		TutorialStep step = GetCurrentTutorialStep();
		return GetPartName(step);
	}
	// チュートリアルの章を返します
	public static int GetCurrentChapterNo()
	{
		return _tutorialDramaChapter;
	}
	// チュートリアルの章を進める
	public static void NextChapter()
	{
		_tutorialDramaChapter++;
	}

	// チュートリアル終了
	public static void FinishTutorial()
	{
		EventTracker.TrackTutorialComplete();
	}

	// まるっとチュートリアルをスキップ する
	public static void SkipTutorial()
	{
		SequenceManager.ShowProgressIcon(true);
		// Chains three server calls: skip, then login, then a full data refresh. Only after the
		// last one does it hide the progress icon, switch to the world map and log the event.
		DataManager.accessor.skipTutorial( (DP_RESULT t) => 
		{
			SeqReward.ClearNewCardList();
			_tutorialSkipped = true;
			DataManager.accessor.startLogin((DP_RESULT login)=>{
			DataManager.accessor.updateAllData ((DP_RESULT res) => {
				SeqMap._currentMapType = SeqMap.MapType.World;
				SequenceManager.ShowProgressIcon(false);

				SequenceManager.ChangeSequence("Map", TransitionType.Fade);
				EventTracker.TrackEvent("New Tutorial", "Skip Entire Tutorial", 1);
			});
			}, false, true);
		});
	}

	// データクリア
	public static void ClearTutorialData()
	{
		// Restores the starting values. _tutorialSkipped is left alone here; StartTutorial clears
		// it.
		_tutorialDramaChapter = 1;
		_tutorialQuestID = 210001;
		_tutorialStep = TutorialStep.Max;
		_showTutorialEndMsg = false;
	}

	private static int GetDramaChapter(TutorialStep step)
	{

		// Gives a chapter number only to steps that start a drama. Every other step returns -1,
		// which callers read as "keep the current chapter", or as 1 in StartTutorial.
		switch (step)
		{
		case TutorialStep.UserNameEntry:
		case TutorialStep.SelectRouteQuest:
		case TutorialStep.RouteBattle_1:
		case TutorialStep.MainQuest_2_1:
			return 1;

		case TutorialStep.IntroEnd:
		case TutorialStep.TownEvent_IntroToMainQuest:
		case TutorialStep.TownEvnet_PartyInfo:
			return 2;

		case TutorialStep.MainQuest_1_1:
			return 3;

		case TutorialStep.TownEvent_ChapterInfo:
		case TutorialStep.MainQuest_2_2:
			return 4;

		case TutorialStep.MainQuest_1_2:
		case TutorialStep.TownEvent_HelperActive:
			return 5;

		case TutorialStep.TownEvent_DirectToBar:
			return 6;

		case TutorialStep.FortuneTellerComment:
		case TutorialStep.IntroduceCompose:
			return 8;

		case TutorialStep.DirectToPresent:
			return 11;

		default:
			return -1;
		}
	}
}
