/// <summary>
/// Plain data for VIP levels: each has a prysma threshold, a lock flag and a bonus list; a bonus is
/// active only when active is 1.
/// </summary>
public class daVIPBonus
{
    public string bonus_code;
    public float value;
    public int active;

    public bool isActive
    {
        get
        {
            return active == 1;
        }
    }
}

public class daVIPLevelInfo
{
    public int level;
    public int purchase_prysma;
    public int required_prysma;
    public int islock;
    public daVIPBonus[] bonus;
}

public class daVIPInfo
{
    public daVIPLevelInfo[] vip_bonus;
}
