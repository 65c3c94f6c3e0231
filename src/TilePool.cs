/*
 * Keeps a pool of inactive SwapTile copies for each tile id under a shared parent. LoadTemplates
 * registers templates by Id, creates one child group per id and fills it with initialBuffer
 * disabled copies wired to the shared sound source and shield clip. GetTile takes the oldest
 * pooled tile, or makes a new one when the pool is empty. AddToBuffer resets a tile and returns it
 * to its pool. Templates persist across LoadTemplates calls, while the pools are rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TilePool
{
    /// <summary>
    /// Never cleared, so ids from earlier loads remain, and the first template registered for an id
    /// wins.
    /// </summary>
    static Dictionary<string, SwapTile> _templates = new Dictionary<string, SwapTile>();
    static Dictionary<string, List<SwapTile>> _pools = new Dictionary<string, List<SwapTile>>();
    static GameObject _parent;
    static DoubleAudioSource _sfxSource;
    static AudioClip _shieldHitSfx;

    public static void LoadTemplates(List<SwapTile> templates, int initialBuffer, GameObject parent, DoubleAudioSource sfxSource, AudioClip shieldHitSfx)
    {
        _parent = parent;
        _pools.Clear();
        _sfxSource = sfxSource;
        _shieldHitSfx = shieldHitSfx;

        foreach (SwapTile tile in templates)
        {
            if (!_templates.ContainsKey(tile.Id))
            {
                _templates.Add(tile.Id, tile);
            }
        }

        // This walks every registered template, including ones from earlier calls, so each load
        // builds a fresh group and list for every id.
        foreach (string id in _templates.Keys)
        {
            _pools.Add(id, new List<SwapTile>());
            GameObject subgroup = new GameObject(id);
            subgroup.transform.parent = _parent.transform;
            subgroup.name = id;
            // For example, an initialBuffer of 4 with 3 templates creates 12 disabled instances.
            for (int index = 0; index < initialBuffer; index++)
            {
                SwapTile instance = GameObject.Instantiate(_templates[id], subgroup.transform);
                instance.gameObject.SetActive(false);
                instance.sfxSource = _sfxSource;
                instance.shieldHitSfx = _shieldHitSfx;
                _pools[id].Add(instance);
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown id. A tile taken from the pool comes back still inactive with
    /// the template's transform; a new one made for an empty pool comes back active.
    /// </summary>
    public static SwapTile GetTile(string id)
    {
        if (!_templates.ContainsKey(id))
        {
            return null;
        }

        if (_pools.ContainsKey(id))
        {
            if (_pools[id].Count == 0)
            {
                // This relies on the subgroup being named after the id in LoadTemplates.
                GameObject group = _parent.transform.Find(id).gameObject;
                SwapTile instance = GameObject.Instantiate(_templates[id], group.transform);
                instance.gameObject.SetActive(true);
                instance.sfxSource = _sfxSource;
                instance.shieldHitSfx = _shieldHitSfx;
                return instance;
            }
            else
            {
                SwapTile pooledTile = _pools[id][0];
                pooledTile.transform.position = _templates[id].transform.position;
                pooledTile.transform.rotation = _templates[id].transform.rotation;
                pooledTile.transform.localScale = _templates[id].transform.localScale;
                pooledTile.ResetSortingOrder();
                // Tiles are taken from the front and AddToBuffer appends at the back, so the
                // longest-pooled tile is reused first.
                _pools[id].RemoveAt(0);
                return pooledTile;
            }
        }
        return null;
    }

    /// <summary>
    /// This overload places the tile at the given position and rotation and sets its active state
    /// from isActive, whether it is pooled or new.
    /// </summary>
    public static SwapTile GetTile(string id, Vector3 position, Quaternion rotation, bool isActive = true)
    {
        if (!_templates.ContainsKey(id))
        {
            return null;
        }

        if (_pools.ContainsKey(id))
        {
            if (_pools[id].Count == 0)
            {
                GameObject group = _parent.transform.Find(id).gameObject;
                SwapTile instance = GameObject.Instantiate(_templates[id], group.transform);
                instance.transform.position = position;
                instance.transform.rotation = rotation;
                instance.ResetSortingOrder();
                instance.sfxSource = _sfxSource;
                instance.shieldHitSfx = _shieldHitSfx;
                instance.gameObject.SetActive(isActive);
                return instance;
            }
            else
            {
                SwapTile pooledTile = _pools[id][0];
                pooledTile.transform.position = position;
                pooledTile.transform.rotation = rotation;
                pooledTile.ResetSortingOrder();
                pooledTile.transform.localScale = _templates[id].transform.localScale;
                // Pooled tiles come back with their parts' sprite renderers off; new instances
                // keep the template's renderer state.
                pooledTile.Parts.ForEach(f => { f.GetComponent<SpriteRenderer>().enabled = false; });
                pooledTile.gameObject.SetActive(isActive);
                _pools[id].RemoveAt(0);
                return pooledTile;
            }
        }
        return null;
    }

    /// <summary>
    /// Clears selection, effect, shield and swapper state so the tile carries nothing over to its
    /// next use.
    /// </summary>
    public static void AddToBuffer(SwapTile tile)
    {
        tile.Parts.ForEach(f => { f.GetComponent<SpriteRenderer>().enabled = false; });
        tile.gameObject.SetActive(false);
        tile.name = "pool_item";
        tile.IsSelected = false;
        tile.IsEffect = false;
        tile.DisableShield();
        tile.Swapper.gameObject.SetActive(false);
        GameObject group = _parent.transform.Find(tile.Id).gameObject;

        if (!group)
        {
            GameObject.DestroyImmediate(tile);
            return;
        }

        tile.transform.parent = group.transform;

        // The tile's Id chooses the pool, so it must match a key created by LoadTemplates.
        _pools[tile.Id].Add(tile);
    }
}
