/*
 * Plays the book's open animation and hides the right edge until half the clip has elapsed. It
 * then shows the edge again and raises the ready flag that callers poll through IsReady.
 */
using UnityEngine;

public class BookController : MonoBehaviour
{
	public GameObject _bookEdgeR;
	
	private Animation _openAnim;
	
	private bool _isReady;
	
	void Awake()
	{
		_openAnim = null;
		_isReady = false;
	}
	
	public void OpenBook()
	{
		gameObject.SetActive(true);
		if(_openAnim == null)
			_openAnim = gameObject.GetComponent<Animation>();
		
		_bookEdgeR.SetActive(false);
		_openAnim.Play();
		Invoke("SetReadyFlg", _openAnim.clip.length * 0.5f); // the open clip's animation event
	}
	
	public void HideCover()
	{
		gameObject.SetActive(false);
	}
	
	public bool IsReady()
	{
		return _isReady;
	}
	
	public bool IsOpened()
	{
		// Needs OpenBook to have fetched the Animation first; true once the clip has stopped,
		// whether it ended or was stopped.
		return !_openAnim.isPlaying;
	}
	
	public void ForceOpen()
	{
		_openAnim.Stop();
		_openAnim.gameObject.SampleAnimation(_openAnim.clip, _openAnim.clip.length);
	}
	
	public void SetReadyFlg()
	{
		_bookEdgeR.SetActive(true);
		_isReady = true;
	}
}
