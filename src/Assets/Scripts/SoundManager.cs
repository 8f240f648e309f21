/*
 * Gives static access to a single BGM player and a single SE player, and applies or resets their
 * user volumes. GetBgmPlayer and GetSePlayer cache the component, first finding the object by name
 * and otherwise instantiating a Resources prefab that survives scene loads. The volume methods
 * fetch both players this way and keep the PlayerPrefs keys BGMVol, SEVol and VoiceVol matching
 * what they apply.
 */
using UnityEngine;

public class SoundManager : ScriptableObject {
	
	static BgmPlayer _bgmPlayer = null;
	static SePlayer _sePlayer;
	
	/// <summary>
	/// 音量をデフォルト値にセットする
	/// </summary>
	public static void SetDefaultVolume()
	{
		BgmPlayer bgm = GetBgmPlayer();
		SePlayer se = GetSePlayer();
		bgm.SetUserBGMVolume(1.0f);
		se.SetUserSEVolume(1.0f);
		se.SetUserVoiceVolume(1.0f);
		PlayerPrefs.SetFloat("BGMVol", 1.0f);
		PlayerPrefs.SetFloat("SEVol", 1.0f);
		PlayerPrefs.SetFloat("VoiceVol", 1.0f);
	}
	
	/// <summary>
	/// 音量をセーブデータから読み込んでプレイヤーにセットする
	/// </summary>
	public static void SetSavedVolume()
	{
		BgmPlayer bgm = GetBgmPlayer();
		SePlayer se = GetSePlayer();
		float vol = 0;
		// A missing key is saved with the 1.0 default, so later loads find it and the stored value
		// matches the player.
		if (PlayerPrefs.HasKey("BGMVol")) {
	        vol = PlayerPrefs.GetFloat("BGMVol");
		} else {
			vol = 1.0f;
			PlayerPrefs.SetFloat("BGMVol", vol);
		}
		bgm.SetUserBGMVolume(vol);
		
		if (PlayerPrefs.HasKey("SEVol")) {
	        vol = PlayerPrefs.GetFloat("SEVol");
		} else {
			vol = 1.0f;
			PlayerPrefs.SetFloat("SEVol", vol);
		}
		se.SetUserSEVolume(vol);
		
		if (PlayerPrefs.HasKey("VoiceVol")) {
	        vol = PlayerPrefs.GetFloat("VoiceVol");
		} else {
			vol = 1.0f;
			PlayerPrefs.SetFloat("VoiceVol", vol);
		}
		se.SetUserVoiceVolume(vol);
	}
	
	public static BgmPlayer GetBgmPlayer()
	{
		// Unity's overloaded null check also treats a destroyed component as null, so a destroyed
		// cached player triggers a fresh lookup.
		if (_bgmPlayer == null) {
			GameObject go = GameObject.Find("BGMPlayer");
			if (go == null) {
				go = Instantiate(Resources.Load("Sound/BGMPlayer")) as GameObject;
				go.name = "BGMPlayer";
				DontDestroyOnLoad(go);
			}
			_bgmPlayer = go.GetComponent<BgmPlayer>();
		}
		return _bgmPlayer;
	}
	
	public static SePlayer GetSePlayer()
	{
		if (_sePlayer == null) {
			GameObject go = GameObject.Find("SEPlayer");
			if (go == null) {
				go = Instantiate(Resources.Load("Sound/SEPlayer")) as GameObject;
				go.name = "SEPlayer";
				DontDestroyOnLoad(go);
			}
			_sePlayer = go.GetComponent<SePlayer>();
		}
		return _sePlayer;
	}
}
