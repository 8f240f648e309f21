/*
 * Coordinates scene changes and the shared loading overlay through static state. The static
 * constructor creates one persistent LoadingTransition object that the other members drive, and
 * turns on the gyroscope when the device has one. ChangeSequence stores the target scene, then
 * either loads at once or plays a transition whose callback marks the load as not yet started.
 * IsFinishTransition starts that load when next called and reports when it is done. When a
 * transition is shown, the blank transition scene is loaded first and the target second, with
 * asset bundles released before the first load. The remaining members pass progress, connecting
 * and touch-prompt requests on to the overlay and keep the blocking and Android-back flags.
 */
using System;
using UnityEngine;

public static class SequenceManager
{
	/// <summary>
	/// Created once in the static constructor; most members call it without a null check, and only
	/// EnableInput checks it.
	/// </summary>
	private static LoadingTransition _loadingTransition = null;
	/// <summary>
	/// Latest LoadLevelAsync operation, for either the blank transition scene or the target;
	/// ChangeSequence rejects new changes while it is unfinished.
	/// </summary>
	private static AsyncOperation _asyncOpp = null;

	/// <summary>
	/// Cleared when a transition starts and set by FinishTransition; for FadeWait,
	/// IsFinishTransition reports this flag instead of load progress.
	/// </summary>
	private static bool _transitionFlag;

	private static string _lastSeqName = string.Empty;
	/// <summary>
	/// Pending target scene. Non-empty means a change is under way; it is cleared only when the
	/// target's own load starts.
	/// </summary>
	private static string _nextSeqName = string.Empty;
	/// <summary>
	/// Scene to go to after the AtlasReplacer scene, read back through GetAfterAltasSeqName.
	/// </summary>
	private static string _seqtochange = string.Empty;

	/// <summary>
	/// While _onBlock is set, requests for the non-blocking icon only update _onNonBlock; the
	/// stored value is applied when the blocking icon is hidden.
	/// </summary>
	private static bool _onNonBlock = false;
	private static bool _onBlock = false;
	private static bool _androidBackFlag = false;

	private static string _blankTransitionScene = "BlankTransition";
	/// <summary>
	/// True while the blank transition scene is loading; IsFinishTransition starts the real target
	/// once that load is done.
	/// </summary>
	private static bool _loadingBlankTransitionScene = false;
	
	/// <summary>
	/// False means IsFinishTransition starts the load on its next call; the transition callback
	/// sets it back to false.
	/// </summary>
	private static bool _onLoadNextLevel = false;

	static SequenceManager() {
		_asyncOpp = null;
		_lastSeqName = string.Empty;
		_nextSeqName = string.Empty;

		_onBlock = false;
		_onNonBlock = false;

		// The overlay object is kept across scene loads, so this one instance serves every scene.
		GameObject loadingTransition = GameObject.Instantiate( Resources.Load( "2D/Prefab/Common/LoadingTransition" ) ) as GameObject;
		loadingTransition.name = "LoadingTransition";
		GameObject.DontDestroyOnLoad( loadingTransition );

		_loadingTransition = loadingTransition.GetComponent<LoadingTransition>();


		if (SystemInfo.supportsGyroscope) {
			Input.gyro.enabled = true;
			Input.gyro.updateInterval = 0.03f;
		}
	}

	public static string GetAfterAltasSeqName( ) {
		return _seqtochange;
	}

	public static void ChangeSequence( string seqName ) {
		ChangeSequence( seqName, TransitionType.Fade );
	}

	public static void ChangeAtlasSequence( string seqName, TransitionType type ) {
		_seqtochange = seqName;
		ChangeSequence( "AtlasReplacer", TransitionType.Fade);
	}

	public static void ChangeSequence( string seqName, TransitionType type )
	{
		if( seqName.Length == 0 ) {
			return ;
		}

		if( _nextSeqName.Length > 0 ) {
			return ;
		}

		// A null or finished operation lets the change through; an unfinished one rejects it.
		if( ( _asyncOpp != null ) && (_asyncOpp.isDone == false ) ) {
			return ;
		}

		var sceneName = Application.loadedLevelName;
		// Leaving or entering ComposeResult keeps the earlier last-scene name, so
		// GetLastSequenceName never reports ComposeResult from such a change.
		if (seqName == "ComposeResult" || sceneName == "ComposeResult") {
		}
		else {
			_lastSeqName = sceneName;
		}


		_nextSeqName = seqName;

		// Map always uses FadeWait, so its transition counts as finished only after
		// FinishTransition is called.
		if (seqName == "Map") {
			type = TransitionType.FadeWait;
		}

		// expire chapter
		if (TutorialManager.IsTutorial()) {
			TutorialManager.UpdateTutorialStep();
		}


		// With no transition the overlay type is set to None first, so LoadNextLevelCore releases
		// bundles and loads the target directly.
		if( type == TransitionType.None ) {
			_loadingTransition.TransitionType = TransitionType.None;
			LoadNextLevelCore();
		} else {
			_loadingTransition.ShowLoading( true );
			_transitionFlag = false;
			// The callback does not load anything itself; it only marks the load as not started,
			// and IsFinishTransition performs it.
			_loadingTransition.ShowTransition( type,
			                                 () => { LoadNextLevel(); } );
		}
	}

	private static void LoadNextLevel()
	{
		_onLoadNextLevel = false;
	}

	/// <summary>
	/// Plays an overlay transition without loading a scene; with None the action runs at once on
	/// this call.
	/// </summary>
	public static void StartTransition( TransitionType type, Action act )
	{
		if( type == TransitionType.None ) {
			act();
		}
		else {
			_transitionFlag = false;
			_loadingTransition.ShowTransition( type, act );
		}
	}

	public static void FinishTransition()
	{
		_transitionFlag = true;
	}

	public static void EnableInput( bool enable ) {
		if( _loadingTransition != null ) {
			_loadingTransition.EnableInput( enable );
		}
	}

	public static void LoadNextLevelCore()
	{
		// With a visible transition the first call loads the blank scene, and a second call made
		// while the blank scene is loaded loads the target; with None the bundles are released and
		// the target is loaded in one step.
		if (_loadingTransition.TransitionType == TransitionType.None || Application.loadedLevelName == _blankTransitionScene) {
			if (_loadingTransition.TransitionType == TransitionType.None) {
				AssetBundleManager.Get().ReleaseAll(true);
			}

			_asyncOpp = Application.LoadLevelAsync( _nextSeqName );
			// Clearing the name here lets ChangeSequence accept the next change once this load
			// finishes.
			_nextSeqName = string.Empty;
		}
		else {
			_loadingBlankTransitionScene = true;
			AssetBundleManager.Get().ReleaseAll(true);

			_asyncOpp = Application.LoadLevelAsync( _blankTransitionScene );
		}
		AppInit.logMsg = string.Empty;

		_onLoadNextLevel = true;
	}


	public static bool IsFinishTransition( TransitionType type )
	{
		bool result = true;

		// An open system window holds the transition, and no load is started during that call.
		if( SystemWindow.isWindowExist ) {
			return false;
		}

		if( _onLoadNextLevel == false ) {
			LoadNextLevelCore();
		}

		// Example: a Fade from Title to Shop first loads BlankTransition; once that is done, this
		// calls LoadNextLevelCore again with BlankTransition as the loaded scene, which loads
		// Shop.
		if( _loadingBlankTransitionScene ) {
			if( _asyncOpp.isDone ) {
				_loadingBlankTransitionScene = false;
				LoadNextLevelCore() ;
			}
			result = false;
		}

		// This check runs last and replaces result, including the false set above: FadeWait
		// returns _transitionFlag, and the other types return the current operation's isDone.
		if( type == TransitionType.FadeWait ) {
			result = _transitionFlag;
		} else if(_asyncOpp != null ) {
			result = _asyncOpp.isDone;
		}

		return result;
	}

	public static LoadingTransition.TransitionState GetTransitionState()
	{
		return _loadingTransition.GetTransitionState();
	}

	public static string GetLastSequenceName()
	{
		return _lastSeqName;
	}

	public static bool IsTutorial() {
		return TutorialManager.IsTutorial( );
	}

	[Obsolete("SequenceManager.IgnoreTutorial() is obsolete. Use TutorialManager.IsTutorialSequence()")]
	public static bool IgnoreTutorial() {
		return TutorialManager._tutorialQuestID <= 0;
	}

	[Obsolete("SequenceManager.GetCurrentTutorialDrama() is obsolete. Use TutorialManager.GetCurrentPartName() and TutorialManager.GetCurrentChapterNo()")]
	public static int GetCurrentTutorialDrama() {
		return 1;
	}

	[Obsolete("SequenceManager.GetCurrentTutorialStep() is obsolete. Use TutorialManager.GetCurrentTutorialStep()")]
	public static int GetCurrentTutorialStep() {
		return 1;
	}
	
	
    public static void ShowLoadingIcon( bool show ) { _loadingTransition.ShowLoading( show ); }
	public static void ShowProgressIconWhileConnecting(bool show) { _loadingTransition.ShowConnectingIcon(show); }
	/// <summary>
	/// Hiding the blocking icon redraws the connecting icon from _onNonBlock with false as the
	/// second argument, so a non-blocking request still active keeps it visible; the idle timer is
	/// avoided while shown.
	/// </summary>
	public static void ShowProgressIcon( bool show ) {
		_onBlock = show;
		if (!show) {
			_loadingTransition.ShowConnecting(_onNonBlock, false);
		}
		else {
			_loadingTransition.ShowConnecting(show, true);
		}
		NativePlugin.AvoidIdleTimer(show);
	}
	public static void ShowProgressIconNonBlock( bool show )
	{
		_onNonBlock = show;
		if (!_onBlock) {
			_loadingTransition.ShowConnecting(show, false );
		}
	}
	public static void ShowOSProgressIcon(bool show) {
		if (show) {
			Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
			Handheld.StartActivityIndicator();
		}
		else {
			Handheld.StopActivityIndicator();
		}
	}
	public static void SetProgressText( LoadingTransition.ProgressTxtType type ) { _loadingTransition.SetProgressText( type ); }

	/// <summary>
	/// An open system window also counts as blocking.
	/// </summary>
	public static bool GetBlockFlag() {
		if( SystemWindow.isWindowExist ) {
			return true;
		}
		return _onBlock;
	}
	public static void ShowTouchPlease( bool show ) { _loadingTransition.ShowTouchPlease( show ); }
	public static void SetErrorWindow( Action<bool> callback, string message, string okMsg, string cancelMsg = null ) {
		SystemWindow.SetErrorWindow(callback, message, okMsg, cancelMsg);
	}

	public static void HideDebugLabels( bool hide ) { _loadingTransition.HideDebugLabels( hide ); }

	public static bool IsAndroidBack() { return _androidBackFlag; }
	public static void SetAndroidBack( bool flag ) { _androidBackFlag = flag; }

	public static void FelloplayConnect() {
		FelloplayWrapper.Connect();
	}
}
