/*
 * Caches the sprite of this object's SpriteRenderer at start, leaving it null when the object has
 * no renderer.
 */
using UnityEngine;

public class PixelSnap : MonoBehaviour
{
    // cached sprite data
    private Sprite sprite; 
 
    private Vector3 actualPosition;
 
    private bool shouldRestorePosition;
    
    private void Start()
    {
        SpriteRenderer spr = GetComponent<SpriteRenderer>();
        if (spr != null)
            sprite = spr.sprite;
        else
            sprite = null;
    }
}
