using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Rotate : MonoBehaviour
{
    public float Increment;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.forward, Increment);
    }
}
