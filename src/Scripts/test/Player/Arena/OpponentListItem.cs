/*
 * Fills one opponent row from a daPlayerInfo: points, name, the win streak after the Arena_Label29
 * text, and the first main card as level, job plate, job icon and icon.
 */
using UnityEngine;

public class OpponentListItem : MonoBehaviour {
    [SerializeField]
    private UILabel _oppName;
    [SerializeField]
    private UILabel _oppPoints;
    [SerializeField]
    private UILabel _winStreak;
    [SerializeField]
    private UITexture _IconTexture;
    [SerializeField]
    private UILabel _charRank;
    [SerializeField]
    private UISprite _plate;
    [SerializeField]
    private UISprite _jobIcon;

    public void Init(daPlayerInfo challenger) {
        _oppPoints.text = challenger.points.ToString();
        _oppName.text = challenger.name.ToString();
		_winStreak.text = Text.Get("Arena_Label29") + " " + challenger.win_streak.ToString();

        // main[0] must exist, because nothing here checks for an empty party.
        daArenaCard arenaCardData = challenger.party.main[0];
        _charRank.text = arenaCardData.lv.ToString();

        charaParameter charaParam = DataManager.chara.get(arenaCardData.card_id);

        _plate.spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
        _jobIcon.spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];

        string TextureName = string.Format("cha_2d_icon_{0:D5}", arenaCardData.card_id);
        // An empty icon is set before the download starts: the plain one for English, and the _fr
        // one for any other language.
        _IconTexture.mainTexture = Text.Language == Language.ENGLISH ?
			Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D :
			Resources.Load("2D/Texture/Card/cha_2d_icon_empty_fr") as Texture2D;
        AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);
        StartCoroutine(
            Utility.DownloadTexture(TextureName, _IconTexture)
        );
    }
}
