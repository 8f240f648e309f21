/*
 * Plays a raid-boss intro effect in a fixed order: Initialize poses the first frame of "Raid_02",
 * fills the boss label and starts loading the icon, StartEffect plays the animation, and
 * FinishEffect ends the loop. Update watches each animation until it stops, moving In to Loop
 * (showing the touch prompt) and finishing Out. FinishEffect shows a first-time explanation before
 * "Raid_03" plays, or plays it at once. When Out ends, the stored method name is sent to the
 * caller object and the panel deactivates.
 */
using UnityEngine;
using System;
using System.Collections;

public class PanelRaidBossEffect : MonoBehaviour
{
	public UITexture	_bossIcon;		// ボスアイコン
	public UILabel		_bossInfo;		// ボス情報
	public Collider		_fadeBG;		// 背景フェード用コライダ
	
	private GameObject	_sequenceObj;	// 呼び出し元オブジェクト
	private string		_funcName;		// 終了時に呼び出すメソッド名
	
	private enum AnimState
	{
		Wait = 0,
		In,
		Loop,
		Info,
		Out,
		
		Max
	};
	private AnimState	_animState;
	
	
	// 初期化
	public void Initialize( int bossID, int bossLV, GameObject seqObj, string funcName )
	{
		_sequenceObj = seqObj;
		_funcName    = funcName;
		
		AnimationClip clip;
		// Sampling frame 0 shows the opening pose while the state is still Wait, before
		// StartEffect plays the clip.
		clip = gameObject.animation.GetClip("Raid_02");
		gameObject.SampleAnimation(clip, 0.0f);
		
		// コライダを止める
		_fadeBG.enabled = false;
		
		// IDからデータ取得
		charaParameter param = DataManager.chara.get(bossID);
		DebugUtils.Assert(param != null, "Raid Boss Info is missing");
		_bossInfo.text = param.name + "\n" + Text.Get("Common_Lvl") + ": " + bossLV;
		
		///ボスアイコン取得/////////////////
		_bossIcon.enabled = false;
		string texName = string.Format("cha_2d_icon_{0:D5}", bossID);
		AssetBundleManager.Get().LoadRequest( typeof(Texture2D), "Bundle/Card_Icon", texName );
		// The icon stays hidden until LoadBossIcon has a texture to show.
		StartCoroutine( "LoadBossIcon", texName );
		
		// 初期アニメは開始待ち状態
		_animState = AnimState.Wait;
	}
	
	// アニメーション
	private void Update()
	{
		switch( _animState )
		{
		case AnimState.In:
			// Wait, Loop and Info do nothing here; they change only through StartEffect,
			// FinishEffect or the explanation callback.
			if( base.animation.isPlaying == false )
			{
				_animState = AnimState.Loop;
				SequenceManager.ShowTouchPlease( true );
			}
			break;
			
		case AnimState.Out:
			if( base.animation.isPlaying == false )
			{
				// An empty method name skips the message, and DontRequireReceiver keeps a missing
				// receiver from raising an error.
				if( _sequenceObj != null && _funcName.Length > 0 )
				{
					_sequenceObj.SendMessage( _funcName, SendMessageOptions.DontRequireReceiver );
				}
				_sequenceObj = null;
				
				_bossIcon.mainTexture = null;
				_animState = AnimState.Max;
				gameObject.SetActive( false );
			}
			break;
		}
	}
	
	// 開始
	public void StartEffect()
	{
		_fadeBG.enabled = true;
		
		gameObject.animation.Play( "Raid_02" );
		_animState = AnimState.In;
	}
	
	// 終了
	private void FinishEffect()
	{
		// Only Loop is accepted, so a call during the intro, the explanation or the exit does
		// nothing.
		if( _animState != AnimState.Loop ) {
			return;
		}
		
		SequenceManager.ShowTouchPlease( false );
		
		// If the raid-system flag is unread, the state becomes Info and "Raid_03" waits for the
		// explanation callback.
		if( !DataManager.user.player.CheckClientFlag( USER_FLAGS.READ_RAID_SYSTEM ) )
		{
			SetFirstRaidBossInfo();
			_animState = AnimState.Info;
		}
		else
		{
			animation.Play( "Raid_03" );
			_animState = AnimState.Out;
		}
	}
	//ボスアイコンを取得
	private IEnumerator LoadBossIcon( string texName )
	{
		Texture2D icon = null;
		// Polls once per frame until the asset manager returns a Texture2D for the name.
		while( icon == null )
		{
			icon = AssetBundleManager.Get().GetObject( typeof(Texture2D), texName ) as Texture2D;
			yield return null;
		}
		
		_bossIcon.mainTexture = icon;
		
		_bossIcon.enabled = true;
		
		yield return null;
	}
	
	// はじめてのレイドボス
	private void SetFirstRaidBossInfo()
	{
		FirstDesc.ShowFirstDesc( delegate()
		{
			// 演出中にレイドボスダイアログが閉じられてしまった場合は無視する
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
			// A destroyed Unity object compares equal to null, so a callback arriving after the
			// panel is gone returns here.
			if( this == null ) {
				return;
			}
			
			animation.Play( "Raid_03" );
			_animState = AnimState.Out;
		}, eFirstDescID.RAID_SYSTEM, transform.parent.gameObject );
	}
}
