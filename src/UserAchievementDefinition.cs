/*
 * Defines one achievement as a ScriptableObject. Initialise restores its completion flag from
 * PlayerPrefs under a key built from the signed-in user id, or "$" when signed out, and sets it to
 * true if the matching social achievement is already complete. Initialise must run before CheckAll
 * or UpdatePrefs, because it hands the shared stats and inventory to each criterion and loads
 * their saved counts. CheckAll combines every criterion with AND. UpdatePrefs saves the flag and
 * the counts, then reports 100% to the social service when the user is signed in and the
 * achievement is complete.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;


public class UserAchievementDefinition : ScriptableObject
{

    private UserStats _stats;
    private UserInventory _inventory;


    private string _userId;

    private IAchievement _socialAchievement;

    public UserAchievementId Id;

    public string Description;

    public bool IsCompleted;

    public string storeId;
    public string googleId;

    public Sprite defaultImage;

    public Sprite completedImage;

    public List<BaseCriteria> Criteria;

    public void Initialise(UserStats stats, UserInventory inventory, IAchievement[] socialAchievements)
    {
        _stats = stats;
        _inventory = inventory;

        Debug.Log("4");

       
        if (Social.localUser.authenticated){
            _userId = Social.localUser.id;
        }
        else
        {
            _userId = "$";
        }

        // The same key format is rebuilt in UpdatePrefs, so both must keep the user id and Id in
        // the same order.
        var completeKey = string.Format("{0}_achievement_{1}:complete", _userId, Id);
        var hasCompleted = PlayerPrefs.GetInt(completeKey, 0);

        IsCompleted = hasCompleted == 0 ? false : true;

        // Check social acheivements first
        if (socialAchievements != null) {
            Debug.Log("5");

            // SingleOrDefault throws if two social entries share googleId; when none matches, the
            // local flag stands.
            var socialAchievement = socialAchievements.SingleOrDefault(f => f.id == googleId);

            if (socialAchievement != null){
                Debug.Log("6 - achievement exists: ");

                // Check if social result overrides local result
                _socialAchievement = socialAchievement;

                if (socialAchievement.completed){
                    IsCompleted = true;
                }
            }
        }

        // Intiailise all criteria
        if (!IsCompleted){
            for (var i = 0; i < Criteria.Count; i++) {
                Criteria[i].Stats = _stats;
                Criteria[i].Inventory = _inventory;
                Criteria[i].Initialise(string.Format("{0}_{1}", _userId, Id.ToString()));
            }
        }
    }

    public bool CheckAll()
    {
        if (IsCompleted) return true;

        var complete = true;

        foreach (var criteria in Criteria)
        {
            // &= still evaluates every criterion after a false one, so each criterion keeps
            // advancing its own count.
            complete &= criteria.Check();
        }

        IsCompleted = complete;

        return complete;
    }

    public void UpdatePrefs()
    {
        var completeKey = string.Format("{0}_achievement_{1}:complete", _userId, Id);
        PlayerPrefs.SetInt(completeKey, IsCompleted ? 1 : 0);

        for (var i = 0; i < Criteria.Count; i++) {
            Criteria[i].UpdatePref();
        }

        // Update achievement to google play
        if (Social.localUser.authenticated && IsCompleted)
        {
            // Without a loaded social entry, a new achievement object is created and given
            // googleId before progress is reported.
            if (_socialAchievement == null)
            {
                _socialAchievement = Social.CreateAchievement();
                _socialAchievement.id = googleId;
            }

            _socialAchievement.percentCompleted = 100.0f;
            _socialAchievement.ReportProgress((complete) => {
                if (complete)
                {
                    Debug.LogFormat("Achievement {0} completed!",_socialAchievement.id);
                }
            });
        }
    }
}
