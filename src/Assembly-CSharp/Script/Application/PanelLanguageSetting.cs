/*
 * Runs the language picker. Start adds generated buttons until the arrays reach the German entry,
 * resets every background to the normal sprite, disables the German button and highlights the
 * current language. SelectLanguage is the message target of the generated buttons. It moves the
 * highlight to the index carried in the button's name. For a different language it asks for
 * confirmation, then stores the choice, clears cached text, assets and saved data, and switches to
 * the title sequence.
 */
using System;
using System.IO;
using UnityEngine;

public class PanelLanguageSetting : MonoBehaviour
	{
		/// <summary>
		/// Language index read once in Start; used only to place the first highlight.
		/// </summary>
		private int language;
		
		public UISprite[] _btnLanguageBG;
		public UIButton[] _btnLanguage;
		
		private readonly string selectedBG = "main_gui_sel_box_04_Highlighted";
		private readonly string normalBG = "main_gui_sel_box_04";
		
		
		private void Start ()
		{
			this.language = (int)Text.Language;
			for(int i = this._btnLanguage.Length; i <= (int)Language.GERMAN; i++) {	// the prefab's buttons "<language>_<n>" (English, French, German)
				// The name ends in "_<index>" because SelectLanguage reads the number after the
				// last underscore; index 2 gives a name ending "_2".
				UIButtonMessage msg = NGUITools.AddChild(this.gameObject).AddComponent<UIButtonMessage>(); msg.name = (Language)i + "_" + i; msg.target = this.gameObject; msg.functionName = "SelectLanguage";
				this._btnLanguage = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(this._btnLanguage, msg.gameObject.AddComponent<UIButton>()));
				this._btnLanguageBG = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(this._btnLanguageBG, msg.gameObject.AddComponent<UISprite>()));
			}
			
			foreach(var bg in this._btnLanguageBG)
			{
				bg.spriteName = normalBG;
			}
			
			this._btnLanguage[System.Convert.ToInt32(Language.GERMAN)].isEnabled = false;
			// The background array is indexed by the language's enum value, so the enum order must
			// match the button order.
			this._btnLanguageBG[this.language].spriteName = selectedBG;
		}
		
		// Update is called once per frame
		private void Update ()
		{
			
		}
		
		private void SelectLanguage(GameObject obj)
		{
			// Takes the text after the last underscore; when it is not a number, TryParse leaves
			// idx at 0, which selects the first button.
			string name = obj.name.Substring(obj.name.LastIndexOf ('_') + 1);
			
			int idx = 0;
			int.TryParse(name, out idx);
			if(idx < 0 || idx >= this._btnLanguageBG.Length)
			{
				return;
			}
			
			foreach(var bg in this._btnLanguageBG)
			{
				bg.spriteName = normalBG;			
			}
			
			// The highlight moves before any confirmation; choosing the language already in use
			// stops below without a dialog.
			this._btnLanguageBG[idx].spriteName = selectedBG;
			
			if(idx == (int)Text.Language)
			{
				return;
			}
			
			
			var dialog = NGUITools.AddChild(this.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			dialog.transform.localPosition = new Vector3(0.0f, 0.0f, -200.0f);
			PanelCommonDialog _cmDialog = dialog.GetComponent<PanelCommonDialog>();
			_cmDialog.SetCommonDialog(delegate(bool result)
			{
				if(result)
				{
					Text.Language = (Language)idx;
					// Releases loaded bundles and clears the text-loaded flags so later loads read
					// content for the new language.
					AssetBundleManager.Get().ReleaseAll(true);
					ServerProvider.forceUpdate = true;
					PlayerPrefs.SetInt("forceupdate", 1);
					PartyManager.typeTxtLoaded = false;
					PartyManager._filterTextLoaded = false;
					TipsText.Init();
					FirstDesc.ReloadDesc();

					string lang = Text.Language.ToString();
					PlayerPrefs.SetString("CUR_LANG", lang);
					PlayerPrefs.SetInt("HD", -1);
					PlayerPrefs.Save();

					string dramaPath = FileLoader.GetDocumentsPath() + "/drama.data2";
					File.Delete(dramaPath);

					GameObject go = GameObject.FindGameObjectWithTag("AtlasReplacer");
					if (go != null)
					{	Destroy(go); }
					go = GameObject.FindGameObjectWithTag("FontReplacer");
					if (go != null)
					{ go.GetComponent<FontReplacer>().SwitchFont(); }

					SoundManager.GetSePlayer().PlaySE(SoundFileData.SE_TOUCH);	
					AssetBundleManager.Get().ReleaseAll(true);
					SequenceManager.ChangeSequence("TitleTop");
					_cmDialog.Dismiss(true);
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE(SoundFileData.SE_CANCEL);
					_cmDialog.Dismiss(true);
				}
			},
			PanelCommonDialog.TitleType.CommonBase, Text.Get("CHANGE_LANG_TITLE"), Text.Get("CHANGE_LANG_BODY"), 
			true, true);
			
			_cmDialog.SetCancelButtonTxt(Text.Get("U_Panel_Common_19"));
		}
	}
