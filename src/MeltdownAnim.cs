/*
 * A death animation whose only action, SelfDestruct, destroys its own game object.
 */
using UnityEngine;

public class MeltdownAnim : DeathAnimBase {
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public void SelfDestruct() {
        Destroy(transform.gameObject);
    }
}
