using UnityEngine;

public class EnemyShield : MonoBehaviour
{
    public int health;
    float _damageStep;
    float _imageStep;
    public Sprite[] _shieldImages;
    public ShieldBreak _breakAnimation;
    SpriteRenderer _rendererFrame;

    // handles to parent animations, any children can have animations
    // with priority to body and head elements
    AnimTile _parentAnimation;
    Transform _animParent;
    Sprite _originalImage;

    UserStats _stats;
    
    public void AddDamage(int value)
    {
        health -= value;

        _rendererFrame.sprite = _shieldImages[Mathf.Clamp((int)(_imageStep * health), 0, 2)];

        // break shield, reset animation or add break animation
        if (health <= 0)
        {
            gameObject.SetActive(false);

            if (_parentAnimation)
            {
                _parentAnimation.enabled = true;
            }

            if (_breakAnimation)
            {
                Instantiate(_breakAnimation, transform.position, Quaternion.identity, _animParent);
            }

            _stats.IncrementStat(UserStatId.gem_smash, UserStatScope.round, 1);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        _animParent = GameObject.Find("Animations").transform;
        _originalImage = _rendererFrame.sprite;
        _stats = FindObjectOfType<UserStats>();
    }

    // Update is called once per frame
    void Update()
    {
        // hide the shield when at top, reveal when below
        if (_rendererFrame)
        {
            if (transform.position.y < 3.5f)
            {
                _rendererFrame.enabled = true;
            }
            else
            {
                _rendererFrame.enabled = false;
            }
        }
    }

    // public setup to start dynamically from game state code;
    public void Setup(int startingHealth = 3)
    {
        if (_originalImage)
        {
            _rendererFrame.sprite = _originalImage;
        }

        health = startingHealth;
        _imageStep = (float)_shieldImages.Length / (float)health;

        // if any child animation is active, remember it 
        Transform currentAnimation = transform.parent;
        foreach (Transform child in currentAnimation)
        {
            if(child.name.Contains("body") || child.name.Contains("head"))
            {
                if (child.gameObject.activeInHierarchy)
                {
                    _parentAnimation = child.GetComponent<AnimTile>();
                    break;
                }
            }
        }

        if (_rendererFrame== null)
        {
            _rendererFrame = GetComponent<SpriteRenderer>();
        }
        _damageStep = 1f / health;

        gameObject.SetActive(true);

        if (_parentAnimation)
        {
            _parentAnimation.SetupFrame();
            _parentAnimation.enabled = false;
        }
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }


}
