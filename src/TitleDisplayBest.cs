/*
 * Shows the player's personal best once, after the social layer reports that it is ready. If the
 * local user is signed in, it asks the leaderboard for that user's own entry and writes the value
 * when the asynchronous load returns. If the load fails, or nobody is signed in, it falls back to
 * the stored game-high count from UserStats. The _isUpdate flag limits the work to a single pass
 * after Start.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using TMPro;

public class TitleDisplayBest : MonoBehaviour
{
    private UserStats _stats;
    /// <summary>
    /// Set in Start and cleared after the first pass, so Update only ever sends one leaderboard
    /// request.
    /// </summary>
    private bool _isUpdate;

    private void Start()
    {
        _stats = FindObjectOfType<UserStats>();
        _isUpdate = true;
    }

    void Update()
    {
        if (_isUpdate && SocialManager.Initialized)
        {
            var textMesh = GetComponentInChildren<TextMeshProUGUI>();

            if (Social.localUser.authenticated)
            {
                var leaderboardScore = Social.CreateLeaderboard();
                leaderboardScore.id = LeaderboardManager.SocialLeaderboardId;
                // The filter holds only the local user's id, so the request is for that player's
                // single entry.
                leaderboardScore.SetUserFilter(new string[] { Social.localUser.id });

                leaderboardScore.LoadScores(
                    (loaded) => {
                        if (loaded)
                        {
                            if (textMesh)
                            {
                                textMesh.text = string.Format("<size=8>Personal Best\n\n<color=yellow><size=14>{0}", leaderboardScore.localUserScore.value);
                            }
                        }
                        else
                        {
                            textMesh.text = string.Format("<size=8>Personal Best\n\n<color=yellow><size=14>{0}", _stats.GetStat(UserStatId.people_saved, UserStatScope.game_high));
                        }
                    }
                );
            }
            else
            {
                textMesh.text = string.Format("<size=8>Personal Best\n\n<color=yellow><size=14>{0}", _stats.GetStat(UserStatId.people_saved, UserStatScope.game_high));
            }

            // Cleared as soon as the request is sent, not when it returns, so later frames send no
            // repeat requests while the callback is still pending.
            _isUpdate = false;
        }
    }
}
