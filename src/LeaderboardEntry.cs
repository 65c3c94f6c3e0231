/*
 * Displays one leaderboard row. While Selected is true, Update pulses the rank text's alpha down
 * and up. When Selected is false, alpha snaps back to fully opaque.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{
    public Image avatar;
    public TextMeshProUGUI rank;
    public TextMeshProUGUI username;
    public TextMeshProUGUI score;
    private bool _selected;
    private bool _fadeSwitch;
    private float _fadeRate;

    void Start()
    {
        _fadeRate = 1;
    }

    void Update()
    {
        if(_selected)
        {
            // Alpha moves by the fade rate times frame time, so a full sweep between 1 and 0 takes
            // about a second. Direction flips only once alpha passes 0 or 1.
            rank.color = new Color(rank.color.r, rank.color.g, rank.color.b, _fadeSwitch ? rank.color.a + _fadeRate*Time.deltaTime : rank.color.a - _fadeRate*Time.deltaTime);

            if(rank.color.a < 0)
            {
                _fadeSwitch = true;
            }
            else if(rank.color.a > 1)
            {
                _fadeSwitch = false;
            }
        }
        else
        {
            rank.color = new Color(rank.color.r, rank.color.g, rank.color.b, 1f );
        }       
    }

    public bool Selected
    {
        get { return _selected; }
        set { _selected = value; }
    }
}
