using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteFlash : MonoBehaviour
{
    SpriteRenderer _spriteRenderer;

    public float flashRate;
    float _currentFlashRate;

    // Start is called before the first frame update
    void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {   
        _currentFlashRate += Time.deltaTime;

        if (_currentFlashRate > flashRate)
        {
            _currentFlashRate = 0;
            _spriteRenderer.enabled = !_spriteRenderer.enabled;
        }
    }
}
