/*
 * Animates a shield breaking apart. Start gives each shard a random unit direction in the XY
 * plane. Update then moves every shard along its direction at speed and toggles the shard
 * renderers whenever the flash timer passes flashRate. Once duration has elapsed, the object
 * destroys itself.
 */
using UnityEngine;

public class ShieldBreak : MonoBehaviour
{
    public GameObject[] shieldShards;
    public float duration;
    public float speed;
    public float flashRate;

    float _currentDuration;
    float _currentFlash;

    Vector3[] _shardVectors;

    // Start is called before the first frame update
    void Start()
    {
        // _shardVectors is sized once here and indexed in step with shieldShards.
        _shardVectors = new Vector3[shieldShards.Length];

        for (int i = 0; i < shieldShards.Length; i++)
        {
            Vector2 v = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            v.Normalize();
            _shardVectors[i] = new Vector3(v.x, v.y, 0f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_currentDuration < duration)
        {
            _currentDuration += Time.deltaTime;
            _currentFlash += Time.deltaTime;

            for (int i = 0; i < shieldShards.Length; i++)
            {
                shieldShards[i].transform.position += (_shardVectors[i] * speed * Time.deltaTime);

                if (_currentFlash > flashRate)
                {
                    SpriteRenderer r = shieldShards[i].GetComponent<SpriteRenderer>();
                    r.enabled = !r.enabled;
                }
            }

            // The flash timer resets only after all shards are toggled, so every shard flips
            // together.
            if (_currentFlash > flashRate) {
                _currentFlash = 0f;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
