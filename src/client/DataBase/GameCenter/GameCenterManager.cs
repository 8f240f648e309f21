/*
 * Keeps one persistent GameObject that wraps Unity's Social API, backed by Google Play Games, for
 * sign-in, leaderboard and achievement screens. MakeAlive finds or creates the instance and then
 * tries sign-in. It activates the Play Games platform and boots achievements only when it has to
 * create the object itself. Each failed sign-in raises a refusal counter kept in PlayerPrefs. Once
 * that counter reaches three, AuthenticateWithCheck stops prompting and reports failure at once.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GameCenterManager : MonoBehaviour
{
    /// <summary>
    /// Null until MakeAlive runs, so Instance can return null before then.
    /// </summary>
    private static GameCenterManager s_instance = null;
    private static GameObject s_gameObject = null;
    private Action<bool> s_authenticatedCallback;

    public static event Action OnGameCenterDidLogout = delegate { };

    public static GameCenterManager Instance
    {
        get { return s_instance; }
    }

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    #region GAMECENTER LOGIC
    public static void MakeAlive()
    {
        if (s_instance == null)
        {
            s_instance = (FindObjectOfType(typeof(GameCenterManager))) as GameCenterManager;
            if (s_instance == null)
            {
                s_gameObject = new GameObject("GameCenterManager");
                s_instance = s_gameObject.AddComponent<GameCenterManager>();

                PlayGamesPlatform.Activate();
                AchievementManager.Boot();
            }
        }

        // Runs on every call, even when the instance already existed. A short-circuited failure
        // also lands here, so the counter keeps growing past three (3, 4, 5…).
        s_instance.AuthenticateWithCheck((bool success) => {
            if(!success) {
                s_instance.UpdateRefusedCount();
            }
        });
    }

    private static readonly string LEADERBOARDID = "leaderboard1";

    private static string AuthenticateRefusedKey = "UserCancelledGameCenterLogin";

    public bool IsUserAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    public void AuthenticateUser(Action<bool> completionHandler)
    {
        // When the user is already signed in, completionHandler is never invoked, so callers must
        // not wait on it in that case.
        if( !IsUserAuthenticated()) {
            Social.localUser.Authenticate(completionHandler);
        }
    }

    /// <summary>
    /// A missing key starts the count at 1; otherwise it adds one to the stored value. Save writes
    /// it to disk at once, so the count survives a restart. In this class the count only ever goes
    /// up.
    /// </summary>
    public void UpdateRefusedCount() {
        if(PlayerPrefs.HasKey(AuthenticateRefusedKey)) {
            int refusedCount = PlayerPrefs.GetInt(AuthenticateRefusedKey) + 1;
            PlayerPrefs.SetInt(AuthenticateRefusedKey, refusedCount);
        }
        else {
            PlayerPrefs.SetInt(AuthenticateRefusedKey, 1);
        }
        PlayerPrefs.Save();
    }

    public void GameCenterAuthenticateCallback(bool result) {
        if(!result) {
            UpdateRefusedCount();
        }
    }

    public void AuthenticateWithCheck( Action<bool> completionHandler)
    {
        if(PlayerPrefs.HasKey(AuthenticateRefusedKey)) {
            int refusedCount = PlayerPrefs.GetInt(AuthenticateRefusedKey);
            if(refusedCount >= 3) {
                ///3回以上ユーザーがキャンセルボタンを押下したときは認証に失敗したとして
                ///コールバック内で処理を行わず直ちにコールバックを返す
                completionHandler(false);
                return;
            }
        }

        AuthenticateUser(completionHandler);
    }

    public void ReportScore(long scoreToReport, Action<bool> completionHandler)
    {
    }

    public void ShowLeaderboardUI()
    {
        if(IsUserAuthenticated()) {
            UnityEngine.Social.ShowLeaderboardUI();
        }
    }

    public void OnGameCenterFinishLogout()
    {
        // Subscribers are optional: the empty default delegate means raising the event with no
        // listeners does not throw.
        OnGameCenterDidLogout();
    }

    #endregion //---------------------------------------------

    #region GAMECENTER ACHIEVEMENT

    public void UpdateAchievement(string pAchievementId, float pProgress)
    {
        // The outcome is only logged; a failed report is not retried or passed back to the caller.
        Social.ReportProgress(pAchievementId, pProgress, success => {
            Debug.Log(success ? "Reported achievement" : "Failed to report achievement");
        });
    }

    public void ShowAchievementsOverlay()
    {
        Social.ShowAchievementsUI();
    }

    #endregion
}
