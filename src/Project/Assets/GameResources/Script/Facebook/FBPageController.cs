using UnityEngine;

/// <summary>
/// Only holds inspector references to the paging buttons and label.
/// </summary>
public class FBPageController : MonoBehaviour {
	
	public UIButton leftButton;
	public UIButton rightButton;
	public UILabel label;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Initialize () {
	}
}
