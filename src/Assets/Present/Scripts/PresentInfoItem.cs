/*
 * One row in a present list. Initialize must run first to supply the parent, texture manager and
 * dummy icon, and it clears the check mark. SetPresentItem picks either a character-icon texture
 * or an item sprite and builds the title and description. Update polls the texture manager each
 * frame until the requested texture is available, then swaps it in for the dummy. Receive clicks
 * and check-box toggles are reported to the parent object through SendMessage.
 */
using System;
using UnityEngine;

public class PresentInfoItem
	: MonoBehaviour
{
	public UITexture _charaIcon = null;

	public GameObject _nullItemIcon = null;
	public UISprite _itemIcon = null;

	public UILabel _presentTitle = null;
	public UILabel _presentInfo = null;

	public GameObject _checkMark = null;


	PresentInfo _info = null;
	GameObject _parentObj;
	CardResourceManager _texManager = null;
	Texture2D _dummyIcon = null;

	string _charaTexName = null;

	float _moveOffsetY;


	// ボックスにチェックマークがあるか.
	bool _isCheckBoxEnabled = false;


	void Update()
	{
		// A non-null _charaTexName means a texture is still awaited. Clearing it after assignment
		// stops the polling.
		if( _charaTexName != null )
		{
			Texture2D tex = _texManager.GetTexture( _charaTexName );
			if( tex != null )
			{
				_charaIcon.enabled = false;

				_charaIcon.mainTexture = tex;

				_charaIcon.enabled = true;

				_charaTexName = null;
			}
		}
	}


	/*! @brief 初期化処理.
	 */
	public void Initialize( GameObject parent, CardResourceManager texManager,
		Texture2D dummyIcon )
	{
		_parentObj = parent;
		_texManager = texManager;
		_dummyIcon = dummyIcon;

		_checkMark.SetActive( false );
		_isCheckBoxEnabled = true;
	}


	/*! @brief プレゼント情報の設定.
	 */
	public void SetPresentItem( PresentInfo presentInfo )
	{
		_info = presentInfo;

		// キャラIDがあれば、キャラIDをもとにテクスチャの名前を取得し
		// テクスチャマネージャから、テクスチャを読み込む.
		// (IDからの名前取得は、他でテクスチャ取得に使用するため)

		TreasureKind treasureType = _info.data.type;
		string giftName, giftIconSpriteName;
		// Fills both the sprite name for items and the gift name used in the title below.
		ItemTreasureBox.GetIconName(_info.data, out giftIconSpriteName, out giftName);
		// カードを表すギフトデータだった場合.
		if( treasureType == TreasureKind.none
			|| treasureType == TreasureKind.chara_rf
			|| treasureType == TreasureKind.weapon_ev
			|| treasureType == TreasureKind.weapon_rf
			|| treasureType == TreasureKind.chara_lb
			|| _info.data.id >= 900000 )//ローリング演出用を使用して非表示になってしまうため。DataManager.giftステータスからID取得するのは.
		{
			// アイコン画像から、スプライトに切り替え.
			_nullItemIcon.SetActive( false );


			// キャラIDアイコンの表示.
			_charaIcon.gameObject.SetActive( true );
			_charaIcon.mainTexture = _dummyIcon;

			// Zero-padded to five digits, e.g. id 42 gives "cha_2d_icon_00042". The dummy icon
			// stays visible until Update finds this texture.
			_charaTexName = string.Format( "cha_2d_icon_{0:D5}",
				_info.data.id );

			if( _info.data.isFragment == true )
			{
				// 特殊処理 キャラアイコンをGreyscaleアルファブレンドに書き換え
				_charaIcon.shader = Shader.Find("Unlit/Transparent Invert (SoftClip)");
			}

			// テクスチャマネージャにテクスチャが存在しない場合は呼び出し.
			if( _texManager.IsExist( _charaTexName ) == false )
			{
				// A load is requested only when the texture is absent. Update picks it up whether
				// it was cached or arrives later.
				_texManager.LoadIconTexture( _charaTexName );
			}
		}
		// アイテムならば.
		else
		{
			// アイコン画像の表示.
			_charaIcon.gameObject.SetActive( false );
			_nullItemIcon.SetActive( true );
			

			// キャラIDをnullにしておく.
			_charaTexName = null;

			// スプライトの読み込み.
			_itemIcon.spriteName = giftIconSpriteName;

			// ピクセルパーフェクト.
			_itemIcon.MakePixelPerfect();
		}

		// プレゼントのタイトルと説明.
		// プレゼントのタイトルが記載されていた場合、そのまま使用する.
		if( _info.title != null && _info.title != string.Empty )
		{
			_presentTitle.text = _info.title;
		}
		// 記載されていない場合.
		else
		{
			// With no title, the gift name and amount are used, e.g. 1500 renders as " x 1,500"
			// after the name.
			_presentTitle.text = giftName + " x " + _info.data.val.ToString( "#,0" );
		}

		// The gift name is written back into the stored PresentInfo, so GetPresentInfo callers see
		// it.
		_info.name = giftName;

		string presetnInfo = _info.text.Replace( "\\n", "\n" );
		_presentInfo.text = presetnInfo;
	}


	/*! @brief プレゼント情報取得.
	 */
	public PresentInfo GetPresentInfo()
	{
		return _info;
	}


	/*! @brief アイテムの削除.
	 */
	public void DestroyItem()
	{
		gameObject.SetActive( false );
		UnityEngine.Object.DestroyImmediate( gameObject );
	}

	/*! @brief チェック状態の取得.
	 */
	public bool IsChecked()
	{
		return _checkMark.activeSelf;
	}

	public void SetChecked( bool isChecked )
	{
		_checkMark.SetActive( isChecked );
	}

	public void EnableCheckBox( bool enable )
	{
		_isCheckBoxEnabled = enable;
	}


	// ボタンイベント.
	public void OnClickReceive()
	{
		_parentObj.SendMessage( "OnClickReceive", this );
	}

	/// <summary>
	/// Does nothing while disabled through EnableCheckBox. Otherwise it flips the mark and sends
	/// the new state to the parent.
	/// </summary>
	void SetCheckBoxState()
	{
		// チェックボックスが無効化している.
		if( _isCheckBoxEnabled == false )
			return;

		// チェックマークの反転.
		bool isEditCheck = ( _checkMark.activeSelf == false ) ? true : false;
		
		_checkMark.SetActive( isEditCheck );

		_parentObj.SendMessage( "OnClickCheckBox", isEditCheck );
	}
}
