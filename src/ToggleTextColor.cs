using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class ToggleTextColor : MonoBehaviour
{
    public Color onColor;

    Toggle _toggle;
    TextMeshProUGUI _text;

    // Start is called before the first frame update
    void Start()
    {
        _toggle = GetComponent<Toggle>();
        _text = GetComponentInChildren<TextMeshProUGUI>();

        _toggle.onValueChanged.AddListener((bool value)=> {
            
            _text.color = value?onColor:Color.white;
        });
    }

    // Update is called once per frame
    void Update()
    {
    }
}
