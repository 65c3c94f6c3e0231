/*
 * Fills a scrolling list with leaderboard rows through the Load coroutine, which the filter
 * toggles restart. Load turns the toggles into a time and user scope and clears the old rows.
 * Signed out, it shows one local row built from a saved stat. Signed in, it queries the player's
 * own rank, then the top 25 scores and their profiles, waiting on each callback by polling a flag.
 * Finally it scrolls the view toward the player's row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class LeaderboardManager : MonoBehaviour
{
    public LeaderboardEntry entryTemplate;
    public TextMeshProUGUI loginText;
    public GameObject content;
    public GameObject loadingPanel;
    public UserStats stats;
    public Toggle todayFilter;
    public Toggle weeklyFilter;
    public Toggle allTimeFilter;
    public Toggle friendsToggle;
    public int LastScore { get; set; } = 0;

    public static string SocialLeaderboardId = "YOUR_LEADERBOARD_ID";

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public IEnumerator Load()
    {
        loadingPanel.SetActive(true);
        Range range = new Range(1, 25);

        TimeScope scope = TimeScope.AllTime;
        UserScope userScope = UserScope.Global;
        // The time scope is read only when all three toggles are assigned. All-time wins over
        // weekly, weekly wins over today, and with none on it stays all-time.
        if(todayFilter && weeklyFilter && allTimeFilter)
        {
            if(allTimeFilter.isOn)
            {
                scope = TimeScope.AllTime;
            }
            else if(weeklyFilter.isOn)
            {
                scope = TimeScope.Week;
            }
            else if(todayFilter.isOn)
            {
                scope = TimeScope.Today;
            }
        }
        // A missing friends toggle leaves the scope global.
        if(friendsToggle)
        {
            userScope = friendsToggle.isOn ? UserScope.FriendsOnly : UserScope.Global;
        }

        // Destroy takes effect at the end of the frame, which the next yield waits out before new
        // rows are added.
        for (int i=content.transform.childCount-1; i>=0; i--)
        {
            GameObject.Destroy(content.transform.GetChild(i).gameObject);
        }

        yield return null;

        // Signed out, the sign-in prompt's parent is shown with one row ranked 1, labelled You,
        // scored with the game-high people_saved stat.
        if(!Social.localUser.authenticated)
        {
            loginText.text = "Log in to Google Play Store to view online scores";
            loginText.transform.parent.gameObject.SetActive(true);

            LeaderboardEntry entry = Instantiate(entryTemplate, content.transform);
            entry.rank.text = "1";
            entry.username.text = "You";
            entry.score.text = stats.GetStat(UserStatId.people_saved, UserStatScope.game_high).ToString();

            loadingPanel.SetActive(false);
        }
        else
        {
            loginText.transform.parent.gameObject.SetActive(false);

            ILeaderboard leaderboardLocal = Social.CreateLeaderboard();
            leaderboardLocal.id = SocialLeaderboardId;
            leaderboardLocal.timeScope = scope;
            leaderboardLocal.userScope = userScope;
            // Filtering to the local user's id leaves only that player's entry, so their rank is
            // known even when they are outside the top 25.
            leaderboardLocal.SetUserFilter(new string[]{ Social.localUser.id });
            // Stays -1 when no entry came back, which stops the extra player row from being added
            // below.
            int localRank = -1;
            bool localLoaded = false;
            leaderboardLocal.LoadScores((bool loaded) =>
                {
                    if(leaderboardLocal.scores.Length > 0)
                    {
                        localRank = leaderboardLocal.scores[0].rank;
                    }
                    localLoaded = true;
                }
            );

            // LoadScores reports through a callback, so this polls every 0.1 s. The flag is set
            // whether or not the load succeeded.
            while(!localLoaded)
            {
                yield return new WaitForSeconds(0.1f);
            }

            ILeaderboard leaderboard = Social.CreateLeaderboard();
            leaderboard.id = SocialLeaderboardId;
            leaderboard.timeScope = scope;
            leaderboard.userScope = userScope;
            leaderboard.range = range;
            // The same flag is reused to wait for the second query, so it must be reset first.
            localLoaded = false;
            int entryCount = 0;
            float normalizedVerticalPosition = 0f;

            ScrollRect scrollBar = content.GetComponentInParent<ScrollRect>();
            // Maps the Unity scopes to Play Games values: FriendsOnly becomes Social and anything
            // else Public; AllTime becomes AllTime, Today becomes Daily, and Week becomes Weekly.
            PlayGamesPlatform.Instance.LoadScores(
                SocialLeaderboardId,
                LeaderboardStart.TopScores,
                25,
                userScope == UserScope.FriendsOnly ? LeaderboardCollection.Social : LeaderboardCollection.Public,
                scope == TimeScope.AllTime ? LeaderboardTimeSpan.AllTime : (scope == TimeScope.Today ? LeaderboardTimeSpan.Daily : LeaderboardTimeSpan.Weekly),
                (LeaderboardScoreData loaded) =>
                {
                    if (loaded.Valid)
                    {
                        List<string> rankedUsers = new List<string>();
                        foreach (IScore score in loaded.Scores)
                        {
                            rankedUsers.Add(score.userID);
                        }
                        // Profiles for all ranked ids are fetched in one batch so the rows can
                        // show names and avatars.
                        Social.LoadUsers(rankedUsers.ToArray(), (IUserProfile[] users) =>
                        {
                            foreach (IScore score in loaded.Scores)
                            {
                                IUserProfile user = users.SingleOrDefault(f => f.id == score.userID);
                                // Scores with no matching profile, or with rank -1, get no row and
                                // do not count toward entryCount.
                                if (user != null && score.rank != -1)
                                {
                                    entryCount++;
                                    LeaderboardEntry entry = Instantiate(entryTemplate, content.transform);
                                    entry.rank.text = score.rank.ToString();
                                    entry.username.text = user.userName;
                                    if (user.image != null)
                                    {
                                        entry.avatar.sprite = Sprite.Create(user.image, new Rect(0.0f, 0.0f, user.image.width, user.image.height), new Vector2(0.5f, 0.5f));
                                    }
                                    entry.score.text = score.value.ToString();
                                    if (score.userID == Social.localUser.id)
                                    {
                                        entry.Selected = true;
                                        // Records how far down the list the player's row sits. For
                                        // example, the 5th shown row out of 25 scores gives 0.2.
                                        normalizedVerticalPosition = entryCount / (float)loaded.Scores.Length;
                                    }
                                    else
                                    {
                                        entry.Selected = false;
                                    }
                                }
                            }
                            // If the player is not among the loaded scores but the first query
                            // found a rank, a highlighted row for them is added at the end.
                            if(!loaded.Scores.Any(f => f.userID == Social.localUser.id) && localRank != -1)
                            {
                                LeaderboardEntry entry = Instantiate(entryTemplate, content.transform);

                                entry.rank.text = localRank.ToString();
                                if (Social.localUser.userName != null)
                                {
                                    entry.username.text = Social.localUser.userName;
                                }
                                if (Social.localUser.image != null)
                                {
                                    entry.avatar.sprite = Sprite.Create(Social.localUser.image, new Rect(0.0f, 0.0f, (Social.localUser.image as Texture2D).width, (Social.localUser.image as Texture2D).height), new Vector2(0.5f, 0.5f));
                                }
                                if(loaded.PlayerScore != null)
                                {
                                    entry.score.text = loaded.PlayerScore.value.ToString();
                                }
                                else
                                {
                                    entry.score.text = "test";
                                }                         
                                entry.Selected = true;
                            }
                            // The panel and the wait flag are released only after the profile
                            // callback finishes, not when the scores arrive.
                            loadingPanel.SetActive(false);
                            localLoaded = true;
                        });
                    }
                    else
                    {
                        // An invalid result still sets the flag; otherwise the wait loop below
                        // would never end.
                        loadingPanel.SetActive(false);
                        localLoaded = true;
                    }
                });

            while(!localLoaded)
            {
                yield return new WaitForSeconds(0.1f);
            }

            // Rebuilding the canvas and waiting a frame lets the layout size the new rows before
            // the scroll position is set.
            Canvas.ForceUpdateCanvases();
            yield return null;
            // A vertical position of 1 is the top, so the fraction is inverted: 0.2 gives 0.8,
            // near the top. If the player's row was never found among the scores, the fraction
            // stays 0 and the view stays at the top.
            scrollBar.verticalNormalizedPosition = 1 - normalizedVerticalPosition;
            Canvas.ForceUpdateCanvases();
            yield return null;
        }
    }

    /// <summary>
    /// Reloads only when the new value is true, so a toggle being switched off starts no load.
    /// </summary>
    public void OnToggleChanged(bool changed)
    {
        if(changed)
        {
            StartCoroutine(Load());
        }
    }

    /// <summary>
    /// Reloads on both states, because on and off each select a different user scope.
    /// </summary>
    public void OnToggleChangedFriends(bool changed)
    {
        StartCoroutine(Load());
    }
}
