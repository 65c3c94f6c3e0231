using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugManager : MonoBehaviour
{
    public UserAchievements achievements;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ResetAchievements()
    {
        if (achievements)
        {
            achievements.reset = true;
            achievements.Initialise();
            achievements.reset = false;
        }
    }
}
