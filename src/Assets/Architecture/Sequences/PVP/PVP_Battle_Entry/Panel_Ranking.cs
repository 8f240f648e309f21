using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The PVP battle entry panel.
/// </summary>
public class Panel_Ranking : MonoBehaviour
{
    [SerializeField]
    private UILabel m_reset = null;
    [SerializeField]
    private UILabel m_dailyReward = null;
    [SerializeField]
    private UILabel m_rankingLabel = null;
    [SerializeField]
    private UILabel m_pointslabel = null;
    [SerializeField]
    private UILabel m_coinslabel = null;
    [SerializeField]
    private GameObject m_template = null;

    private double m_resetTime = 0d;
    private double m_rewardTime = 0d;

    private uint m_ranking = 0;
    private uint m_points = 0;
    private uint m_coins = 0;

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        // Both timers start at 86399 s, one second short of a day, which shows as 23:59. Ranking,
        // points and coins start at zero.
        Init(86399d, 86399d, 0, 0, 0);
        DisplayText();
        StartCoroutine(CountDownMinute());
    }

    /// <summary>
    /// Init the specified resetTime, rewardTime, ranking and points.
    /// </summary>
    /// <param name="resetTime">Reset time.</param>
    /// <param name="rewardTime">Reward time.</param>
    /// <param name="ranking">Ranking.</param>
    /// <param name="points">Points.</param>
    /// <param name="coins">Coins.</param>
    public void Init(double resetTime, double rewardTime, uint ranking, uint points, uint coins)
    {
        m_resetTime = resetTime;
        m_rewardTime = rewardTime;
        m_ranking = ranking;
        m_points = points;
        m_coins = coins;
    }

    /// <summary>
    /// Converts seconds to a display string.
    /// </summary>
    /// <returns>The time.</returns>
    /// <param name="seconds">Seconds.</param>
    private string ConvertTime(double seconds)
    {
        // Anything strictly over one day shows as a day count. Convert.ToInt32 rounds to the
        // nearest value, with ties going to even, so 129600 s (1.5 days) reads "2 days".
        if (seconds > 86400d)
        {
            var hours = Convert.ToInt32(seconds / 86400d);
            return hours.ToString() + " days";
        }
        else
        {
            // Under a day, only hours and minutes are shown: 3725 s reads 01:02 and the seconds
            // are dropped.
            TimeSpan interval = TimeSpan.FromSeconds(Convert.ToDouble(seconds));
            return string.Format("{0:D2}:{1:D2}", interval.Hours, interval.Minutes);
        }
    }

    /// <summary>
    /// Display PVP BattleEntry Text.
    /// </summary>
    private void DisplayText()
    {
        if (m_reset != null)
        {
            m_reset.text = ConvertTime(m_resetTime);
        }
        if(m_dailyReward != null)
        {
            m_dailyReward.text = ConvertTime(m_rewardTime);
        }
    }

    /// <summary>
    /// Counts down according to minute
    /// </summary>
    private IEnumerator CountDownMinute()
    {
        // This loop never exits, so Unity stops it only when this object is disabled or destroyed.
        // Each pass takes a full minute off both timers.
        while (true)
        {
            yield return new WaitForSeconds(60f);
            m_resetTime -= 60d;
            m_rewardTime -= 60d;
            DisplayText();
        }
    }
}
