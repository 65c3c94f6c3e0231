/*
 * Writes one string into every TextMeshPro field under this object, and removes its own GameObject
 * when SelfDestruct is called.
 */
using UnityEngine;
using TMPro;

public class RoundBonus : MonoBehaviour
{
    public RoundBonus()
    {
    }

    public void Initialise(string text)
    {
        // The true argument includes inactive children, so hidden fields also get the text.
        TextMeshPro[] textFields = transform.GetComponentsInChildren<TextMeshPro>(true);
        foreach (TextMeshPro field in textFields)
        {
            field.text = text;
        }
    }

    public void SelfDestruct()
    {
        Destroy(gameObject);
    }

    // Use this for initialization
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
    }
}
