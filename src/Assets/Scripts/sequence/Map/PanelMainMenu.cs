/*
 * Map menu that opens and folds a set of buttons, each leading to another sequence. Awake wires
 * the click handlers and hides the items. Clicks are ignored until BringIn sets _isShown, and
 * Dismiss hides the whole panel. A menu item is matched by its place in _menuButtons, which must
 * follow the order of MainMenuType and _sequenceNames.
 */
using UnityEngine;

// Main menu of the map: the buttons to the other scenes; folds to its menu button (stand-by).
public class PanelMainMenu : MonoBehaviour
{
	public enum MainMenuType
	{
		Party,
		Compose,
		Max,
	}

	/// <summary>
	/// Indexed by MainMenuType: the button at index 0 leads to "Party" and index 1 to "Compose".
	/// </summary>
	private static readonly string[] _sequenceNames = { "Party", "Compose" };

	public GameObject	_nullPanel;
	public GameObject	_btnMenu;			// opens / closes the menu
	public GameObject	_nullMenuItems;
	public GameObject[]	_menuButtons = new GameObject[0];

	private bool		_isShown;
	private bool		_isMenuIn;

	void Awake()
	{
		// one button per menu entry
		if( _menuButtons == null || _menuButtons.Length < (int)MainMenuType.Max ) {
			// When the array has fewer than Max entries, it is replaced as a whole by generated
			// buttons, stacked 100 units apart below the item root: index 0 at y -100, index 1 at
			// y -200.
			_menuButtons = new GameObject[(int)MainMenuType.Max];
			for( int i = 0 ; i < (int)MainMenuType.Max ; ++i ) {
				GameObject btn = new GameObject( "Btn_" + (MainMenuType)i );
				btn.transform.parent = _nullMenuItems.transform;
				btn.transform.localPosition = new Vector3( 0f, -100f * ( i + 1 ), 0f );
				btn.transform.localScale = Vector3.one;
				btn.AddComponent<BoxCollider>();
				btn.AddComponent<UIButton>();
				_menuButtons[i] = btn;
			}
		}
		for( int i = 0 ; i < _menuButtons.Length ; ++i ) {
			UIEventListener.Get( _menuButtons[i] ).onClick = OnClickMenuItem;
		}
		UIEventListener.Get( _btnMenu ).onClick = OnClickMenu;

		_isShown = false;
		_isMenuIn = false;
		_nullMenuItems.SetActive( false );
	}

	// shows the menu with its buttons
	public void BringIn()
	{
		_isShown = true;
		_nullPanel.SetActive( true );
		OpenMenu();
	}

	public void Dismiss()
	{
		_isShown = false;
		_isMenuIn = false;
		_nullMenuItems.SetActive( false );
		_nullPanel.SetActive( false );
	}

	// folds the menu, the menu button stays
	public void StandBy()
	{
		_isMenuIn = false;
		_nullMenuItems.SetActive( false );
	}

	public bool IsMenuIn()
	{
		return _isMenuIn;
	}

	public Vector3 GetMenuPos( MainMenuType type )
	{
		return _menuButtons[(int)type].transform.position;
	}

	public GameObject GetMenuBtnObj( MainMenuType type )
	{
		return _menuButtons[(int)type];
	}

	private void OpenMenu()
	{
		_isMenuIn = true;
		_nullMenuItems.SetActive( true );
	}

	private void OnClickMenu( GameObject obj )
	{
		if( ! _isShown ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		if( _isMenuIn ) {
			StandBy();
		}
		else {
			OpenMenu();
		}
	}

	private void OnClickMenuItem( GameObject obj )
	{
		if( ! _isShown ) {
			return;
		}
		// A button not in the array, or past the last sequence name, gives an index the check
		// below rejects, so nothing happens.
		int index = System.Array.IndexOf( _menuButtons, obj );
		if( index < 0 || index >= _sequenceNames.Length ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		StandBy();
		SequenceManager.ChangeSequence( _sequenceNames[index] );
	}
}
