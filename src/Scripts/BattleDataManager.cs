/*
 * Keeps battle setup in static fields that every caller shares: the starting main and sub
 * character ID lists, the enemy set array with its ID, and the wave to start from. The main and
 * sub lists follow the same rules. Set replaces a list's contents, Get reads one entry by index or
 * copies the whole list out, and Check fills a list that is still null with defaults. A
 * ScriptableObject instance is needed only for the Add and Remove methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleDataManager : ScriptableObject
{
	static System.Collections.Generic.List<int> _initialMainCharaList = null;
	static System.Collections.Generic.List<int> _initialSubCharaList = null;
	static int		_enesetID = 0;
	static EnesetList[]	_enesetList = null;
	
	static int		_startWave = 0;
	public  static int startWave
	{
		get { return _startWave; }
		set { _startWave = value; }
	}
	
	//インスタンスを生成
	public static void CheckDefaultMain()
	{
		if ( _initialMainCharaList == null )
		{
			// Runs only while the list is null, so an empty list set by SetInitialMainChara stays
			// empty and is not refilled.
			_initialMainCharaList = new List<int>( 4 );
			_initialMainCharaList.Add( 1 );
			_initialMainCharaList.Add( 2 );
			_initialMainCharaList.Add( 3 );
			_initialMainCharaList.Add( 4 );
		}
	}
	public static void CheckDefaultSub()
	{
		if ( _initialSubCharaList == null )
		{
			_initialSubCharaList = new List<int>( 4 );
			_initialSubCharaList.Add( 5 );
			_initialSubCharaList.Add( 6 );
			_initialSubCharaList.Add( 7 );
			_initialSubCharaList.Add( 8 );
		}
	}
	
	//Inspector上からエネミーパーティIDをセットできる
	public static void SetEnemyList( int enesetID, EnesetList[] list )
	{
		_enesetID = enesetID;
		_enesetList = list;
		// A new enemy set always restarts from wave 0, so startWave must be set after this call.
		_startWave = 0;
	}
	
	//エネミーパーティIDからエネミーをセットする
	public static EnesetList[] GetEnemyList()
	{
		return _enesetList;
	}
	
	public static void SetInitialMainChara( int[] charaList, int size )
	{
		if ( _initialMainCharaList == null )
			_initialMainCharaList = new List<int>( 4 );
		// Reuses the existing list and copies only the first size entries. A size above
		// charaList.Length throws, and a size of zero leaves the list empty.
		_initialMainCharaList.Clear();
		
		for ( int i = 0; i < size ;i++ )
			_initialMainCharaList.Add( charaList[ i ] );
	}
	public static int GetInitialMainCharaNum()
	{
		if ( _initialMainCharaList == null )
			return 0;
		return _initialMainCharaList.Count;
	}
	
	public static int GetInitialMainChara( int index )
	{
		if ( _initialMainCharaList == null || index < 0 || index >= _initialMainCharaList.Count )
		{
			// An out-of-range index or a missing list yields 0, and a null list is seeded here as
			// a side effect. Before any set call, GetInitialMainChara(0) returns 0, yet the next
			// call returns 1 and GetInitialMainCharaNum becomes 4.
			CheckDefaultMain();
			return 0;
		}
		return _initialMainCharaList[index];
	}
	public static int[] GetInitialMainCharaList()
	{
		CheckDefaultMain();
		// ToArray returns a new array, so callers can change it without touching the stored list.
		return _initialMainCharaList.ToArray();
	}
	
	/// <summary>
	/// This is an instance method, but it edits the shared static list.
	/// </summary>
	public void AddMainChara( int id )
	{
		if ( _initialMainCharaList == null )
			_initialMainCharaList = new List<int>();
		
		_initialMainCharaList.Add( id );
	}
	public void RemoveMainChara( int id )
	{
		if ( _initialMainCharaList == null )
			return;
		
		// List.Remove deletes only the first match, so an ID that was added twice needs two
		// removes.
		_initialMainCharaList.Remove( id );
	}
	
	public static bool IsMainCharacter( int id )
	{
		if ( _initialMainCharaList == null )
			return false;
		
		foreach ( int chara in _initialMainCharaList )
		{
			if ( chara == id )
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// The sub-list methods follow the same rules as the main-list ones, with defaults 5 to 8.
	/// </summary>
	public static void SetInitialSubChara( int[] charaList, int size )
	{
		if ( _initialSubCharaList == null )
			_initialSubCharaList = new List<int>( 4 );
		_initialSubCharaList.Clear();
		
		for ( int i = 0; i < size ;i++ )
			_initialSubCharaList.Add( charaList[ i ] );
	}
	public static int GetInitialSubCharaNum()
	{
		if ( _initialSubCharaList == null )
			return 0;
		return _initialSubCharaList.Count;
	}
	
	public static int GetInitialSubChara( int index )
	{
		if ( _initialSubCharaList == null || index < 0 || index >= _initialSubCharaList.Count )
		{
			CheckDefaultSub();
			return 0;
		}
		return _initialSubCharaList[index];
	}
	
	public static int[] GetInitialSubCharaList()
	{
		CheckDefaultSub();
		return _initialSubCharaList.ToArray();
	}
	
	public void AddSubChara( int id )
	{
		if ( _initialSubCharaList == null )
			_initialSubCharaList = new List<int>( 4 );
		
		_initialSubCharaList.Add( id );
	}
	public void RemoveSubChara( int id )
	{
		if ( _initialSubCharaList == null )
			return;
		
		_initialSubCharaList.Remove( id );
	}
	
	public static bool IsSubCharacter( int id )
	{
		if ( _initialSubCharaList == null )
			return false;
		
		foreach ( int chara in _initialSubCharaList )
		{
			if ( chara == id )
				return true;
		}
		return false;
	}
}
