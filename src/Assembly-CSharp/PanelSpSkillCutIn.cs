/*
 * Plays the special-skill cut-in while the battle is paused: the character's body art, an optional
 * skill caption and a chain-count logo. SetCutIn starts a coroutine that waits for the body
 * texture, fills in and shows the parts, starts the three animations and pauses the battle. From
 * then on, Update drives the animation clocks by real time until _animationTime has passed, then
 * unpauses the battle and hides everything. IsCutInEnd reads false only from StartAnimation until
 * that finish, so it also reads true while the texture is still loading.
 */
using System.Collections;
using UnityEngine;

public class PanelSpSkillCutIn : MonoBehaviour
{
	public GameObject _nullCutIn;

	public GameObject _nullChain;

	public GameObject _nullText;

	public UITexture[] _charaSprites;

	public Animation _cutInAnim;

	public Animation _chainAnim;

	public Animation _textAnim;

	public float _animationTime;

	public UISprite _chainNum;

	public UILabel _textLabel;

	/// <summary>
	/// These are indexed by chainNum - 2: a chain of 2 uses entry 0 and a chain of 5 uses entry 3.
	/// </summary>
	private static readonly string[] _chainNumName = new string[4]
	{
		"btl_gui_Logo_1st_01",
		"btl_gui_Logo_2nd_01",
		"btl_gui_Logo_3rd_01",
		"btl_gui_Logo_MAX_01"
	};

	private AnimationState _cutInAnimState;

	private AnimationState _chainAnimState;

	private AnimationState _textAnimState;

	private float _animStartTime;

	private bool _isCutInPlaying;

	public void Start()
	{
		_cutInAnimState = _cutInAnim["Special_1"];
		_chainAnimState = _chainAnim["SP_Chain_in_00"];
		_textAnimState = _textAnim["BattleHissatuJimaku_1"];
		_animStartTime = 0f;
		_isCutInPlaying = false;
		_nullCutIn.SetActive(value: false);
		_nullChain.SetActive(value: false);
		_nullText.SetActive(value: false);
	}

	public void Update()
	{
		if (_isCutInPlaying)
		{
			UpdateAnimation();
		}
	}

	public void OnDestroy()
	{
		// Stops a pending PlayCutIn so that it cannot resume against the references cleared below.
		StopAllCoroutines();
		_nullCutIn = null;
		_nullChain = null;
		_nullText = null;
		_charaSprites = null;
		_cutInAnim = null;
		_chainAnim = null;
		_textAnim = null;
		_chainNum = null;
		_textLabel = null;
		_cutInAnimState = null;
		_chainAnimState = null;
		_textAnimState = null;
	}

	public void SetCutIn(BattleParam param, int chainNum)
	{
		StartCoroutine(PlayCutIn(param, chainNum));
	}

	public bool IsCutInEnd()
	{
		return !_isCutInPlaying;
	}

	private IEnumerator PlayCutIn(BattleParam param, int chainNum)
	{
		InterfaceManager interface_manager = InterfaceManager.Get();
		CharaTexManager tex_manager = interface_manager.GetCharaTexManager();
		// the prefab's character picture and play time
		if (_charaSprites == null || _charaSprites.Length == 0)
		{
			_charaSprites = new UITexture[] { NGUITools.AddChild<UITexture>(_nullCutIn) };
			_charaSprites[0].name = "_charaSprites";
			_animationTime = 2f;
		}
		Texture loadedTex = tex_manager.GetBodyTexture(param.cid);
		// Polls once per frame until the texture manager returns the body texture for this cid;
		// nothing is shown before then.
		while (loadedTex == null)
		{
			yield return null;
			loadedTex = tex_manager.GetBodyTexture(param.cid);
		}
		_charaSprites[0].mainTexture = loadedTex;
		_nullCutIn.SetActive(value: true);
		string skillText = param.skillText;
		if (skillText != null && skillText.Length > 0)
		{
			_nullText.SetActive(value: true);
			_textLabel.text = skillText;
		}
		// A single skill shows no chain logo; for example, chainNum 3 selects entry 1 of
		// _chainNumName.
		if (chainNum >= 2)
		{
			_nullChain.SetActive(value: true);
			_chainNum.spriteName = _chainNumName[chainNum - 2];
		}
		StartAnimation();
		// Achievement progress is skipped during tutorials; chains of exactly 3 and exactly 5 each
		// report 100 to their own tag.
		if (!TutorialManager.IsTutorial())
		{
			if (chainNum == 3)
			{
				AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_17, 100f);
			}
			if (chainNum == 5)
			{
				AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_18, 100f);
			}
		}
		interface_manager.GetBattleGUI().PauseGame(pause: true);
		yield return null;
	}

	private void StartAnimation()
	{
		// Real time is used as the clock because UpdateAnimation advances the states only while
		// the battle is paused.
		_animStartTime = Time.realtimeSinceStartup;
		_cutInAnim.Play();
		_chainAnim.Play();
		_textAnim.Play();
		_cutInAnimState.time = 0f;
		_chainAnimState.time = 0f;
		_textAnimState.time = 0f;
		_isCutInPlaying = true;
	}

	private void UpdateAnimation()
	{
		// Each frame, all three animation states are set to the same elapsed real time, so they
		// stay in step whatever the game time. While the battle is not paused, this code does not
		// set their time at all.
		if (BattleManager.Get().IsPause())
		{
			float time = Time.realtimeSinceStartup - _animStartTime;
			_cutInAnimState.time = time;
			_chainAnimState.time = time;
			_textAnimState.time = time;
			if (time >= _animationTime)
			{
				// The finish runs in this order: unpause, clear the playing flag so IsCutInEnd
				// turns true, hide the parts, reset the camera zoom, then play the barricade tween
				// after a 0.5 s delay over 0.5 s.
				InterfaceManager.Get().GetBattleGUI().PauseGame(pause: false);
				_isCutInPlaying = false;
				_nullCutIn.SetActive(value: false);
				_nullChain.SetActive(value: false);
				_nullText.SetActive(value: false);
				CameraManager.Get().ResetZoom();
				InterfaceManager.Get()._alphaBarricade.duration = 0.5f;
				InterfaceManager.Get()._alphaBarricade.delay = 0.5f;
				InterfaceManager.Get()._alphaBarricade.Play(true);
			}
		}
	}
}
