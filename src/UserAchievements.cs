/*
 * Owns the list of achievement definitions and builds an index from id to list position, once.
 * When the user is signed in to the social platform, it waits for LoadAchievements to deliver the
 * remote states before initialising each definition. Otherwise it initialises them at once with no
 * remote data. IsInitialised only becomes true after that, and GetAchievement needs the index, so
 * callers should wait on that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SocialPlatforms;

public class UserAchievements : MonoBehaviour {

    public UserStats stats;
    public UserInventory inventory;
    public List<UserAchievementDefinition> store;
    public bool reset = false;

    private Dictionary<UserAchievementId, int> _index;
    private bool _isInitialised = false;

    public void Initialise() 
    {
        if (_isInitialised) return;

        _index = new Dictionary<UserAchievementId, int>();

        if (reset)
        {
            // reset wipes every PlayerPrefs key, not just achievement ones, before anything is
            // loaded.
            PlayerPrefs.DeleteAll();
        }

        if (Social.localUser.authenticated)
        {
            Social.LoadAchievements(OnLoadAchievements);
        }
        else
        {
            for (var i = 0; i < store.Count; i++)
            {
                store[i].Initialise(stats, inventory, null);
                // Dictionary.Add throws if two definitions in the store share an Id.
                _index.Add(store[i].Id, i);
            }
            _isInitialised = true;
        }
    }

    public void UpdateAll()
    {
        foreach (var achievement in store)
        {
            achievement.CheckAll();
            achievement.UpdatePrefs();
        }
    }

    public bool IsInitialised { get {
            return _isInitialised;
        }
    }

    public UserAchievementDefinition GetAchievement(UserAchievementId id)
    {
        // Returns null for ids that are not in the store.
        if (_index.ContainsKey(id))
        {
            return store[_index[id]];
        }

        return null;
    }


    private void OnLoadAchievements(IAchievement[] achievements)
    {
        try {
        Debug.Log("2");
        
        for (var i = 0; i < store.Count; i++){

        Debug.Log("3 - " + i);

        store[i].Initialise(stats, inventory, achievements);
        _index.Add(store[i].Id, i);

        }

        _isInitialised = true;
        } catch (System.Exception ex) {
        Debug.Log(ex.Message);
        _isInitialised = true;
        }
    }


    /// <summary>
    /// Counts down the delay in scaled frame time, then requests the social achievements through
    /// the same callback.
    /// </summary>
    private IEnumerator LoadAchievementsCoroutine(float delay)
    {
        Debug.Log("1");

        while (delay > 0.0f)
        {
            delay -= Time.deltaTime;
            yield return null;
        }

        try {
        Social.LoadAchievements(OnLoadAchievements);
        } catch (System.Exception ex) {
        Debug.Log(ex.Message);
        }
    }
	
}
