using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class RainbowCharge : MonoBehaviour
{
    RawImage _rawImage;
    float _duration;
    public float chargeOffset;
    float _speed = 2f;

    // Start is called before the first frame update
    void Start()
    {
        _rawImage = GetComponent<RawImage>();
    }

    // Update is called once per frame
    void Update()
    {
        _duration += Time.deltaTime * _speed;
        _duration = _duration % 1f;
        _rawImage.uvRect = new Rect(0f, _duration, chargeOffset, 0.1f);
        _rawImage.rectTransform.localScale = new Vector3(chargeOffset, 1f);
    }
}
