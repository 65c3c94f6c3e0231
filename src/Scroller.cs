/*
 * Scrolls the object upward from where it started and loops back every tileSizeZ units.
 */
using UnityEngine;

public class Scroller : MonoBehaviour {

    private Vector3 startPosition;
    public float scrollSpeed;
    public float tileSizeZ = 1f;
    void Start () {
        startPosition = transform.position;
    }
	
	// Update is called once per frame
	void Update () {
        // Repeat wraps the offset into [0, tileSizeZ): with speed 0.5 and size 1, time 3 gives
        // 0.5.
        float newPosition = Mathf.Repeat(Time.time * scrollSpeed, tileSizeZ);
        transform.position = startPosition + Vector3.up * newPosition;
	}
}
