/*
 * When an animator state exits, picks a value from Unity's random generator and stores it in the
 * animator's ArcadeAnimSelect integer parameter.
 */
using UnityEngine;
using System;

public class ArcadeAnimSelector : StateMachineBehaviour {
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // The seed is the current clock millisecond, so only 1000 distinct seeds can occur.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        animator.SetInteger("ArcadeAnimSelect", UnityEngine.Random.Range(0, 2));
    }
}
