using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's Facebook access over the Facebook SDK (FB): login state, the player's name and
/// the friends list queried page by page (serverQueryCount ids a page).
/// </summary>
public static class FacebookClass
{
	public enum FBLoginResult
	{
		None,
		Processing,
		Success,
		Rejected,
	}

	// A Facebook friend who plays the game; imageRequest loads the profile picture from url
	public class FBFriend
	{
		public string id;
		public string url;
		public WWW imageRequest;
	}

	// Friend ids sent to the server in one query
	public static int serverQueryCount = 20;

	// Ids of the friends to query; [prevOffset, offset) is the current page
	public static string[] queryList = new string[0];
	public static int offset = 0;
	public static int prevOffset = 0;
	public static int gameFriendCount = 0;
	public static bool isFriendListObtained = false;

	// Friends of the current page known to the server
	public static List<FBFriend> friendList = new List<FBFriend>();

	// Login chosen with one tap on the title screen
	public static bool oneClickLogin = false;

	private static FBLoginResult _loginStatus = FBLoginResult.None;
	private static string _name = null;
	private static bool _initialized = false;

	public static void Init()
	{
		FB.Init( () => {
			_initialized = true;
			_loginStatus = IsLoggedIn() ? FBLoginResult.Success : FBLoginResult.None;
		} );
	}

	public static bool IsLoggedIn()
	{
		return _initialized && FB.IsLoggedIn;
	}

	public static FBLoginResult getLoginStatus()
	{
		return _loginStatus;
	}

	// Asks the SDK for a login; getLoginStatus() is Processing until it answers
	public static void Login()
	{
		_initialized = true;
		_loginStatus = FBLoginResult.Processing;
		FB.Login( "public_profile,email,user_friends", ( FBResult result ) => {
			_loginStatus = FB.IsLoggedIn ? FBLoginResult.Success : FBLoginResult.Rejected;
		} );
	}

	public static void Logout()
	{
		FB.Logout();
		_loginStatus = FBLoginResult.None;
		_name = null;
		oneClickLogin = false;
		queryList = new string[0];
		offset = 0;
		prevOffset = 0;
		gameFriendCount = 0;
		isFriendListObtained = false;
		friendList.Clear();
	}

	// Tells the caller whether the game may use Facebook
	public static void CheckPermissions( Action<bool> callback )
	{
		if( callback != null ) {
			callback( IsLoggedIn() );
		}
	}

	public static bool IsNameObtained()
	{
		return IsLoggedIn() && !string.IsNullOrEmpty( _name );
	}

	public static string GetName()
	{
		return _name == null ? string.Empty : _name;
	}

	// Invites friends through the SDK's request dialog; the callback gets the invited ids
	public static void InviteFriends( string message, string title, Action<string[]> callback )
	{
		FB.AppRequest( message, null, null, null, null, string.Empty, title, ( FBResult result ) => {
			if( callback == null ) {
				return;
			}
			Dictionary<string, object> answer = string.IsNullOrEmpty( result.Error ) ? MiniJSON.Json.Deserialize( result.Text ) as Dictionary<string, object> : null;
			List<object> to = ( answer != null && answer.ContainsKey( "to" ) ) ? answer["to"] as List<object> : null;
			callback( ( to != null ) ? to.ConvertAll( id => id.ToString() ).ToArray() : new string[0] );
		} );
	}

	#region friends query
	// Starts the query of the friends list at its first page
	public static void InitialQuery()
	{
		friendList.Clear();
		if( !IsLoggedIn() ) {
			queryList = new string[0];
		}
		gameFriendCount = queryList.Length;
		prevOffset = 0;
		offset = Mathf.Min( serverQueryCount, queryList.Length );
		isFriendListObtained = true;
	}

	public static void QueryNext()
	{
		if( !AnyMoreToShow() ) {
			return;
		}
		prevOffset = offset;
		offset = Mathf.Min( offset + serverQueryCount, queryList.Length );
		isFriendListObtained = true;
	}

	public static void QueryPrev()
	{
		if( !AnyPrev() ) {
			return;
		}
		offset = prevOffset;
		prevOffset = Mathf.Max( 0, prevOffset - serverQueryCount );
		isFriendListObtained = true;
	}

	public static bool AnyMoreToShow()
	{
		return offset < queryList.Length;
	}

	public static bool AnyPrev()
	{
		return prevOffset > 0;
	}

	// The server's answer for the current page: the ids of the friends who play
	public static void UpdateFriendList( string[] ids )
	{
		friendList.Clear();
		if( ids == null ) {
			return;
		}
		foreach( string id in ids ) {
			FBFriend friend = new FBFriend();
			friend.id = id;
			friend.url = string.Empty;
			friend.imageRequest = null;
			friendList.Add( friend );
		}
	}

	public static int GetFriendCount()
	{
		return friendList.Count;
	}
	#endregion
}
