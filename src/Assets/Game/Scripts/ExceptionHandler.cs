/*
 * Shows the stored error message and stack trace in two labels when the scene starts, placing the
 * stack label just below the message label, then pauses any running battle and breaks into the
 * editor.
 */
using UnityEngine;

public class ExceptionHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {
		var errorLabel = GameObject.Find("Panel/ExceptionLabel");
		UILabel errorLabelObj = null;
		if (errorLabel){
			errorLabelObj = errorLabel.GetComponent<UILabel>();
		}
		var stackLabel = GameObject.Find("Panel/ExceptionStack");
		UILabel stackLabelObj = null;
		if (stackLabel){
			stackLabelObj = stackLabel.GetComponent<UILabel>();
		}
		if (errorLabelObj && stackLabelObj){
			errorLabelObj.text = AppInit.logMsg;
			var pos = errorLabel.transform.position;
			// The offset grows with the message label's relative height, scaled by 50/640.
			pos.y = pos.y - ((float)errorLabelObj.relativeSize.y) * 50.0f/640.0f;
			stackLabel.transform.position = pos;
			stackLabelObj.text = AppInit.stackMsg;
		}

		if (BattleManager.Get()){
			BattleManager.Get().PauseGame(true);
			Debug.Break();
		}
	}
}
