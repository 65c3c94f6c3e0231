/*
 * A falling grid piece that shows one of several part visuals, with an optional child shield and
 * swap marker. Awake clones every Parts prefab under this object and shows only the part at
 * PartIndex; that part's renderer later feeds visibility, the glow effect and Renderer. MoveDown
 * sets a target, and Update drops the tile at a fixed speed until a resting tile lies just below
 * or the target height is reached, then snaps it onto the target. Renderers above y 3.5 stay
 * hidden, as in EnemyShield, and shield calls pass to the child EnemyShield when one exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwapTile : MonoBehaviour
{
    SpriteRenderer _renderer;
    SpriteRenderer _selectedRenderer;
    SpriteRenderer _effectRenderer;

    EnemyShield _shield;
    EnemySwapper _swapper;
    BoxCollider2D _collider;

    int _partIndex;

    bool _isMoving;
    bool _isEffect;

    bool _isSelected;
    Vector2 _moveTarget;

    int _spriteSortingOrder;

    public string Id;
    public string Description;
    public int Points;
    // giamonds do different things based on their swapping parts
    public List<GameObject> Parts;
    public CompleteTile Completed;
    public BonusTile Bonus;
    public DoubleAudioSource sfxSource;
    public AudioClip shieldHitSfx;

    int _gridX;
    int _gridY;

    float _glowValue = 1f;

    public int SpawnChance;

    /// <summary>
    /// Looks up the child renderer named Selected on first use, including inactive children, and
    /// activates or deactivates its whole object; such a child must exist for the last line to
    /// work.
    /// </summary>
    public bool DisableSelector
    {
        set
        {
            if (_selectedRenderer == null)
            {
                SpriteRenderer[] spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

                foreach (SpriteRenderer spriteRenderer in spriteRenderers)
                {
                    if (spriteRenderer.name == "Selected")
                    {
                        _selectedRenderer = spriteRenderer;
                        break;
                    }
                }                
            }


            _selectedRenderer.gameObject.SetActive(!value);         
        }
    }

    public bool IsMoving
    {
        get
        {
            return _isMoving;
        }
    }


    /// <summary>
    /// Toggles only the Selected renderer, so while DisableSelector has deactivated its object
    /// nothing shows even when selected.
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            _isSelected = value;

            if (_selectedRenderer == null)
            {
                SpriteRenderer[] spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

                foreach (SpriteRenderer spriteRenderer in spriteRenderers)
                {
                    if (spriteRenderer.name == "Selected")
                    {
                        _selectedRenderer = spriteRenderer;
                        break;
                    }
                }
            }

            if (value)
            {
                _selectedRenderer.enabled=true;
            }
            else
            {
                _selectedRenderer.enabled = false;
            }                
        }
    }

    public bool IsEffect
    {
        get
        {
            return _isEffect;
        }
        set
        {
            _isEffect = value;

            // The Effect child is set up only once: it is made half transparent and placed at the
            // then-current part's position, which later PartIndex changes do not update.
            if (_effectRenderer == null)
            {
                SpriteRenderer[] spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

                foreach (SpriteRenderer spriteRenderer in spriteRenderers)
                {
                    if (spriteRenderer.name == "Effect")
                    {
                        _effectRenderer = spriteRenderer;
                        _effectRenderer.color = new Color(1f, 1f, 1f, 0.5f);
                        _effectRenderer.transform.localPosition = Parts[_partIndex].transform.localPosition;
                        
                    }
                }
            }

            if (value)
            {
                _effectRenderer.enabled = true;
            }
            else
            {
                _effectRenderer.enabled = false;
            }
        }
    }

    public int PartIndex
    {
        get
        {
            return _partIndex;
        }
        set
        {
            // All parts are hidden first so exactly one stays active; an index outside Parts
            // throws.
            _partIndex = value;

            foreach(GameObject part in Parts)
            {
                part.SetActive(false);
            }
            Parts[_partIndex].SetActive(true);

            // _renderer follows the active part, so the visibility checks, Renderer and the glow
            // in Update all use the shown part.
            _renderer = Parts[_partIndex].GetComponent<SpriteRenderer>();
        }
    }

    public int GridX
    {
        get
        {
            return _gridX;
        }
        set
        {
            _gridX = value;
        }
    }

    public int GridY
    {
        get
        {
            return _gridY;
        }
        set
        {
            _gridY = value;
        }
    }

    public SpriteRenderer Renderer
    {
        get
        {
            return _renderer;
        }
    }


    public int SpriteSortingOrder
    {
        set
        {
            foreach (GameObject part in Parts)
            {
                SpriteRenderer r = part.GetComponent<SpriteRenderer>();
                r.sortingOrder = value;
            }
            Completed.GetComponent<SpriteRenderer>().sortingOrder = value;
        }
    }

    /// <summary>
    /// Shifts every order relatively, for example 5 plus 10 gives 15; ResetSortingOrder undoes it
    /// by restoring the order recorded in Awake.
    /// </summary>
    public void IncrementSpriteSortingOrder(int value)
    {
        foreach (GameObject part in Parts)
        {
            SpriteRenderer r = part.GetComponent<SpriteRenderer>();
            r.sortingOrder += value;
        }
        Completed.GetComponent<SpriteRenderer>().sortingOrder += value;

    }

    public void ResetSortingOrder()
    {
        foreach (GameObject part in Parts)
        {
            SpriteRenderer r = part.GetComponent<SpriteRenderer>();
            r.sortingOrder = _spriteSortingOrder;
        }
        Completed.GetComponent<SpriteRenderer>().sortingOrder = _spriteSortingOrder;
    }

    // Start is called before the first frame update
    void Awake()
    {
        _collider = GetComponent<BoxCollider2D>();

        // Each prefab reference in Parts is replaced by its clone parented to this tile, so every
        // later access reaches the instances.
        for(int i = 0; i < Parts.Count; i++)
        {
            Parts[i] = Instantiate(Parts[i], transform);
        }

        foreach (GameObject part in Parts)
        {
            part.SetActive(false);           
        }
        Parts[_partIndex].SetActive(true);

        _renderer = Parts[_partIndex].GetComponent<SpriteRenderer>();
        // Recorded from the first shown part only; ResetSortingOrder applies it to every part and
        // to Completed.
        _spriteSortingOrder = _renderer.sortingOrder;

        // Passing true includes inactive children, so a hidden shield or swapper is still found.
        _shield = GetComponentInChildren<EnemyShield>(true);
        _swapper = GetComponentInChildren<EnemySwapper>(true);
    }

    private void Start()
    {
        if (_renderer)
        {
            if (transform.position.y < 3.5f)
            {
                _renderer.enabled = true;
            }
            else
            {
                _renderer.enabled = false;
            }
        }
    }


    /// <summary>
    /// Repeats Start's visibility check for tiles that are deactivated and enabled again; on first
    /// enable it runs before Start, with _renderer already set by Awake.
    /// </summary>
    private void OnEnable()
    {
        if (_renderer)
        {
            if (transform.position.y < 3.5f)
            {
                _renderer.enabled = true;
            }
            else
            {
                _renderer.enabled = false;
            }
        }
    }


    private void Update()
    {
        // At 60 frames per second a tile drops 7 / 60, about 0.12 units, per frame.
        float moveSpeed = 7f;

        if (_isMoving)
        {
            if (_renderer)
            {
                if (transform.position.y < 3.5f)
                {
                    _renderer.enabled = true;
                }
                else
                {
                    _renderer.enabled = false;
                }
            }

            transform.position += (Vector3.down * Time.deltaTime * moveSpeed);

            RaycastHit2D[] hit = new RaycastHit2D[1];

            // Casts the collider 0.5 units down and keeps only the first hit. A tile below that is
            // not falling stops this one at its target, even if it is still above it.
            _collider.Raycast(Vector2.down,hit, 0.5f);
            if (hit[0])
            {
                RaycastHit2D o = hit[0];

                SwapTile s = o.collider.GetComponent<SwapTile>();

                if (s != null && !s.IsMoving && _isMoving)
                {
                    transform.position = new Vector3(_moveTarget.x, _moveTarget.y, transform.position.z);
                    _isMoving = false;
                }
            }

            // Catches a step that passed the target height, so the tile never ends below its
            // target.
            if (transform.position.y <= _moveTarget.y)
            {
                transform.position = new Vector3(_moveTarget.x, _moveTarget.y, transform.position.z);
                _isMoving = false;
            }
        }

        if (_isEffect && _effectRenderer)
        {
            // The glow scale grows by one per second from 1 and wraps back to 1 after passing 1.3,
            // giving a pulse of roughly 0.3 seconds.
            _glowValue = _glowValue > 1.3f ? 1f : _glowValue + Time.deltaTime;

            // Copies the shown part's sprite each frame so the glow matches it.
            _effectRenderer.sprite = _renderer.sprite;
            _effectRenderer.transform.localScale = new Vector3(_glowValue, _glowValue, 1f);
        }
    }

    public void MoveDown(Vector2 moveTarget)
    {
        _moveTarget = moveTarget;
        _isMoving = true;
    }

    public bool IsShieldSet()
    {
       // A broken shield deactivates its own object, so this turns false once the shield breaks.
       return _shield != null && _shield.isActiveAndEnabled;
    }

    public void SetShield()
    {
        if (_shield != null)
        {
            _shield.Setup(3);
        }
    }

    public void DisableShield()
    {
        if (_shield != null)
        {
            _shield.Disable();
        }
    }

    public void AddShieldDamage(int damage)
    {
        if (_shield != null)
        {
            // Damage and the hit sound apply only while the shield is active; otherwise the call
            // does nothing.
            if (_shield.isActiveAndEnabled)
            {
                _shield.AddDamage(damage);

                if (sfxSource && shieldHitSfx)
                {
                    sfxSource.CrossFade(shieldHitSfx, 1f, 0.1f);
                }
            }
        }
    }

    public EnemySwapper Swapper
    {
        get
        {
            return _swapper;
        }
    }
}
