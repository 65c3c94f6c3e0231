/*
 * Plays the power-up charge effect. Play activates the object and starts the Animator's main
 * state. ModifyChargeBar then hides the charge cells one at a time and sweeps the rainbow charge
 * offset from 0 to 1. IsPlaying stays true from Play until the sweep ends, and then the object
 * deactivates itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(Animator))]
public class PowerupAnimation : MonoBehaviour
{

    private Animator _animator;
    private List<GameObject> _chargeCells;
    public GameObject chargeCellsParent;
    public RainbowCharge rainbowCharge;
    public TextMeshProUGUI readyText;

    public bool IsPlaying { get; set; }
    // Use this for initialization
    void Start()
    {
        _animator = GetComponent<Animator>();
        _chargeCells = new List<GameObject>();
        foreach (Transform child in chargeCellsParent.transform)
        {
            _chargeCells.Add(child.gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Play()
    {
        if (!_animator)
        {
            _animator = GetComponent<Animator>();
        }
        // Start has not run yet if the object was inactive before Play, so the Animator and the
        // cell list are built here when they are missing.
        if (_chargeCells == null)
        {
            _chargeCells = new List<GameObject>();
            foreach (Transform child in chargeCellsParent.transform)
            {
                _chargeCells.Add(child.gameObject);
            }
        }
        _animator.StopPlayback();
        gameObject.SetActive(true);
        _animator.Play("main");
        IsPlaying = true;
    }

    public void EndAnimation()
    {

    }

    public void ModifyChargeBar()
    {
        StartCoroutine(ModifyChargeBarCoroutine());
    }
    IEnumerator ModifyChargeBarCoroutine()
    {
        for (var i = 0; i < _chargeCells.Count; i++)
        {
            _chargeCells[i].SetActive(false);
            // Each wait lasts at least one frame, so at most one cell disappears per frame.
            yield return new WaitForSeconds(0.01f);
        }
        var chargeOffset = 0f;
        while (chargeOffset < 1f)
        {
            rainbowCharge.chargeOffset = chargeOffset;
            // Adding twice the frame time makes the sweep last about half a second, for example
            // about 30 frames at 60 fps.
            chargeOffset += Time.deltaTime  * 2f;

            yield return null;
        }
        // The loop exits on its last value below 1, so this sets the final value to exactly 1.
        rainbowCharge.chargeOffset = 1f;
        IsPlaying = false;
        gameObject.SetActive(false);

    }
}
