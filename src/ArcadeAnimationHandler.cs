/*
 * A MonoBehaviour whose Start and Update hooks are empty, so it does no work.
 */
using UnityEngine;

public class ArcadeAnimationHandler : MonoBehaviour {

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
}
