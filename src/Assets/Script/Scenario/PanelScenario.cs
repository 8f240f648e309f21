/*
 * Hosts the scenario book screen. It loads one panel per ScenarioType on demand and swaps them
 * with a page-flip and fade sequence run through PanelBook. It also plays the quest-clear and
 * completion animations and hands off to the drama viewer and the character info screen. Public
 * calls such as ChangeScenario, StartClearEffect and the PlayDrama methods set _effectState, and
 * Update advances that state each frame by polling PanelBook, the current panel and Animation
 * components until it reaches Done. InitScenario or SetQuestClearEffect must run first, because
 * they supply the SeqOption and PanelBook the rest relies on.
 */
using UnityEngine;

public class PanelScenario : MonoBehaviour 
{
	enum EffectState
	{
		PageFadeIn,
		FlipPage,
		PageFadeOut,
		Menu_Current,
		Effect_Clear,
		Menu_Next,
		Effect_Complete,
		PlayingDrama,
		Done,
		Max,
	}

	// Prefabs
	public GameObject _nullScenariosPanels = null;
	public GameObject _nullEventPlayer = null;
	public GameObject _nullCharaInfoPanel = null;
	public GameObject _nullClearEffect = null;

	public GameObject _nullLeftCategory = null;
	public UISprite _categoryType = null;
	public UILabel _titleTxt = null;

	public enum ScenarioType
	{
		MainStory,
		SideStory,
		Chronicle,
		Campaign,
		Character,
		Event,
		Collaboration,
		Free,
		Max,
	}

	Camera _uiCamera = null;
	SeqOption _seqOption = null;
	PanelBook _panelBook = null;

	/// <summary>
	/// Indexed by (int)ScenarioType; a slot stays null until SetScenarioPanel first loads that
	/// type's prefab, and loaded panels are kept and reused.
	/// </summary>
	PanelScenarioBase[] _scenarioPanels = null;
	ScenarioType _type	 = ScenarioType.Max;
	/// <summary>
	/// The type shown before the latest ChangeScenario, so Update can tell a page change within one
	/// panel from a switch to another panel; Max means there was none.
	/// </summary>
	ScenarioType _lastType	= ScenarioType.Max;
	/// <summary>
	/// Prefab names under 2D/Prefab/Scenario/, in the same order as ScenarioType, so (int)_type
	/// selects the entry.
	/// </summary>
	readonly string[] _prefabName = new string[]
	{
		"PanelMainStory" , 
		"PanelSideStory" ,
		"PanelChronicle" ,
		"PanelCampaign" , 
		"PanelCharacter" , 
		"PanelEventQuest" ,
		"PanelCollaborationQuest" , 
		"PanelFreeQuest" ,
	};

	PanelDrama _dramaPanel = null;
	CharaInfo _panelCharaInfo = null;

	/// <summary>
	/// Max means no sequence has started and Done means the last one finished; IsEffectPlaying
	/// returns false for both.
	/// </summary>
	EffectState _effectState = EffectState.Max;
	GameObject _clearEffect = null;
	Animation _clearEffectAnim = null;
	GameObject _compEffect = null;
	Animation _compEffectAnim = null;

	/// <summary>
	/// Whether SetCategory left the category block visible, so HideLeftPages(false) brings it back
	/// only when it was shown.
	/// </summary>
	bool _showCategory = false;

	/// <summary>
	/// Seconds still to wait after the completion animation stops; SetCompleteEffect sets it to 1.
	/// </summary>
	float _counter = 0.0f;

	void Awake() 
	{
		gameObject.SetActive( false );
		_nullClearEffect.SetActive (false);

		_uiCamera = null;
		_seqOption = null;
		_panelBook = null;

		_scenarioPanels = new PanelScenarioBase[8];
		for (int i = 0; i < _scenarioPanels.Length; ++i) 
		{
			_scenarioPanels[i] = null;
		}
		_type = ScenarioType.Max;
		_lastType = ScenarioType.Max;

		_dramaPanel = null;
		_panelCharaInfo = null;
		_clearEffect = null;
		_clearEffectAnim = null;
		_compEffect = null;
		_compEffectAnim = null;

		_showCategory = false;

		_counter = 0.0f;
	}

	void Update()
	{
		switch( _effectState )
		{
		case EffectState.FlipPage:
			{
				PanelPageEffect.PageSide side = _panelBook.GetCurrentPageFlipSide();

				if( _panelBook.IsFadeDone( side ) == true && _panelBook.IsFlipDone() == true )
				{
					// The same type means only the page content changes; otherwise the previous
					// panel is dismissed and the new one is loaded or brought in.
					if( _lastType == _type )
					{
						_scenarioPanels[ (int)_type ].SetScenarioPage();
					}
					else
					{
						if( _lastType != ScenarioType.Max )
						{
							_scenarioPanels[ (int)_lastType ].Dismiss();
						}
						SetScenarioPanel();
					}

					// The swap waits until both the fade and the flip report done; the fade out
					// started here is then awaited in the PageFadeOut state.
					_panelBook.StartPageFadeOut( 0.3f , 0.0f , 0.0f );
					_effectState = EffectState.PageFadeOut;
				}
			}
			break;

		case EffectState.PageFadeOut:
			{
				PanelPageEffect.PageSide side = _panelBook.GetCurrentPageFlipSide();
				if( _panelBook.IsFadeDone( side ) == true )
				{
					_seqOption.EnableBackButton( true );
					_effectState = EffectState.Done;
				}
			}
			break;

		case EffectState.Menu_Current:
			{
				// The panel's current-entry effect from StartClearEffect must finish before the
				// clear logo appears.
				if( _scenarioPanels[ (int)_type ].IsEffectDone() == true )
				{
					_clearEffect.SetActive( true );
					_effectState = EffectState.Effect_Clear;
				}
			}
			break;

		case EffectState.Effect_Clear:
			{
				if( _clearEffectAnim != null && _clearEffectAnim.isPlaying == false )
				{
					_clearEffect.SetActive( false );
					
					// True means the panel started a follow-up effect, which Menu_Next waits for;
					// false turns the book white and plays the completion effect instead. The base
					// class default is true.
					bool effectPlayed = _scenarioPanels[ (int)_type ].SetNextEffect();
					if( effectPlayed == true )
					{
						_effectState = EffectState.Menu_Next;
					}
					else
					{
						SetPageType( true );
						SetCompleteEffect();
						_effectState = EffectState.Effect_Complete;
					}
				}
			}
			break;

		case EffectState.Menu_Next:
			{
				if( _scenarioPanels[ (int)_type ].IsEffectDone() == true )
				{
					_effectState = EffectState.Done;
					ExitSequence();
				}
			}
			break;

		case EffectState.Effect_Complete:
			{
				if( _compEffectAnim != null && _compEffectAnim.isPlaying == false )
				{
					// The countdown starts only once the animation has stopped, and break leaves
					// the switch, so the exit waits about one more second after the animation
					// ends.
					if (_counter > 0.0f)
					{
						_counter -= Time.deltaTime;
						break;
					}
					
					_compEffect.SetActive( false );
					_effectState = EffectState.Done;
					ExitSequence();
				}
			}
			break;

		case EffectState.PlayingDrama:
			{
				if( _dramaPanel != null && _dramaPanel.IsDramaDone() == true )
				{
					// Setting Done before starting the transition keeps later frames from starting
					// it again while the fade runs.
					_effectState = EffectState.Done;
					SequenceManager.StartTransition( TransitionType.Fade , delegate()
					                                {
						SoundManager.GetBgmPlayer().Play( "BGM_MENU" );
						
						// Restores whichever view PlayDrama hid: the character info screen for the
						// Character type when it exists, otherwise the scenario panels and back
						// button.
						if( _type == ScenarioType.Character && _panelCharaInfo != null )
						{
							_panelCharaInfo.Hide( false );
							_seqOption.SetSideCover( true );
						}
						else
						{
							_nullScenariosPanels.SetActive( true );
							_seqOption.HideBackButton( false );
							_seqOption.EnableBackButton( true );
						}
						
						_dramaPanel.ExitEvent();
						_dramaPanel.gameObject.SetActive( false );


					} );
				}
			}
			break;
		}
	}

	/// <summary>
	/// Activates the screen, stores the camera, SeqOption and PanelBook used later, and brings in
	/// the panel for type with no flip effect; _effectState returns to Max.
	/// </summary>
	public void InitScenario( Camera uiCam , SeqOption seqOption , PanelBook panelBook , ScenarioType type )
	{

		gameObject.SetActive( true );

		_uiCamera = uiCam;
		_seqOption = seqOption;
		_panelBook = panelBook;

		gameObject.SetActive( true );

		_type = type;
		SetScenarioPanel();

		_effectState = EffectState.Max;

	}

	/// <summary>
	/// Prepares the clear sequence without starting it. It loads the clear logo, takes its first
	/// Animation (inactive children included) and keeps the logo hidden, then shows the panel with
	/// its scroll bar and left pages hidden. StartClearEffect begins the playback.
	/// </summary>
	public void SetQuestClearEffect( ScenarioType type , SeqOption seqOption , PanelBook panelBook )
	{
		_seqOption = seqOption;
		_panelBook = panelBook;
		
		gameObject.SetActive( true );
		_nullClearEffect.SetActive (true);
		_clearEffect = NGUITools.AddChild (_nullClearEffect , Resources.Load ("2D/Prefab/Common/Clear_Logo") as GameObject );
		Animation[] anim = _clearEffect.GetComponentsInChildren<Animation> (true);
		_clearEffectAnim = anim [0];
		_clearEffect.SetActive( false );
		
		_type = type;
		SetScenarioPanel();
		_scenarioPanels[ (int)_type ].HideScrollBar();
		_scenarioPanels[ (int)_type ].HideLeftPages( true );

        _effectState = EffectState.Max;
    }

	public void StartClearEffect()
	{
		_scenarioPanels[ (int)_type ].HideLeftPages( false );
		// Update's Menu_Current state waits for this effect before showing the clear logo.
		_scenarioPanels[ (int)_type ].SetCurrentEffect();
		
		_effectState = EffectState.Menu_Current;
	}

	public void HideLeftPages( bool hide )
	{
		_scenarioPanels[ (int)_type ].HideLeftPages( hide );
		if( hide )
		{
			_scenarioPanels[ (int)_type ].HideScrollBar();
			_nullLeftCategory.SetActive( false );
		}
		else
		{
			if( _showCategory == true )
			{
				_nullLeftCategory.SetActive( true );
			}
		}
	}

	public void SetCategory( ScenarioType type )
	{
		SetCategory( type , string.Empty );
	}

	/// <summary>
	/// Campaign and Character show a logo sprite at a fixed scale. The text types show title, or
	/// the Text entry PanelScenario_1099 when title is empty. Every other type hides the block.
	/// </summary>
	public void SetCategory( ScenarioType type , string title )
	{
		switch( type )
		{
		case ScenarioType.Campaign:
		{
				_nullLeftCategory.SetActive( true );
				_titleTxt.gameObject.SetActive( false );
				_categoryType.gameObject.SetActive( true );
				_categoryType.spriteName = "main_gui_sel_logo_03a";
				Vector3 scale = _categoryType.transform.localScale;
				scale.x = 265.0f;
				scale.y = 33.0f;
				_categoryType.transform.localScale = scale;
		}
		break;

		case ScenarioType.Character:
		{
				_nullLeftCategory.SetActive(true);
				_titleTxt.gameObject.SetActive( false );
				_categoryType.gameObject.SetActive( true );
				_categoryType.spriteName = "main_gui_sel_logo_04a";
				Vector3 scale = _categoryType.transform.localScale;
				scale.x = 109.0f;
				scale.y = 31.0f;
				_categoryType.transform.localScale = scale;
		}
		break;

		case ScenarioType.Chronicle:
		case ScenarioType.Event:
		case ScenarioType.Collaboration:
		case ScenarioType.Free:
		{
			_nullLeftCategory.SetActive(true);
			_categoryType.gameObject.SetActive( false );
			_titleTxt.gameObject.SetActive( true );
			if( title.Length > 0 )
			{
				_titleTxt.text = title;
			}
			else
			{
				_titleTxt.text = Text.Get("PanelScenario_1099");
			}
		}
		break;

		default:
		{
			_nullLeftCategory.SetActive( false );
		}
		break;
		}

		// Read back from the object so that HideLeftPages can restore it later.
		_showCategory = _nullLeftCategory.activeSelf;
	}

	public void HideCategory()
	{
		_nullLeftCategory.SetActive( false );
	}

	public void ChangeScenario( ScenarioType type )
	{
		float outDelay = 0.0f;
		float inDelay = 0.0f;

		PanelPageEffect.PageSide side = PanelPageEffect.PageSide.LeftSide;
		PanelBook.BookPageType pageType = _panelBook.GetCurrentPageType();
		// A SelectQuest panel flips the right page and puts the 0.3 s on outDelay; any other menu
		// flips the left page and puts it on inDelay.
		if( _scenarioPanels[ (int)_type ].GetMenuType() == PanelScenarioBase.MenuType.SelectQuest )
		{
			side = PanelPageEffect.PageSide.RightSide;
			outDelay = 0.3f;
		}
		else
		{
			inDelay = 0.3f;
		}

		_panelBook.FlipPage( side , pageType , 0.2f );

		// _lastType must be saved before _type changes so that the FlipPage state can dismiss the
		// old panel.
		_lastType = _type;
		_type = type;
		
		_panelBook.StartPageFadeIn( 0.2f , outDelay , inDelay );
		// The back button stays disabled until PageFadeOut reaches Done.
		_seqOption.EnableBackButton( false );

		_effectState = EffectState.FlipPage;
	}

	public void PlayNewComerDrama( int questID )
	{
		PlayDrama (questID, true);
	}

	public void PlayQuestDrama( int questID )
	{
		PlayDrama (questID, false);
	}

	/// <summary>
	/// Fades out the BGM, then, under the FadeWait transition, hides the current view, creates the
	/// drama viewer on first use and starts it. The PlayingDrama state in Update restores the view
	/// when the drama finishes.
	/// </summary>
	void PlayDrama( int questID , bool isNewComer )
	{
		_seqOption.EnableBackButton( false );

		SoundManager.GetBgmPlayer().FadeOut( 0.3f );

		SequenceManager.StartTransition( TransitionType.FadeWait , delegate()
		                                {
			if( _type == ScenarioType.Character && _panelCharaInfo != null )
			{
				_panelCharaInfo.Hide( true );
				_seqOption.SetSideCover( false );
			}
			else
			{
				_nullScenariosPanels.SetActive( false );
			}
			
			_seqOption.HideBackButton( true );
			
			if( _dramaPanel == null )
			{
				GameObject drama = NGUITools.AddChild( _nullEventPlayer , Resources.Load("2D/Prefab/Scenario/PanelDramaViewer") as GameObject );
				_dramaPanel = drama.GetComponent<PanelDrama>();
				_dramaPanel.gameObject.SetActive( false );
			}

			_dramaPanel.PlayQuestDrama( questID , isNewComer  );
			
			_effectState = EffectState.PlayingDrama;
		} );
	}

	/// <summary>
	/// Same flow as PlayDrama, but it starts an event drama by eventID and mode.
	/// </summary>
	public void PlayEventDrama( int eventID , int mode )
	{
		_seqOption.EnableBackButton( false );
		SoundManager.GetBgmPlayer().FadeOut( 0.3f );
		SequenceManager.StartTransition( TransitionType.FadeWait , delegate()
		                                {
			if( _type == ScenarioType.Character && _panelCharaInfo != null )
			{
				_panelCharaInfo.Hide( true );
				_seqOption.SetSideCover( false );
			}
			else
			{
				_nullScenariosPanels.SetActive( false );
			}

			_seqOption.HideBackButton( true );

			if( _dramaPanel == null )
			{
				GameObject drama = NGUITools.AddChild( _nullEventPlayer , Resources.Load("2D/Prefab/Scenario/PanelDramaViewer") as GameObject );
				_dramaPanel = drama.GetComponent<PanelDrama>();
				_dramaPanel.gameObject.SetActive( false );
			}
			
			_dramaPanel.PlayEventDrama( eventID , mode );
			_effectState = EffectState.PlayingDrama;
		} );
	}

	public void SetCharaInfo( CardInfo info )
	{
		// The character info screen is built once and reused; its Initialize takes _uiCamera,
		// which only InitScenario sets.
		if( _panelCharaInfo == null )
		{
			GameObject chara = NGUITools.AddChild( _nullCharaInfoPanel , Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject );
			Transform charaTr = chara.transform.FindChild( "Null_CharaInfo" );
			if( charaTr == null ) charaTr = chara.GetComponentInChildren<CharaInfo>().transform;	// the prefab's chara info, as other users find it

			if( Utility.CheckForIPAD() )
			{
				chara.transform.localScale = new Vector3( 1.12f , 1.12f , 1.12f );
			}
			
			_panelCharaInfo = charaTr.GetComponent<CharaInfo>();
			_panelCharaInfo.Initialize( _uiCamera , gameObject , CharaInfo.SideMenuType.Scenario );
		}
		
		_seqOption.EnableBackButton( false );
		SequenceManager.StartTransition( TransitionType.Fade , delegate() {
			
			_nullScenariosPanels.SetActive( false );
			_panelCharaInfo.Show( info );
			_seqOption.SetSideCover( true );
			
			_seqOption.HideBackButton( true );
		} );
	}

	public bool IsEffectPlaying()
	{
		return ( _effectState != EffectState.Done && _effectState != EffectState.Max );
	}

	/// <summary>
	/// Loads the prefab for _type on first use and brings it in, and dismisses every other loaded
	/// panel. If _type is Max, no slot matches, so every loaded panel is dismissed.
	/// </summary>
	void SetScenarioPanel()
	{
		for( int i = 0 ; i < _scenarioPanels.Length ; ++i )
		{
			if( i == (int)_type )
			{
				if( _scenarioPanels[ (int)_type ] == null )
				{
					_nullScenariosPanels.SetActive( true );
					string path = "2D/Prefab/Scenario/" + _prefabName[ (int)_type ];
					GameObject obj = NGUITools.AddChild( _nullScenariosPanels , Resources.Load( path ) as GameObject );
					_scenarioPanels[ (int)_type ] = obj.GetComponent<PanelScenarioBase>();
					_scenarioPanels[ (int)_type ].Initialize( this );
				}

				_scenarioPanels[ (int)_type ].BringIn();
			}
			else
			{
				if( _scenarioPanels[ i ] != null )
				{
					_scenarioPanels[ i ].Dismiss();
				}
			}
		}
	}

	void SetCompleteEffect()
	{
		_compEffect = NGUITools.AddChild( _nullClearEffect , Resources.Load( "2D/Prefab/Scenario/Scenario_Comp" ) as GameObject );
		_compEffectAnim = _compEffect.gameObject.GetComponent<Animation>();
		_compEffectAnim.Play();

		// Effect_Complete waits this long after the animation stops.
		_counter = 1.0f;
	}

	/// <summary>
	/// true picks the White page type and false picks Dark; the clear flow passes true once no next
	/// effect remains.
	/// </summary>
	public void SetPageType( bool clear )
	{
		if( clear == true )
		{
			_panelBook.SetPageType( PanelBook.BookPageType.White );
		}
		else
		{
			_panelBook.SetPageType( PanelBook.BookPageType.Dark );
		}
	}

	public PanelScenarioBase.MenuType GetMenuType()
	{
		return _scenarioPanels[ (int)_type ].GetMenuType();
	}

	public void ResetPanels()
	{
		for( int i = 0 ; i < _scenarioPanels.Length ; ++i )
		{
			if( _scenarioPanels[ i ] != null )
			{
				_scenarioPanels[ i ].ResetPanel();
			}
		}
	}

	public void Back()
	{
		_scenarioPanels[ (int)_type ].Back();
	}

	void OnClickExit()
	{
		_nullScenariosPanels.SetActive( true );
		_seqOption.SetSideCover( false );
		_seqOption.HideBackButton( false );
		_seqOption.EnableBackButton( true );
	}

	void OnClickMap()
	{
		ExitSequence ();
	}
	
	public void OnClickGo()
	{
		ExitSequence ();
	}
	
	/// <summary>
	/// The panels are reset before the sequence change, as Dismiss does before hiding a panel.
	/// </summary>
	void ExitSequence()
	{
		ResetPanels();
		SequenceManager.ChangeSequence( "Map" );
	}
}
