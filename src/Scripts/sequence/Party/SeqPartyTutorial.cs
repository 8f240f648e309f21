/*
 * Runs the party-screen tutorial drama as a linear state machine. StartTutorial copies panel
 * references from SeqParty, loads the part D drama section for the current chapter, blocks touch,
 * disables both scroll lists and enters WaitLoad. Update moves from WaitLoad to
 * Tutorial_PartyList, then to Tutorial_CardSelect once the card list is in, then to Comment once
 * it is out. When the drama ends, it advances the chapter and sends ExitSeqParty with "Map" to
 * SeqParty's object. DisableInputExcept raises one item collider to z -20, and OnTapGUI restores
 * its recorded depth.
 */
using UnityEngine;
using System;

public class SeqPartyTutorial : MonoBehaviour {
	/// <summary>
	/// Values from DramaEnd upward are inactive, because Update returns on &gt;= DramaEnd.
	/// </summary>
	public enum TutorialSeqState {
		WaitLoad,
		Tutorial_PartyList, //partyListでのドラマ
		Tutorial_CardSelect, //カード一覧にいるよ
		Comment,
		DramaEnd,
		None,
		Max,
	};

	private enum TutorialCommand {
		Error = -1,
		HidePanel,
		ShowSubFrame,
		ShowExtraCard,
		Max,
	};
	
	private enum PointCommand {
		Error = -1,
		SubFrame,
		ExtraCard,
		Max,
	};

	/// <summary>
	/// The three panel fields below it are overwritten from this object in StartTutorial, so values
	/// set in the Inspector do not survive a start.
	/// </summary>
	public SeqParty _seqParty;
	public PanelPartyList _panelPartyList;
	public PanelCardList _panelCardList;
	public UIDraggablePanel _partyList;

	private PanelTutorialDialog _panelTutorial;
	private bool _isHolding;
	private string _holdCommand;
	private BoxCollider _activeCollider;
	private float _colliderDepth;
	private TutorialSeqState _state;
	void Awake () {
		_panelTutorial = null;
		_isHolding = false;
		_holdCommand = string.Empty;
		_activeCollider = null;
		_colliderDepth = 0.0f;
		_state = TutorialSeqState.None;
	}
	
	void Update () {
		if( _state >= TutorialSeqState.DramaEnd){
			return;
		}
		switch( _state){
		case TutorialSeqState.WaitLoad:
			// The event target is this gameObject; the party list phase follows directly.
			if( _panelTutorial.IsTextureReady()){
				_panelTutorial.StartEvent( this.gameObject);
				_state = TutorialSeqState.Tutorial_PartyList;
			}
			break;
		case TutorialSeqState.Tutorial_PartyList:
			// The card-select phase begins only after the drama asks to hold for "CardListIn" and
			// the card list reports that it is in.
			if( _isHolding && _holdCommand == "CardListIn"){
				if( _panelCardList.IsPanelIn()){
					_isHolding = false;
					_holdCommand = string.Empty;
					_state = TutorialSeqState.Tutorial_CardSelect;
					_panelTutorial.ResumeTutorialEvent();
				}
			}
			break;
		case TutorialSeqState.Tutorial_CardSelect:
			// The reverse condition: a "CardListOut" hold ends once the card list is no longer in.
			if( _isHolding && _holdCommand == "CardListOut"){
				if( !_panelCardList.IsPanelIn()){
					_isHolding = false;
					_holdCommand = string.Empty;
					_state = TutorialSeqState.Comment;
					_panelTutorial.ResumeTutorialEvent();
				}
			}
			break;
		case TutorialSeqState.Comment:
			// The tutorial ends only from the Comment state; the chapter advances before the party
			// sequence is exited to the map.
			if( _panelTutorial.IsEnd()){
				_state = TutorialSeqState.DramaEnd;
				TutorialManager.NextChapter();
				//パーティ終了しちゃおう。
				_seqParty.gameObject.SendMessage("ExitSeqParty", "Map");
			}
			break;
		default:
			break;
		}
	}
	
	public void StartTutorial(){
		// SeqParty's panels must be set before this call; _partyList is the party list's drag
		// panel that ShowSubFrame scrolls.
		_panelPartyList = _seqParty._panelPartyList; _panelCardList = _seqParty._panelCardList; _partyList = _panelPartyList._dragPanel;	// the scene's hand-over
		if (_panelTutorial == null) {
			GameObject obj = NGUITools.AddChild (this.gameObject, Resources.Load ("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject);
			_panelTutorial = obj.GetComponent<PanelTutorialDialog> ();
		}

		string pathName = string.Empty;
		// Always the part D drama; Japanese and English share a file, French has its own, and any
		// other language leaves the path empty.
		if( Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH) {
			pathName = "Data/Drama/main0-Dv01";
		} else if( Text.Language == Language.FRENCH) {
			pathName = "Data/Drama/main0-Dv01_FR";
		}
		TextAsset dramaTxt = Resources.Load (pathName) as TextAsset;
		int chapterNo = TutorialManager.GetCurrentChapterNo ();
		_panelTutorial.LoadDramaData (dramaTxt.text, chapterNo.ToString() );
		
		_panelTutorial.EnableTouchBlock( true);

		//タップ禁止
		_panelPartyList.DisableScrollList( true);
		// Scrolling stays disabled on both lists after this; nothing in this class enables it
		// again.
		_panelCardList.DisableScrollList( true);
		
		_state = TutorialSeqState.WaitLoad;
	}

	private void SequenceCommand(object param) {
		string command = (string)param;
		TutorialCommand commandType;
		try{
			commandType = (TutorialCommand)System.Enum.Parse( typeof(TutorialCommand), command);
		}catch( ArgumentException){
			commandType = TutorialCommand.Error;
		}
		switch( commandType){
		case TutorialCommand.HidePanel:
			_panelTutorial.HidePanel();
			break;
		case TutorialCommand.ShowSubFrame:
			// Scrolls the party list 500 units left to bring the sub frame into view.
			_partyList.MoveRelative( new Vector3( -500f, 0f, 0f));
			break;
		case TutorialCommand.ShowExtraCard:
			// Index 4 matches the card item whose collider DisableInputExcept raises for
			// ExtraCard.
			_panelCardList.SetFocus( 4);
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Unlike the map tutorial, a tap here only hides the panel and restores the collider; it never
	/// resumes the drama.
	/// </summary>
	public void OnTapGUI(){
		if (_panelTutorial == null) {
			return;
		}
		_panelTutorial.HidePanel ();
		
		if( _activeCollider != null){
			Vector3 center = _activeCollider.center;
			center.z = _colliderDepth;
			_activeCollider.center = center;
		}
	}	
	
	/// <summary>
	/// Offsets are fixed panel values with no scale conversion; an unknown keyword points at (0,0).
	/// </summary>
	private void SetPointerIcon( string keyword){
		Vector2 offset = Vector2.zero;
		PointCommand pointType;
		try{
			pointType = (PointCommand)System.Enum.Parse( typeof(PointCommand), keyword);
		}catch( ArgumentException){
			pointType = PointCommand.Error;
		}
		switch( pointType){
		case PointCommand.SubFrame:
			offset.x = 70f;
			offset.y = 60f;
			break;
		case PointCommand.ExtraCard:
			offset.x = 40f;
			offset.y = 50f;
			break;
		default:
			break;
		}
		_panelTutorial.SetPointer( offset, false, false, false);
		return;
	}
	
	private void DisableInputExcept( string keyword){
		PointCommand pointType;
		try{
			pointType = (PointCommand)System.Enum.Parse( typeof(PointCommand), keyword);
		}catch( ArgumentException){
			pointType = PointCommand.Error;
		}
		
		// The previous record is cleared first, so an unknown keyword or a missing item leaves no
		// raised collider.
		_activeCollider = null;
		_colliderDepth = 0f;
		GameObject commandObj = null;
		switch( pointType){
		case PointCommand.SubFrame:
			// The first sub card item of the party list is the target for SubFrame.
			commandObj = _panelPartyList.GetSubCardItem( 0);
			if( commandObj == null){
				break;
			}
			_activeCollider = commandObj.GetComponent<BoxCollider>();
			break;
		case PointCommand.ExtraCard:
			commandObj = _panelCardList.GetCardItem( 4);
			if( commandObj == null){
				break;
			}
			_activeCollider = commandObj.GetComponent<BoxCollider>();
			break;
		default:
			break;
		}
		if( _activeCollider != null){
			Vector3 center = _activeCollider.center;
			_colliderDepth = center.z;
			// The original z is saved before it is moved to -20, so OnTapGUI can restore the exact
			// depth.
			center.z = -20f;
			_activeCollider.center = center;
		}
	}
	
	/// <summary>
	/// Update compares _holdCommand against "CardListIn" and "CardListOut"; other commands leave
	/// the state unchanged.
	/// </summary>
	private void HoldTutorialDrama( string cmd){
		_isHolding = true;
		_holdCommand = cmd;
	}
}
