using UnityEngine;

public class TweenScalePrompt : MonoBehaviour
{
	private void Close()
	{
		GetComponent<UITweener>().Play(forward: false);
	}

	private void Awake()
	{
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
