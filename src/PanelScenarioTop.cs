/*
 * Sets up the scenario top menu and turns taps into scenario choices. Initialize pads the sprite
 * array to one entry per MenuType. It marks MainStory_2 and SideStory active only when
 * isScenarioReady is true and DataManager shows a playable or cleared quest for them. It also
 * shows the first-run guide when the user flag is unset. The per-item handlers call SelectMenu,
 * which ignores inactive items and otherwise sends SelectScenario with the ScenarioType to the
 * sequence object.
 */
using UnityEngine;
using System;

public class PanelScenarioTop : MonoBehaviour 
{
	public enum MenuType
	{
		MainStory_1,
		MainStory_2,
		SideStory,
		Chronicle,
		Campaign,
		Event,
		Collaboration,
		Free,
		Max,
	}

	public UISprite[] _menuSprite = null;

	public UIScrollBar _scrollBar = null;

	GameObject _seqObj = null;

	/// <summary>
	/// One flag per menu sprite; SelectMenu drops taps on items whose flag is false.
	/// </summary>
	bool[] _isMenuActive = null;

	void Start()
	{
	}

	public void Initialize( GameObject seqObj , bool isScenarioReady )
	{
		_seqObj = seqObj;
		// the menu frames, as the prefab held them
		for( int i = _menuSprite.Length; i < (int)MenuType.Max; i++ )
		{
			// Growing the array one slot at a time and adding a named UISprite keeps every
			// MenuType index valid in the loop below.
			System.Array.Resize( ref _menuSprite, i + 1 );
			_menuSprite[i] = NGUITools.AddWidget<UISprite>( gameObject );
			_menuSprite[i].name = ((MenuType)i).ToString();
		}
		_isMenuActive = new bool[ _menuSprite.Length ];
		bool isOpen = false;
		for( int i = 0 ; i < (int)MenuType.Max ; ++i )
		{
			if( i >= _menuSprite.Length ){
				break;
			}
			if (i == (int)MenuType.MainStory_2 || i == (int)MenuType.SideStory)
			{
				isOpen = false;
				if( isScenarioReady == true )
				{
					if( i == (int)MenuType.MainStory_2 )
					{
						isOpen = IsSecondMainOpen();
					}
					else
					{
						isOpen = IsSideStoryOpen();
					}
				}
				_isMenuActive[ i ] = isOpen;
				if( isOpen == true )
				{
					// Frame name index 0 is used for an open item and index 2 for a closed one.
					_menuSprite[ i ].spriteName = MainMenuItem._menuFrameName[ 0 ];
				}
				else
				{
					_menuSprite[ i ].spriteName = MainMenuItem._menuFrameName[ 2 ];
				}
			}
			else
			{
				_isMenuActive[ i ] = true;
				_menuSprite[ i ].spriteName = MainMenuItem._menuFrameName[ 0 ];
			}

			_menuSprite[ i ].MakePixelPerfect();
		}

		_scrollBar.gameObject.SetActive( true );

		if( DataManager.user.player.CheckClientFlag( USER_FLAGS.READ_SCENARIO_GUIDE ) == false )
		{
			SetFirstScenarioInfo();
		}
	}

	bool IsSecondMainOpen()
	{
		// メインストーリー2のオープンチェック
		EpisodeInfo[] array = DataManager.episode.getMainEpisode();
		// With fewer than 11 main episodes nothing exists from index 10 on, so the item stays
		// closed.
		if( array == null || array.Length < 11 )
		{
			return false;
		}

		for( int i = 10 ; i < array.Length ; ++i )
		{
			EpisodeInfo info = array[i];
			if( info.quest == null )
			{
				continue;
			}

			for( int j = 0 ; j < info.quest.Length ; ++j )
			{
				// One playable or cleared quest in any episode from index 10 on is enough to open
				// the item.
				if( DataManager.quest.isPlayable( info.quest[j] ) == true || DataManager.quest.isCleared( info.quest[j] ) == true )
				{	
					return true;
				}
			}
		}

		return false;
	}

	bool IsSideStoryOpen()
	{
		EpisodeList[] array = DataManager.episode.getSideStoryEpisode();
		if( array == null )
		{
			return false;
		}

		for( int i = 0 ; i < array.Length ; ++i )
		{
			// Only the first episode of each side story list is checked.
			EpisodeInfo info = array[ i ].episode[0];
			if( info.quest == null )
			{
				continue;
			}

			for( int j = 0 ; j < info.quest.Length ; ++j )
			{
				if( DataManager.quest.isPlayable( info.quest[j] ) == true || DataManager.quest.isCleared( info.quest[j] ) == true )
				{
					return true;
				}
			}
		}

		return false;
	}

	void SetFirstScenarioInfo()
	{
		FirstDesc.ShowFirstDesc( delegate() {
			DebugUtils.Assert(  this != null , "Lambda execution , Object is NULL" );
			// Unity compares a destroyed object equal to null, so the callback returns if the menu
			// is gone.
			if( this == null ){
				return;
			}

		} ,eFirstDescID.SCENARIO_GUIDE , transform.parent.gameObject , false );
	}

	void SelectMenu( MenuType menuType , PanelScenario.ScenarioType scenarioType )
	{
		if( _isMenuActive[ (int)menuType ] == false )
		{
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_seqObj.SendMessage( "SelectScenario" , scenarioType );
		_scrollBar.gameObject.SetActive( false );
	}

	void FirstMainStory()
	{
		// Set before SelectMenu and kept even when SelectMenu ignores an inactive item.
		PanelMainStory._targetMainStory = 1;
		SelectMenu( MenuType.MainStory_1 , PanelScenario.ScenarioType.MainStory );
	}
	
	void SecondMainStory()
	{
		PanelMainStory._targetMainStory = 2;
		SelectMenu( MenuType.MainStory_2 , PanelScenario.ScenarioType.MainStory );
	}

	void SideStory()
	{	
		SelectMenu( MenuType.SideStory , PanelScenario.ScenarioType.SideStory );
	}

	void Chronicle()
	{
		SelectMenu( MenuType.Chronicle , PanelScenario.ScenarioType.Chronicle );
	}
	
	void Campaign()
	{
		SelectMenu( MenuType.Campaign , PanelScenario.ScenarioType.Campaign );
	}
	
	void EventQuest()
	{
		SelectMenu( MenuType.Event , PanelScenario.ScenarioType.Event );
	}

	void FreeQuest()
	{
		SelectMenu( MenuType.Free , PanelScenario.ScenarioType.Free );
	}
}
