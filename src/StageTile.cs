/*
 * Turns a tile to face one of four directions. Setting TileIndex or TileType raises a dirty flag,
 * and the next Update applies the rotation for the current type and clears the flag. Several
 * changes in one frame therefore cost a single transform write. Start raises the flag so the
 * default Up orientation is applied. Animate only stores a value here.
 */
using UnityEngine;

public class StageTile : MonoBehaviour
{
    int _tileIndex;
    bool _animate;
    bool _update;
    StageTileType _tileType = StageTileType.Up;

    public int TileIndex
    {
        get
        {
            return _tileIndex;
        }
        set
        {
            _tileIndex = value;
            _update = true;
        }
    }

    public StageTileType TileType
    {
        get
        {
            return _tileType;
        }
        set
        {
            _tileType = value;
            _update = true;
        }
    }

    public bool Animate
    {
        get
        {
            return _animate;
        }
        set
        {
            _animate = value;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        _update = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (_update)
        {
            switch (_tileType)
            {
                case StageTileType.Up:
                    {
                        transform.rotation = Quaternion.identity;
                        break;
                    }
                case StageTileType.Left:
                    {
                        // Positive Z angles turn counter-clockwise in the 2D view, so Left is 90
                        // and Right is -90.
                        transform.rotation = Quaternion.Euler(0f, 0f, 90f);
                        break;
                    }
                case StageTileType.Down:
                    {
                        transform.rotation = Quaternion.Euler(0f, 0f, 180f);
                        break;
                    }
                case StageTileType.Right:
                    {
                        transform.rotation = Quaternion.Euler(0f, 0f, -90f);
                        break;
                    }
            }

            _update = false;
        }
    }

}
