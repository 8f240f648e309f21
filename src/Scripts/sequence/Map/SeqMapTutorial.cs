/*
 * Runs the map-screen tutorial drama as a per-frame state machine. StartTutorial picks a drama
 * text by part name and language, loads the current chapter's section into a PanelTutorialDialog
 * and enters WaitLoad. Update then starts the event once the dialog's textures are ready. After
 * that, each frame it checks whether the condition named by the current hold command has been met:
 * an area, town or map sequence state, a tutorial step, or a present icon existing. When it has,
 * Update clears the hold and resumes the drama. DisableInputExcept raises one target collider to z
 * -50 and records its old depth for OnTapGUI and DismissPointer to restore, and CheckStepEnd
 * advances TutorialManager once the drama ends, possibly chaining into another chapter section.
 */
using UnityEngine;
using System;

public class SeqMapTutorial : MonoBehaviour {
	/// <summary>
	/// Update treats every value from DramaEnd upward (DramaEnd, None, Max) as inactive through a
	/// &gt;= comparison, so any new active state must be declared before DramaEnd.
	/// </summary>
	public enum TutorialSeqState {
		WaitLoad,
		partC,
		partD,
		DramaEnd,
		None,
		Max,
	};

	/// <summary>
	/// SequenceCommand matches command strings against these member names with Enum.Parse; a string
	/// that does not parse becomes Error and nothing happens.
	/// </summary>
	private enum TutorialCommand {
		Error = -1,
		BringQuestList,
		BringMainMenu,
		HidePanel,
		DisableTouchBlock,
		ShowCommonDialog,
		Max,
	};

	/// <summary>
	/// Shared by SetPointerIcon and DisableInputExcept, which do not handle the same members:
	/// QuestStep and QuestBonus only get a pointer position, never a raised collider.
	/// </summary>
	private enum PointCommand {
		Error = -1,
		TargetIcon,
		LandmarkIcon,
		MainQuest,
		QuestStep,
		QuestBonus,
		BarButton,
		ExitButton,
		PartyMenu,
		ComposeMenu,
		PresentIcon,
		Max,
	};

	
	public UnityEngine.Transform _uiRoot = null;
	public SeqMap _seqMap = null;
	/// <summary>
	/// Static, so the value outlives this component; StartTutorial derives it from the tutorial
	/// step and the BringQuestList command forces it to true.
	/// </summary>
	public static bool _showQuestList = true;
	private PanelTutorialDialog _panelTutorial;
	/// <summary>
	/// "C" selects the part C drama and the partC state; any other value selects part D.
	/// </summary>
	private string _partName; 
	/// <summary>
	/// Kept after StartTutorial so CheckStepEnd can load a further chapter section from the same
	/// text.
	/// </summary>
	private TextAsset _curDramaTxt; 
	/// <summary>
	/// Set together with _holdCommand by HoldTutorialDrama; while true, Update or OnTapGUI decide
	/// when the drama may resume, and both fields are cleared together.
	/// </summary>
	private bool _isHolding;
	private string _holdCommand;
	/// <summary>
	/// The single collider that DisableInputExcept pulled forward; _colliderDepth holds its
	/// original center z so taps and DismissPointer can put it back.
	/// </summary>
	private BoxCollider _activeCollider;
	private float _colliderDepth;
	private TutorialSeqState _state;
	void Awake () {
		_panelTutorial = null;
		_partName = string.Empty;
		_curDramaTxt = null;
		_isHolding = false;
		_holdCommand = string.Empty;
		_activeCollider = null;
		_colliderDepth = 0.0f;
		// None keeps Update idle until StartTutorial sets WaitLoad.
		_state = TutorialSeqState.None;
	}

	void Update () {
		if( _state >= TutorialSeqState.DramaEnd){
			return;
		}
		switch( _state){
		case TutorialSeqState.WaitLoad:
			// StartEvent is given this gameObject as the event receiver; the part name chosen in
			// StartTutorial decides which hold rules run afterwards.
			if( _panelTutorial.IsTextureReady()){
				_panelTutorial.StartEvent( this.gameObject);
				if ( _partName == "C"){
					_state = TutorialSeqState.partC;
				}else{
					_state = TutorialSeqState.partD;
				}
			}
			break;
			
		case TutorialSeqState.partC:
			if( !_isHolding){ //今はHoldingしてない
				break;
			}
			
			//最初の部分はHoldしない
			if( _isHolding && _holdCommand == "UserInput"){ //UserInput待機中
				break; //最後のCommentのときはここに来ちゃってる。本当はHoldで止めることはしたくない
			}
			
			// Hold rules in part C depend on the chapter; a chapter number outside 1 to 6 matches
			// no branch and the hold is never released here.
			int chapterNo = TutorialManager.GetCurrentChapterNo();
			if( chapterNo == 1){
				//エリアマップが表示中で、Holding中でシナリオでの表示を待っていて、マップ表示が終わった
				if ( SeqMap._currentMapType == SeqMap.MapType.Area && _holdCommand == "LoadScene"){
					PanelAreaMap.AreaMapState state = _seqMap.GetAreaMapState();
					if( state == PanelAreaMap.AreaMapState.Update){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}
				// Released as soon as TutorialManager reports RouteBattle_1.
				if( _holdCommand == "TutorialStep"){
					TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
					if( step == TutorialManager.TutorialStep.RouteBattle_1){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}
			}else if ( chapterNo == 2){
				// Chapter 2 releases "OpenRouteEffect" on the area map and "OpenTownPanel" in
				// town, each when that panel reaches its Update state.
				if ( SeqMap._currentMapType == SeqMap.MapType.Area ){
					if(  _holdCommand == "OpenRouteEffect"){
						PanelAreaMap.AreaMapState state = _seqMap.GetAreaMapState();
						if( state == PanelAreaMap.AreaMapState.Update){
							_isHolding = false;
							_holdCommand = string.Empty;
							_panelTutorial.ResumeTutorialEvent();
						}
					}
				}else if ( SeqMap._currentMapType == SeqMap.MapType.Town ){
					if(  _holdCommand == "OpenTownPanel"){
						PanelTown.LandmarkState state = _seqMap.GetTownState();
						if( state == PanelTown.LandmarkState.Update){
							_isHolding = false;
							_holdCommand = string.Empty;
							_panelTutorial.ResumeTutorialEvent();
						}
					}
				}
			}else if ( chapterNo == 3 || chapterNo == 5){
				if( _holdCommand == "TutorialStep"){
					TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
					if( (chapterNo == 3 && step == TutorialManager.TutorialStep.MainQuest_1_1) || 
						(chapterNo == 5 && step == TutorialManager.TutorialStep.MainQuest_1_2)){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}
			} else if ( chapterNo == 4 || chapterNo == 6){
				if( _holdCommand == "OpenTownPanel"){
					PanelTown.LandmarkState state = _seqMap.GetTownState();
					if( state == PanelTown.LandmarkState.Update){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}
			}
			break;

		// Part D hold rules do not depend on the map type, except for TutorialStep, which also
		// reads the chapter.
		case TutorialSeqState.partD:
			if( !_isHolding){ //今はHoldingしてない
				break;
			}else{ //Holding中。ユーザの入力を待ってる
				if( _isHolding && _holdCommand == "UserInput"){ //UserInput待機中
					break;
				}
				if( _holdCommand == "OpenTownPanel"){
					PanelTown.LandmarkState state = _seqMap.GetTownState();
					if( state == PanelTown.LandmarkState.Update){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}else if( _holdCommand == "DismissTownPanel"){
					PanelTown.LandmarkState state = _seqMap.GetTownState();
					// Dismissal is detected by the town panel state reaching Max.
					if( state == PanelTown.LandmarkState.Max){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}else if( _holdCommand == "OpenHelperPanel"){
					SeqMap.MapSeqState mapSt = _seqMap.GetMapSeqState();
					if( mapSt == SeqMap.MapSeqState.SelectHelper){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}else if( _holdCommand == "LoadScene"){
					PanelAreaMap.AreaMapState state = _seqMap.GetAreaMapState();
					if( state == PanelAreaMap.AreaMapState.Update){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}else if( _holdCommand == "LoadWorld"){
					GameObject commandObj = _seqMap.GetPresentIcon();
					if( commandObj != null){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
					
				}else if( _holdCommand == "TutorialStep"){
					TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
					int curChapterNo = TutorialManager.GetCurrentChapterNo();
					// Resumes for any step later than MainQuest_2_1, or for MainQuest_2_2 when the
					// chapter is 4.
					if( ( step > TutorialManager.TutorialStep.MainQuest_2_1) ||
					    ( curChapterNo == 4 && step == TutorialManager.TutorialStep.MainQuest_2_2)){
						_isHolding = false;
						_holdCommand = string.Empty;
						_panelTutorial.ResumeTutorialEvent();
					}
				}
			}
			break;
			
		default:
			break;
		}
		// Skipped in WaitLoad because the drama has not started yet. CheckStepEnd may switch the
		// state back to WaitLoad to chain another chapter section.
		if( _state != TutorialSeqState.WaitLoad){
			CheckStepEnd();
		}
//<debug>
		if( Input.GetKeyDown(KeyCode.D)){
			int chapNo = TutorialManager.GetCurrentChapterNo();
		}
		if( Input.GetKeyDown(KeyCode.A)){
			PanelAreaMap.AreaMapState state = _seqMap.GetAreaMapState();
		}
	}
	
	//MapControlからSequenceの開始を指示
	public void StartTutorial(){
		// The panel is created once and reused by later calls until EndMapTutorial destroys it.
		if (_panelTutorial == null) {
			GameObject obj = NGUITools.AddChild (this.gameObject, Resources.Load ("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject);
			_panelTutorial = obj.GetComponent<PanelTutorialDialog> ();
		}
		_partName = TutorialManager.GetCurrentPartName ();
		int chapterNo = TutorialManager.GetCurrentChapterNo ();
		
		string drama = string.Empty;
		// Japanese and English share one drama file and French has its own; for any other language
		// the path stays empty.
		if( _partName == "C") {
			//event_main0-C
			if (Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH) {
				drama = "Data/Drama/main0-Cv01";
			} else if( Text.Language == Language.FRENCH) {
				drama = "Data/Drama/main0-Cv01_FR";
			}

		} else {
			//event_main0-D
			if( Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH) {
				drama = "Data/Drama/main0-Dv01";
			} else if( Text.Language == Language.FRENCH) {
				drama = "Data/Drama/main0-Dv01_FR";
			}
		}
		_curDramaTxt = Resources.Load (drama) as TextAsset;
		// The chapter number, as a string, selects which section of the drama text is played.
		_panelTutorial.LoadDramaData (_curDramaTxt.text, chapterNo.ToString() );

		// Touch is blocked from the start; only the DisableTouchBlock drama command lifts it.
		_panelTutorial.EnableTouchBlock( true);

		TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
		// The quest list is hidden for steps up to PlaceQuest_1 and for steps strictly between
		// RouteBattle_1 and PlaceQuest_2, and shown otherwise.
		if( step <= TutorialManager.TutorialStep.PlaceQuest_1 ||
		   ( step > TutorialManager.TutorialStep.RouteBattle_1 && step < TutorialManager.TutorialStep.PlaceQuest_2)){
			_showQuestList = false;
		}else{
			_showQuestList = true;
		}
		_state = TutorialSeqState.WaitLoad;
	}

	public TutorialSeqState GetTutorialState(){
		return _state;
	}

	/// <summary>
	/// Hides the pointer. With restoreCollider, it writes the saved depth back but keeps
	/// _activeCollider, so EnableCurrentCollider can raise the same collider again.
	/// </summary>
	public void DismissPointer( bool restoreCollider){
		_panelTutorial.HidePointer();
		if( restoreCollider && _activeCollider != null){
			Vector3 center = _activeCollider.center;
			center.z = _colliderDepth;
			_activeCollider.center = center;
		}
	}
	/// <summary>
	/// Raises the remembered collider to z -50 without touching _colliderDepth, so a later restore
	/// still uses the depth saved by DisableInputExcept. With setPointer, it re-shows the pointer
	/// at its current x and y.
	/// </summary>
	public void EnableCurrentCollider( bool setPointer){
		if( _activeCollider == null){
			return;
		}
		Vector3 center = _activeCollider.center;
		center.z = -50f;
		_activeCollider.center = center;
		if( setPointer){
			Vector3 offset = _panelTutorial.GetPointerLocalPosition();
			_panelTutorial.SetPointer( new Vector2( offset.x, offset.y));
		}
	}

	public void EndMapTutorial(){
		// None stops Update and makes OnTapGUI return after hiding the panel; clearing the
		// reference makes the next StartTutorial build a fresh panel.
		_state = TutorialSeqState.None;
		if (_panelTutorial != null) {
			_panelTutorial.gameObject.SetActive(false);
			NGUITools.Destroy(_panelTutorial.gameObject);
			_panelTutorial = null;
		}
	}
	
	public void OnTapGUI(){
		if (_panelTutorial == null) {
			return;
		}
		// Every tap hides the panel and lowers the raised collider again, even when the tutorial
		// is loading or already over.
		_panelTutorial.HidePanel ();

		if( _activeCollider != null){
			Vector3 center = _activeCollider.center;
			center.z = _colliderDepth;
			_activeCollider.center = center;
		}

		if( _state == TutorialSeqState.None || _state == TutorialSeqState.DramaEnd){ //もう終わってるよ
			return;
		}
		if( _state == TutorialSeqState.WaitLoad){ //Firstでパネルタップするの待ち
			return;
		}
		
		// Only a "UserInput" hold is resumed by a tap. The hold fields stay set unless
		// CheckStepEnd finds the drama ended, and Update ignores "UserInput" in the meantime.
		if( _isHolding && _holdCommand == "UserInput" ){
			_panelTutorial.ResumeTutorialEvent();
			CheckStepEnd();
		}
	}

	private void CheckStepEnd(){
		// When the drama ends, the chapter advances first, and the new step then decides whether
		// another section follows.
		if( _panelTutorial.IsEnd()){
			_state = TutorialSeqState.DramaEnd;
			TutorialManager.NextChapter();

			//PanelAreaMap、PanelTownにメッセージ出してるひとはチュートリアルが終わったタイミングで終わらせてあげる
			TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
			bool reload = true;
			// For these three town-event steps, the same drama text is played again from the new
			// chapter's section, and the state returns to WaitLoad instead of staying at DramaEnd.
			// For example, TownEvent_HelperActive in chapter 6 loads section "8".
			if( step == TutorialManager.TutorialStep.TownEvent_IntroToMainQuest ||
			   step == TutorialManager.TutorialStep.TownEvent_ChapterInfo ||
			   step == TutorialManager.TutorialStep.TownEvent_HelperActive ){
				reload = false;
				int chapterNo = TutorialManager.GetCurrentChapterNo();
				if( step == TutorialManager.TutorialStep.TownEvent_HelperActive && chapterNo == 6){
					chapterNo = 8;
				}
				_panelTutorial.LoadDramaData( _curDramaTxt.text, chapterNo.ToString() );
				_state = TutorialSeqState.WaitLoad;
			}else if( _isHolding && _holdCommand == "UserInput" ){ //UserInput待機中にNextされた
				_isHolding = false;
				_holdCommand = string.Empty;
				reload = false;
			}
			if( TutorialManager.IsTutorialSequence()){
				TutorialManager.NextTutorialSequence(reload); //最後まで終わってないとReloadしない
			}
		}
	}

	private void SequenceCommand(object param) {
		// The parameter is cast straight to string; unknown command names fall through to the
		// empty default case.
		string command = (string)param;
		TutorialCommand commandType;
		try{
			commandType = (TutorialCommand)System.Enum.Parse( typeof(TutorialCommand), command);
		}catch( ArgumentException){
			commandType = TutorialCommand.Error;
		}
		switch( commandType){
		case TutorialCommand.BringQuestList:
			// The flag is set before the list is brought in, so it already reads true while that
			// happens.
			_showQuestList = true;
			_seqMap.BringQuestListIn();
			
			break;
		case TutorialCommand.BringMainMenu:
			_seqMap.BringMainMenuIn();
			break;
		case TutorialCommand.HidePanel:
			_panelTutorial.HidePanel();
			break;
		case TutorialCommand.DisableTouchBlock:
			_panelTutorial.EnableTouchBlock( false);
			break;
		case TutorialCommand.ShowCommonDialog:
			CreateCommonDialog();
			break;
		default:
			break;
		}
	}
	
	private void SetPointerIcon( string keyword){
		Vector2 offset = Vector2.zero;
		// World positions are divided by the UI root's y scale to get UI units; for example, scale
		// 0.0025 gives a factor of 400, so a world x of 0.5 becomes 200.
		float scale = 1.0f / _uiRoot.localScale.y;
		PointCommand pointType;
		try{
			pointType = (PointCommand)System.Enum.Parse( typeof(PointCommand), keyword);
		}catch( ArgumentException){
			pointType = PointCommand.Error;
		}
		bool barPointer = false;
		bool exitPointer = false;
		switch( pointType){
		case PointCommand.TargetIcon:
			// If no target icon exists, the offset stays (0,0), and the pointer is still set there
			// below.
			GameObject commandObj1 = _seqMap.GetCurrentTargetIcon();
			if( commandObj1 == null){
				break;
			}
			Vector3 pos1 = commandObj1.transform.position;
			pos1 *= scale;
			// For a target icon at scaled (200, 100), the pointer goes to (160, 220).
			offset.x = pos1.x - 40f;
			offset.y = pos1.y + 120f;
			break;
		case PointCommand.LandmarkIcon:
			// Points at the landmark for the next main quest's place, or at place 1 when no next
			// main quest exists.
			QuestDigest nextQuest = DataManager.quest.nextMainQuest;
			int placeId = 1; //最初はきっとここに来る予定
			if( nextQuest != null){
				placeId = nextQuest.place_id;
			}
			GameObject commandObj2 = _seqMap.GetLandmarkIcon( placeId);
			if( commandObj2 == null){
				break;
			}
			Vector3 pos2 = commandObj2.transform.position;
			pos2 *= scale;
			offset.x = pos2.x - 30f;
			offset.y = pos2.y +  30f;
			break;
		case PointCommand.MainQuest:
			// Fixed panel-space offsets for the quest list entries and the bar button.
			offset.x = -51f;
			offset.y = 113f;
			break;
		case PointCommand.QuestStep:
			offset.x = 210f;
			offset.y = 112f;
			break;
		case PointCommand.QuestBonus:
			offset.x = 382f;
			offset.y = 99f;
			break;
		case PointCommand.BarButton:
			offset.x = -310f;
			offset.y = -13f;
			barPointer = true;
			break;
		case PointCommand.ExitButton:
			// Adding the parent's local position gives the button's position in the grandparent's
			// space, and that sum is the final offset.
			Vector3 pos3 = _seqMap._btnExit.transform.localPosition;
			pos3 += _seqMap._btnExit.transform.parent.localPosition;
			offset.x = 380f;
			offset.y = 267f;//暫定
			offset.x = pos3.x;
			offset.y = pos3.y;
			exitPointer = true;
			break;
		case PointCommand.PartyMenu:
			// Menu pointers sit 30 units above the button position reported by SeqMap.
			Vector3 pos4 = _seqMap.GetMenuBtnPos( PanelMainMenu.MainMenuType.Party);
			offset.x = pos4.x;
			offset.y = pos4.y + 30f;
			break;
		case PointCommand.ComposeMenu:
			Vector3 pos5 = _seqMap.GetMenuBtnPos( PanelMainMenu.MainMenuType.Compose);
			offset.x = pos5.x;
			offset.y = pos5.y + 30f;
			break;
		case PointCommand.PresentIcon:
			offset.x = -190f;
			offset.y = -200f;
			// Same local-plus-parent sum as the exit button, shifted 50 left and 50 up.
			Vector3 pos6 = _seqMap.GetPresentIcon().transform.localPosition;
			pos6 += _seqMap.GetPresentIcon().transform.parent.localPosition;
			offset.x = pos6.x - 50f;
			offset.y = pos6.y + 50f;
			break;
		default:
			break;
		}
		// The bar and exit flags are true only for their own keyword.
		_panelTutorial.SetPointer( offset, barPointer, exitPointer, false);
		return;
	}
	
	private void DisableInputExcept( string keyword){
		PointCommand pointType;
		try{
			pointType = (PointCommand)System.Enum.Parse( typeof(PointCommand), keyword);
		}catch( ArgumentException){
			pointType = PointCommand.Error;
		}
		
		// The previous record is reset before the lookup, so an unknown keyword or a missing
		// object leaves no active collider.
		_activeCollider = null;
		_colliderDepth = 0f;
		GameObject commandObj = null;
		switch( pointType){
		case PointCommand.TargetIcon:
			commandObj = _seqMap.GetCurrentTargetIcon();
			if( commandObj == null){
				break;
			}
			// Includes inactive children; the first BoxCollider found is taken.
			BoxCollider[] colli1 = commandObj.transform.GetComponentsInChildren<BoxCollider>(true);
			if( colli1 != null){
				_activeCollider = colli1[0];
			}
			break;
		case PointCommand.LandmarkIcon:
			QuestDigest nextQuest = DataManager.quest.nextMainQuest;
			int placeId = 1; //最初はきっとここに来る予定
			if( nextQuest != null){
				placeId = nextQuest.place_id;
			}
			commandObj = _seqMap.GetLandmarkIcon( placeId);
			if( commandObj == null){
				break;
			}
			BoxCollider[] colli2 = commandObj.transform.GetComponentsInChildren<BoxCollider>(true);
			if( colli2 != null){
				_activeCollider = colli2[0];
			}
			break;
		case PointCommand.MainQuest:
			commandObj = _seqMap.GetMainQuestItem();
			if( commandObj == null){
				break;
			}
			QuestListItem item = commandObj.GetComponent<QuestListItem>();
			if( item != null){
				// Quest list entries supply their own button collider instead of one found on the
				// object.
				_activeCollider = item.GetBtnCollider();
			}else{
				_activeCollider = null;
			}
			break;
		case PointCommand.BarButton:
			commandObj = _seqMap.GetBarButton();
			if( commandObj == null){
				break;
			}
			_activeCollider = commandObj.GetComponent<BoxCollider>();
			UIButton button1 = commandObj.GetComponent<UIButton>(); //一時的に押せるように
			// The button is enabled here so the pointed target can be pressed during the tutorial.
			button1.isEnabled = true;
			break;
		case PointCommand.ExitButton:
			commandObj = _seqMap.GetExitButton();
			_activeCollider = commandObj.GetComponent<BoxCollider>();
			UIButton button2 = commandObj.GetComponent<UIButton>(); //一時的に押せるように
			button2.isEnabled = true;
			break;
		case PointCommand.PartyMenu:
			commandObj = _seqMap.GetMenuBtnObj( PanelMainMenu.MainMenuType.Party);
			_activeCollider = commandObj.GetComponent<BoxCollider>();
			UIButton button3 = commandObj.GetComponent<UIButton>(); //一時的に押せるように
			button3.isEnabled = true;
			break;
		case PointCommand.ComposeMenu:
			commandObj = _seqMap.GetMenuBtnObj( PanelMainMenu.MainMenuType.Compose);
			_activeCollider = commandObj.GetComponent<BoxCollider>();
			UIButton button4 = commandObj.GetComponent<UIButton>(); //一時的に押せるように
			button4.isEnabled = true;
			break;
		case PointCommand.PresentIcon:
			commandObj = _seqMap.GetPresentIcon();
			_activeCollider = commandObj.GetComponent<BoxCollider>();
			// For the present icon, only the collider is raised; no UIButton is enabled.
			break;
		default:
			break;
		}
		// The original z is saved before it is overwritten, so the restore brings back the real
		// depth; a center z of 0 is saved as 0 and then set to -50.
		if( _activeCollider != null){
			Vector3 center = _activeCollider.center;
			_colliderDepth = center.z;
			center.z = -50f;
			_activeCollider.center = center;
		}
	}
	
	/// <summary>
	/// Pauses handling until the condition named by cmd is seen by Update, or by a tap for
	/// "UserInput".
	/// </summary>
	private void HoldTutorialDrama( string cmd){
		_isHolding = true;
		_holdCommand = cmd;
	}
	
	private void CreateCommonDialog(){
		GameObject obj = NGUITools.AddChild( this.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject );
		PanelCommonDialog dialog = obj.GetComponent<PanelCommonDialog>();
		string mess = Text.Get( "SeqMapTutorial_1186");
		// The callback plays the confirm sound, closes the dialog, sets TutorialManager's
		// end-message flag and resumes the drama.
		dialog.SetCommonDialog( (ret) => {
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL");
			// Unity's overloaded == reports a destroyed component as null, so a callback that
			// arrives after this component is gone does nothing.
			if( this == null){
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			dialog.Dismiss(true);
			dialog = null;
			TutorialManager._showTutorialEndMsg = true;
			_panelTutorial.ResumeTutorialEvent();
		}, PanelCommonDialog.TitleType.None, string.Empty, mess, true, false);
		dialog.SetOKButtonTxt( Text.Get("U_Panel_Common_17"));
	}
}
