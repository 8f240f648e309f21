/// <summary>
/// セッション情報。
/// </summary>
public class daSession
{
	public string sid;				// セッションID
	public int uid;					// ユーザID
	public int svrtime;				// サーバーのUnix時間(秒)
	public string news;				// ニュース情報
	public string login_bonus;		// ログインボーナス情報
    public string day_to_bonus;     // 日付またぎボーナス情報
    public string help_bonus;    // ヘルプ受け取りボーナス情報
    public int offset_sec;          // Offsetタイム

	/// <summary>
	/// SID設定。
	/// </summary>
	public void setSID(string _sid)
	{
		sid = _sid;
	}

	/// <summary>
	/// UID設定。
	/// </summary>
	public void setUID(int _uid)
	{
		uid = _uid;
	}

	/// <summary>
	/// SIDを保存。
	/// </summary>
	public void saveSID()
	{
		// 端末ローカルへの保存
		UnityEngine.PlayerPrefs.SetString("SID", sid);
	}

	/// <summary>
	/// UIDを保存。
	/// </summary>
	public void saveUID()
	{
		// 端末ローカルへの保存
		UnityEngine.PlayerPrefs.SetInt("UID", uid);
	}

    /// <summary>
    /// SIDをバイト列で取得。
    /// </summary>
    public byte[] getSIDArray()
    {
        // The "INVALID" marker yields null instead of being hex-decoded. Any other value must be a
        // hex string.
        if (this.sid == "INVALID")
        {
            return null;
        }
        return this.sid.HexToBytes();
    }

	/// <summary>
	/// SIDを取得。
	/// </summary>
	public string getSID()
	{
		return sid;
	}

	/// <summary>
	/// ニュース存在チェック。
	/// </summary>
	public bool hasNews
	{
		get
		{
			// Null and empty both mean "nothing to show". setNewsShown clears to null so this
			// turns false after display. The login and help bonus checks follow the same rule.
			if(news == null)
			{
				return false;
			}
			if(news == string.Empty)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// ニュース表示済み設定。
	/// </summary>
	public void setNewsShown()
	{
		news = null;
	}

	/// <summary>
	/// ログインボーナス存在チェック。
	/// </summary>
	public bool hasLoginBonus
	{
		get
		{
			if(login_bonus == null)
			{
				return false;
			}
			if(login_bonus == string.Empty)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// ログインボーナス表示済み設定。
	/// </summary>
	public void setLoginBonusShown()
	{
		login_bonus = null;
	}

    /// <summary>
    /// ヘルプボーナス存在チェック。
    /// </summary>
    public bool hasHelpBonus
    {
        get
        {
            if (help_bonus == null)
            {
                return false;
            }
            if (help_bonus == string.Empty)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// ヘルプボーナス表示済み設定。
    /// </summary>
    public void setHelpBonusShown()
    {
        help_bonus = null;
    }
}
