/*
 * Shows a sliding panel that lists reserve characters able to swap in for one on-field character,
 * and passes the player's pick on. InitSideCharacters rebuilds one SideCharaItem per candidate
 * under the grid and remembers which character is to be replaced. A click on an item calls back
 * into SelectCharacter, which dismisses the panel and requests the switch. The panel's state
 * follows the tween: a forward play marks it PanelIn, a backward play marks it Dismiss, and the
 * tween callback then hides it as PanelOut.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelSideCharacter : MonoBehaviour
{
	public enum PanelState
	{
		PanelIn,
		PanelOut,
		BringIn,
		Dismiss,
		Max
	}

	public TweenPosition _tweenPanel;

	public UIGrid _uiGrid;

	private PanelState _state;

	private CharaBehavior _switchTarget;

	private List<SideCharaItem> _sideCharaItems = new List<SideCharaItem>();

	private void Awake()
	{
		// Max marks a panel that has never been shown; the panel object stays inactive until
		// InitSideCharacters activates it.
		_state = PanelState.Max;
		_switchTarget = null;
		_tweenPanel.gameObject.SetActive(false);
	}

	public PanelState GetState()
	{
		return _state;
	}

	private void Update()
	{
		if (_state == PanelState.BringIn)
		{
			BringPanelIn();
		}
	}

	public void InitSideCharacters(List<CharaBehavior> subChara, CharaBehavior switchTarget)
	{
		_switchTarget = switchTarget;
		_tweenPanel.gameObject.SetActive(true);
		foreach (SideCharaItem sideCharaItem in _sideCharaItems)
		{
			if (sideCharaItem != null)
			{
				// DestroyImmediate removes the old items within this frame, so the Reposition
				// below lays out only the new ones. A deferred Destroy would leave the old items
				// in the grid until the frame ends.
				Object.DestroyImmediate(sideCharaItem.gameObject);
			}
		}
		_sideCharaItems.Clear();
		int count = subChara.Count;
		for (int i = 0; i < count; i++)
		{
			GameObject gameObject = NGUITools.AddChild(_uiGrid.gameObject, Resources.Load("2D/Prefab/Battle/ReserveChara03") as GameObject);
			gameObject.name = gameObject.name + "_" + i;
			SideCharaItem component = gameObject.GetComponent<SideCharaItem>();
			_sideCharaItems.Add(component);
			component.SetSideCharacter(this, subChara[i]);
		}
		_uiGrid.Reposition();
	}

	public void SelectCharacter(CharaBehavior chara)
	{
		Dismiss();
		PlayerManager.Get().RequestSwitch(_switchTarget, chara);
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
	}

	public void OnClickClose()
	{
		Dismiss();
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
	}

	public void BringPanelIn()
	{
		_tweenPanel.Play(forward: true);
		_state = PanelState.PanelIn;
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
	}

	public void Dismiss()
	{
		_tweenPanel.Play(forward: false);
		_state = PanelState.Dismiss;
	}

	private void TweenEventReceiver()
	{
		// Only a finished backward play hides the panel; the same callback after a forward play
		// leaves PanelIn as it is.
		if (_state == PanelState.Dismiss)
		{
			_state = PanelState.PanelOut;
			_tweenPanel.gameObject.SetActive(false);
		}
	}
}
