/*
 * Runs a prompt through a scale tween: Awake makes the tween grow from zero and report to
 * TweenCallback, OK and close play a sound and reverse the tween, and subclasses override the
 * callback.
 */
using UnityEngine;

public class TweenScalePrompt : MonoBehaviour
{
	private void Close()
	{
		GetComponent<UITweener>().Play(forward: false);
	}

	private void Awake()
	{
		// the prefab's scale tween reports to the prompt
		TweenScale tween = GetComponent<TweenScale>();
		tween.from = Vector3.zero;
		tween.eventReceiver = gameObject;
		tween.callWhenFinished = "TweenCallback";
		tween.enabled = false;
		GetComponent<UITweener>().gameObject.SetActive(value: true);
	}

	public virtual void OnOK()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		Close();
	}

	public virtual void OnClose()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		Close();
	}

	public virtual void TweenCallback()
	{
	}
}
