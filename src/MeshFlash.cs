/*
 * Blinks the mesh by toggling its renderer whenever accumulated frame time exceeds flashDelay
 * seconds.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class MeshFlash : MonoBehaviour
{
    public float flashDelay;

    private MeshRenderer _meshRenderer;
    private float _currentFlashDelay;

    private void Start()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    private void Update()
    {
        _currentFlashDelay += Time.deltaTime;

        if (_currentFlashDelay > flashDelay)
        {
            _currentFlashDelay = 0;
            // Only the renderer is disabled, so Update keeps running and can turn it back on.
            _meshRenderer.enabled = !_meshRenderer.enabled;
        }
    }
}
