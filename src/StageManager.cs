/*
 * Runs one play session of a pair-matching stage as a single coroutine state machine started from
 * Start. UpdateState yields to one handler per StageState, and StateRunning in turn branches on a
 * StageSubState that UI callbacks and the equipped gadget can change through SwitchState,
 * SwitchSubState and ToggleGadgetEquip. Each round fills the bottom rows of a column-major tile
 * grid with pooled tile pairs, drops them into place, and adds shields and swapper tiles as
 * Difficulty rises. Match handling clears selected pairs, and an empty grid completes the round
 * and rebuilds a harder one. Timeouts fail the round, run a death scene and end the game once no
 * tries remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedPixelCamera2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Manages the main gameplay stage.
/// </summary>
public class StageManager : MonoBehaviour
{
   
    /// <summary>
    /// Start raises any value below 4 to 4.
    /// </summary>
    [SerializeField, Tooltip("# of rows of tiles")]
    public int rows;

    /// <summary>
    /// Start raises any value below 4 to 4.
    /// </summary>
    [SerializeField, Tooltip("# of columns of tiles")]
    public int columns;

    /// <summary>
    /// Start groups these by SpawnChance into buckets 0 to 4, so a template with any other
    /// SpawnChance is never picked by UpdateMatchGridBySpawnChance.
    /// </summary>
    [SerializeField, Tooltip("Available tiles")]
    public List<SwapTile> Templates;

    /// <summary>
    /// Each entry whose itemId equals either saved consumable id ORs its addonType into the
    /// gadget's AddonFlags.
    /// </summary>
    [SerializeField, Tooltip("Addons for equipable gadgets")]
    public List<ItemAddonEquipLink> EquipAddons;

    /// <summary>
    /// ConfigureEquipment instantiates the first entry whose id matches the saved primary item, and
    /// falls back to index 0, so the list must not be empty.
    /// </summary>
    [SerializeField, Tooltip("Available stage gadgets")]
    public List<BaseGadget> Gadgets;

    /// <summary>
    /// RoundFailed picks index 1 when more than one try remains and index 0 otherwise.
    /// </summary>
    [SerializeField, Tooltip("Available death animations")]
    public List<DeathAnimBase> DeathAnimations;

    /// <summary>
    /// The Powerup sub-state waits on IsPlaying before resuming the timer.
    /// </summary>
    [SerializeField, Tooltip("YAA! Animation")]
    public PowerupAnimation PowerupAnimation;

    /// <summary>
    /// Handed to the gadget in ConfigureEquipment.
    /// </summary>
    [SerializeField, Tooltip("Cached reference to the player accessories manager")] 
    public Animator PowerupIndicator;

    private PixelPerfectCamera _camera;
    /// <summary>
    /// Found by type in Start, then used by StateStarting to load the stage and wait while it
    /// animates.
    /// </summary>
    private TransitionStartScene _startScene;

    /// <summary>
    /// StateStarting activates this and waits until its first layer reaches 80% of its normalized
    /// time before building the grid.
    /// </summary>
    public Animator OpeningScene;

    /// <summary>
    /// Stats are kept per round, game and total scope, and round stats are pushed on with
    /// PropagateStats after every completed or failed round.
    /// </summary>
    public UserStats UserData;
    public UserAchievements AchievementData;
    public UserInventory Inventory;
    public ItemDefinitions ItemDefinitions;
    public LeaderboardManager Leaderboard;

    /// <summary>
    /// Pitch is reset to 1 on powerups and round ends, and it cross-fades to GameoverBg when a
    /// round fails.
    /// </summary>
    public DoubleAudioSource BgAudio;
    /// <summary>
    /// Shared with TilePool and the gadget, and also used for the round-complete and powerup cues.
    /// </summary>
    public DoubleAudioSource Sfx;
    public AudioClip ShieldHitSfx;
    public AudioClip RoundCompleteSfx;
    public AudioClip PowerupSfx;
    public AudioClip GameoverBg;
    
    /// <summary>
    /// Stage state.
    /// </summary>
    private StageState _state;

    /// <summary>
    /// Read by StateRunning once per frame, and written by SwitchSubState from outside as well as
    /// by the round logic.
    /// </summary>
    private StageSubState _subState;

    /// <summary>
    /// Parent object for completion effects, bonuses, round banners and death scenes, and
    /// RoundFailed waits until it has no children left.
    /// </summary>
    private GameObject _deathAnimations;

    /// <summary>
    /// Holds tiles in consecutive pairs, and Match handling reads entries 2k and 2k+1 as one pair.
    /// </summary>
    private List<SwapTile> _selectedTiles;

    /// <summary>
    /// Template name to template mapping
    /// </summary>
    private Dictionary<string, int> _templateLookup;

    /// <summary>
    /// Current tile grid
    /// </summary>
    private SwapTile[,] _swapGrid;

    /// <summary>
    /// List of template indicies for the template tiles to calculate indieces from
    /// </summary>
    private List<byte> _currentTargetPatternIndices;

    /// <summary>
    /// Queue of casualties to respawn
    /// </summary>
    private List<string[]> _respawnQueue;

    /// <summary>
    /// Tiles that periodically swap positions.
    /// </summary>
    private List<SwapTile> _swapperTiles;

    /// <summary>
    /// Seconds since the last swapper rotation; HandleSwapping swaps at over 2 and resets this
    /// whenever a swapper is moving, the jammer is active, or a round ends.
    /// </summary>
    private float _swapperDuration = 0f;

    /// <summary>
    /// Set in ConfigureEquipment, and StateRunning calls into it every frame without a null check.
    /// </summary>
    private IGadget _currentGadget;

    /// <summary>
    /// Counts Match sub-states in the current round and divides elapsed time for the round bonus; a
    /// random clear replaces it with half the grid's tile count.
    /// </summary>
    private int _matchCount;

    /// <summary>
    /// Keys 0 to 4 map to the templates whose SpawnChance equals the key.
    /// </summary>
    private Dictionary<int, List<SwapTile>> _chanceTemplates;

    public StageTimer timer;

    public Text livesText;

    public RoundBonus roundBonusTemplate;
    
    public GameObject equipParent;

    public PowerupOverlay powerupOverlay;

    public GameObject pausePanel;

    public GameObject gameoverPanel;

    /// <summary>
    /// Rows filled are 1 + Difficulty/4, shields begin at 12 and swappers at 17. For example, at
    /// Difficulty 14 there are 4 rows, 2 shields and no swappers.
    /// </summary>
    public int Difficulty = 0;

    /// <summary>
    /// Starts at 1 and drops by one per failed round, and the game finishes when it reaches 0.
    /// </summary>
    private int _tries;

    /// <summary>
    /// Returns the live grid array, indexed [column, row], not a copy.
    /// </summary>
    public SwapTile[,] Tiles
    {
        get { return _swapGrid; }
    }

    public List<SwapTile> SelectedTiles
    {
        get { return _selectedTiles; }
        set { _selectedTiles = value; }
    }

    public StageSubState SubState
    {
        get { return _subState; }
    }

    /// <summary>
    /// The pool must be loaded before any grid is built. Inventory must be initialised before
    /// ConfigureEquipment reads stock, and the main loop is started last so that the lookup, lists
    /// and grid already exist.
    /// </summary>
    void Start ()
    {
        _startScene = FindObjectOfType<TransitionStartScene>();

        rows = rows < 4 ? 4 : rows;
        columns = columns < 4 ? 4 : columns;
        // Registers every template with the pool under the scene object named "Pool", together
        // with the shared SFX source and shield-hit clip.
        TilePool.LoadTemplates(Templates, 8, GameObject.Find("Pool"), Sfx, ShieldHitSfx);
        
        _chanceTemplates = new Dictionary<int, List<SwapTile>>();
        // Builds one list per spawn-chance bucket 0 to 4, and a bucket may be empty.
        for (var i = 0; i < 5; i++)
        {
            var templates = Templates
                .Where((f) => f.SpawnChance == i)
                .ToList();
            _chanceTemplates.Add(i, templates);
        }
       
        
        _camera = GameObject.Find("Main Camera").GetComponent<PixelPerfectCamera>();

        _deathAnimations = GameObject.Find("Animations");
        _swapperTiles = new List<SwapTile>();

        // Seeds Unity's generator from the clock ticks, truncated to int.
        Random.InitState((int)DateTime.Now.Ticks);

        _state = StageState.Starting;
        _subState = StageSubState.Running;

        // Clears round and game scope and counts one more game in total scope.
        UserData.Initialise();
        UserData.Clear(UserStatScope.round);
        UserData.Clear(UserStatScope.game);
        UserData.IncrementStat(UserStatId.games_played, UserStatScope.total, 1);
        
        AchievementData.Initialise();
       

        Inventory.Initialise();
        ConfigureEquipment();
        
        _tries = 1;

        _selectedTiles = new List<SwapTile>();

        _templateLookup = new Dictionary<string, int>();
        // When Templates repeats an Id, only the first index is kept.
        for (int i = 0; i < Templates.Count; ++i)
        {
            if (_templateLookup.ContainsKey(Templates[i].Id))
                continue;

            _templateLookup.Add(Templates[i].Id, i);
        }
        

        // Indexed [x, y] with y = 0 as the bottom row.
        _swapGrid = new SwapTile[columns, rows];
        
        StartCoroutine(UpdateState());
    }

    void Update ()
	{
    }

    /// <summary>
    /// Main loop,
    /// </summary>
    /// <returns></returns>
    IEnumerator UpdateState()
    {
        // Each pass yields to one state handler, and Unity runs that nested coroutine to
        // completion before the switch is checked again. Handlers that loop forever (NewGame,
        // ExitToMenu) therefore park the loop until the scene changes.
        while (true)
        {
            switch (_state)
            {
                case StageState.Starting:
                    yield return StateStarting();
                    break;
                case StageState.Running:
                    yield return StateRunning();
                    break;
                case StageState.Finished:
                    yield return StateFinished();
                    break;
                case StageState.NewGame:
                    yield return StateNewGame();
                    break;
                case StageState.ExitToMenu:
                    yield return StateExitToMenu();
                    break;
                case StageState.ExitToShop:
                    // Shares the exit fade and load with ExitToMenu after recording which menu to
                    // open.
                    CommonData.TransitionMenuName = "shop";
                    yield return StateExitToMenu();
                    break;
                // Pause sets Time.timeScale to 0, and WaitForSeconds counts scaled time. This wait
                // only finishes after something restores the time scale, such as UnPause.
                case StageState.Paused:
                    yield return StatePaused();
                    break;
                 case StageState.Quit:
                    // Does not yield. It counts the quit, restores time and the panel, forces
                    // RoundComplete, and switches to ExitToMenu, which the next pass handles.
                    UserData.IncrementStat(UserStatId.games_quit, UserStatScope.total, 1);
                    UnPause();
                    SwitchSubState((int)StageSubState.RoundComplete);
                    SwitchState((int)StageState.ExitToMenu);
                    break;
            }
        }
    }

    /// <summary>
    /// Camera size is 6.2 at a 2:3 aspect and grows as the screen narrows. For example, 9:16 gives
    /// 0.5625 / 0.66666 ≈ 0.844, and 6.2 / 0.844 ≈ 7.35.
    /// </summary>
    private void RefreshCamera()
    {
        // Faux axis (3.75) = 6.2 units, hence need the below modifier to calculate orthographic camera size correctly 
        var aspectRatio = (float)Screen.width / (float)Screen.height;
        var screenRatio = aspectRatio / 0.66666f;
        float ppuMultiplier = 6.2f / screenRatio;
        Camera.main.orthographicSize = ppuMultiplier;
        Camera.main.transform.position = new Vector3(0, 0, -10);
    }

    /// <summary>
    /// Builds a round from uniformly chosen templates. It differs from UpdateMatchGridBySpawnChance
    /// in its template choice, its separate shuffle pass, and in also resetting the respawn queue.
    /// </summary>
    public void UpdateMatchGrid()
    {
        var spawnedTiles = new List<SwapTile>();

        var tilesRoot = GameObject.Find("Tiles");
        if (tilesRoot == null)
        {
            tilesRoot = new GameObject("Tiles");
        }

        tilesRoot.transform.parent = transform;

        var swapRoot = GameObject.Find("Tiles/Swap");
        if (swapRoot == null)
        {
            swapRoot = new GameObject("Swap");
        }

        swapRoot.transform.parent = tilesRoot.transform;
        tilesRoot.transform.parent = gameObject.transform;

        // Difficulty 0 to 3 fills one row and 4 to 7 fills two. For example, Difficulty 9 gives 1
        // + 2.25 = 3.25, which truncates to 3, capped at rows.
        int reducedMaxRows = (int)(1 + ((float)Difficulty / 4));
        reducedMaxRows = Mathf.Clamp(reducedMaxRows, 1, rows);

        var gridSpacingMp = 1.3f;
        // Centres the columns on x = 0. With 6 columns, 6 × 1.3 / 2 − 0.65 = 3.25, so centres run
        // from −3.25 to 3.25.
        var gridSpacingX_half = (columns * gridSpacingMp) / 2f - gridSpacingMp/2f;
       
        for (var iterations = 0; iterations < (reducedMaxRows * columns) / 2; iterations++) 
        {
            // Rounding a float in [0, Count − 1] makes the first and last templates about half as
            // likely as each of the others.
            var templateIndex = Mathf.RoundToInt(Random.Range(0f, Templates.Count - 1f));
            // Both halves of a pair come from the same template and are marked PartIndex 0 and 1,
            // parked off screen at x = 100 until placed.
            var newTile1 = TilePool.GetTile(Templates[templateIndex].Id, new Vector3(100, 3.5f, 0), Quaternion.identity);
            var newTile2 = TilePool.GetTile(Templates[templateIndex].Id, new Vector3(100, 3.5f, 0), Quaternion.identity);
            newTile1.transform.parent = swapRoot.transform;
            newTile2.transform.parent = swapRoot.transform;
            newTile1.PartIndex = 0;
            newTile2.PartIndex = 1;

            spawnedTiles.Add(newTile1);
            spawnedTiles.Add(newTile2);
        }

        var shuffledTiles = new List<SwapTile>();
        var spawnedTilesCount = spawnedTiles.Count;

        // Moves a randomly chosen remaining tile into the new list on each pass, so every spawned
        // tile is used exactly once.
        for (int i = 0; i < spawnedTilesCount; i++)
        {
            var index = Random.Range(0, spawnedTiles.Count);
            shuffledTiles.Add(spawnedTiles[index]);
            spawnedTiles.Remove(spawnedTiles[index]);
        }

        spawnedTiles = shuffledTiles;
        
        // Y of the lowest slot. For example, with 6 rows and 2 filled, −3.5 + 4 = 0.5, and rows
        // stack upward from there at 1.3 spacing.
        var gridSpacingY = -3.5f +  (rows - reducedMaxRows);

        for (int x = 0; x < columns; x++)
        {
            // Counts tiles placed in this column, so they stack above the board from y = 5.5
            // before dropping.
            var y = 0;

            for (int y2 = 0; y2 < rows; ++y2)
            {
                // Only the bottom reducedMaxRows cells of each column receive tiles, and the rest
                // stay null.
                if (y2 < reducedMaxRows)
                {
                    if (_swapGrid[x, y2] == null)
                    {
                        var tile = spawnedTiles[0];
                        spawnedTiles.RemoveAt(0);
                            
                        tile.transform.position = new Vector3((x * gridSpacingMp) - gridSpacingX_half, 5.5f + y * gridSpacingMp, -1);
                        y++;
                    }
                    else
                    {
                        Debug.Log("This shouldn't be called!");
                    }
                }
            }

            // Casts upward from below the board along this column's centre line. Physics2D returns
            // hits nearest first, so the lowest tile becomes row 0.
            RaycastHit2D[] hits = Physics2D.RaycastAll(new Vector2((x * gridSpacingMp) - gridSpacingX_half, -5), Vector2.up);

            int dropRowAdjustedIndex = 0;
            foreach (var hit in hits)
            {
                if (!hit)
                    continue;

                var tile = hit.collider.GetComponent<SwapTile>();
                if (tile != null)
                {
                    _swapGrid[x, dropRowAdjustedIndex] = tile;
                    tile.name = string.Format("[{0},{1}]", x, dropRowAdjustedIndex);
                    tile.GridX = x;
                    tile.GridY = dropRowAdjustedIndex;
                    // Z moves by 0.1 per row, so higher rows sort in front consistently.
                    tile.transform.position = new Vector3(tile.transform.position.x, tile.transform.position.y, -2 + dropRowAdjustedIndex * 0.1f);
                    dropRowAdjustedIndex++;
                }
            }

            for (int y2 = 0; y2 < rows; ++y2)
            {
                if (y2 < reducedMaxRows)
                {
                    if (_swapGrid[x, y2] != null)
                    {
                        // Animates each registered tile down to its final slot at gridSpacingY +
                        // row × 1.3.
                        _swapGrid[x, y2].MoveDown(new Vector2((x * gridSpacingMp) - gridSpacingX_half, gridSpacingY + (y2 * gridSpacingMp)));
                    }
                    else
                    {
                        Debug.Log(string.Format("{0},{1}", x, y2));
                    }
                }
            }
        }

        // Shields and swappers run only after the grid is filled, because both choose from
        // occupied cells.
        SetupShields(reducedMaxRows);
        SetupSwappers(reducedMaxRows);
        
        _respawnQueue = new List<string[]>();
    }

    /// <summary>
    /// Builds a round like UpdateMatchGrid but picks each pair's template by weighted bucket. It is
    /// used at the start, after each completed round and after a failed round with tries left.
    /// </summary>
    public void UpdateMatchGridBySpawnChance()
    {
        var spawnedTiles = new List<SwapTile>();

        var tilesRoot = GameObject.Find("Tiles");
        if (tilesRoot == null)
        {
            tilesRoot = new GameObject("Tiles");
        }

        tilesRoot.transform.parent = transform;

        var swapRoot = GameObject.Find("Tiles/Swap");
        if (swapRoot == null)
        {
            swapRoot = new GameObject("Swap");
        }

        swapRoot.transform.parent = tilesRoot.transform;
        tilesRoot.transform.parent = gameObject.transform;

        int reducedMaxRows = (int)(1 + ((float)Difficulty / 4));
        reducedMaxRows = Mathf.Clamp(reducedMaxRows, 1, rows);

        var gridSpacingMp = 1.3f;
        var gridSpacingX_half = (columns * gridSpacingMp)/2f - gridSpacingMp/2f;
        List<SwapTile> spawnTemplates = null;

        for (var iterations = 0; iterations < (reducedMaxRows * columns)/2; iterations++)
        {
            // The draw is 0 to 3999, so the buckets get 3500, 250, 175, 50 and 25 chances out of
            // 4000 (87.5%, 6.25%, 4.375%, 1.25%, 0.625%). Each of the five buckets needs at least
            // one template, since the chosen list is indexed directly.
            var randomIndex = UnityEngine.Random.Range(0, 4000);
            if (randomIndex < 3500)
            {
                spawnTemplates = _chanceTemplates[0];
            } 
            else if (randomIndex < 3750)
            {
                spawnTemplates = _chanceTemplates[1];
            }
            else if (randomIndex < 3925)
            {
                spawnTemplates = _chanceTemplates[2];
            }
            else if (randomIndex < 3975)
            {
                spawnTemplates = _chanceTemplates[3];
            } 
            else if (randomIndex < 4000)
            {
                spawnTemplates = _chanceTemplates[4];
            }
           
            var templateIndex = Random.Range(0, spawnTemplates.Count);
            
            var newTile1 = TilePool.GetTile(spawnTemplates[templateIndex].Id,
                new Vector3(100, 3.5f, 0),
                Quaternion.identity);
           
            var newTile2 = TilePool.GetTile(spawnTemplates[templateIndex].Id,
                new Vector3(100, 3.5f, 0),
                Quaternion.identity);
                
            newTile1.transform.parent = swapRoot.transform;
            newTile2.transform.parent = swapRoot.transform;
            newTile1.PartIndex = 0;
            newTile2.PartIndex = 1;
            // Inserting each tile at a random index shuffles the list while it is built, so no
            // separate shuffle pass is needed.
            spawnedTiles.Insert(Random.Range(0, spawnedTiles.Count), newTile1);
            spawnedTiles.Insert(Random.Range(0, spawnedTiles.Count), newTile2);
        }

        // Same bottom-row offset as in UpdateMatchGrid.
        var gridSpacingY = -3.5f + (rows - reducedMaxRows);

        for (int x = 0; x < columns; x++)
        {
            var y = 0;

            for (int y2 = 0; y2 < rows; ++y2)
            {
                if (y2 < reducedMaxRows)
                {
                    if (_swapGrid[x, y2] == null)
                    {
                        var tile = spawnedTiles[0];



                        spawnedTiles.RemoveAt(0);

                        tile.transform.position = new Vector3((x * gridSpacingMp) - gridSpacingX_half, 5.5f + y * gridSpacingMp, -1);
                        y++;
                    }
                    else
                    {
                        Debug.Log("This shouldn't be called!");
                    }
                }
            }

            // Row indices follow the hit order along the upward ray, exactly as in
            // UpdateMatchGrid.
            RaycastHit2D[] hits = Physics2D.RaycastAll(new Vector2((x * gridSpacingMp) - gridSpacingX_half, -5), Vector2.up);

            int dropRowAdjustedIndex = 0;
            foreach (var hit in hits)
            {
                if (!hit)
                    continue;

                var tile = hit.collider.GetComponent<SwapTile>();
                if (tile != null)
                {
                    _swapGrid[x, dropRowAdjustedIndex] = tile;
                    tile.name = string.Format("[{0},{1}]", x, dropRowAdjustedIndex);
                    tile.GridX = x;
                    tile.GridY = dropRowAdjustedIndex;
                    tile.transform.position = new Vector3(tile.transform.position.x, tile.transform.position.y, -2 + dropRowAdjustedIndex * 0.1f);
                    dropRowAdjustedIndex++;
                }
            }

            for (int y2 = 0; y2 < rows; ++y2)
            {
                if (y2 < reducedMaxRows)
                {
                    if (_swapGrid[x, y2] != null)
                    {
                        _swapGrid[x, y2].MoveDown(new Vector2((x * gridSpacingMp) - gridSpacingX_half, gridSpacingY + (y2 * gridSpacingMp)));
                    }
                    else
                    {
                        Debug.Log(string.Format("{0},{1}", x, y2));
                    }
                }
            }
        }

        SetupShields(reducedMaxRows);
        SetupSwappers(reducedMaxRows);
    }

    /// <summary>
    /// Shield count is (Difficulty − 10) / 2 clamped to 0..32, which is zero below Difficulty 12
    /// and 2 at Difficulty 14.
    /// </summary>
    private void SetupShields(int maxRows)
    {
        int difficultyOverX = (Difficulty - 10);
        var difficultyOverXAdjusted = Mathf.Clamp(difficultyOverX/2, 0, 32);
        if (difficultyOverXAdjusted > 0)
        {
            var indices = new List<int>();
            
            // Flattens the filled rows to i = y × columns + x, keeping only occupied cells.
            for (int i = 0; i < maxRows*columns; i++)
            {
                var tile = _swapGrid[i % columns, i / columns];
                if (tile != null)
                    indices.Add(i);
            }
            
            // Removes each picked index, so no tile is shielded twice.
            for (int i = 0; i < difficultyOverXAdjusted; i++)
            {
                var index = Random.Range(0, indices.Count);
                var tile = _swapGrid[indices[index] % columns, indices[index] / columns];
                if (tile != null)
                    tile.SetShield();
                indices.RemoveAt(index);
            }
        }
    }


    /// <summary>
    /// Swapper count is (Difficulty − 15) / 2 clamped to 0..32, which first becomes non-zero at
    /// Difficulty 17.
    /// </summary>
    private void SetupSwappers(int maxRows)
    {
        int difficultyOverX = (Difficulty - 15);
        var difficultyOverXAdjusted = Mathf.Clamp(difficultyOverX/2, 0, 32);
        // A single swapper is raised to two, because HandleSwapping only rotates when at least two
        // exist.
        difficultyOverXAdjusted = difficultyOverXAdjusted == 1 ? 2 : difficultyOverXAdjusted;
        if (difficultyOverXAdjusted > 0)
        {
            var indices = new List<int>();

            for (int i = 0; i < maxRows * columns; i++)
            {
                var tile = _swapGrid[i % columns, i / columns];
                if (tile != null)
                    indices.Add(i);
            }

            for (int i = 0; i < difficultyOverXAdjusted; i++)
            {
                var index = Random.Range(0, indices.Count);
                var tile = _swapGrid[indices[index] % columns, indices[index] / columns];
                if (tile != null)
                {
                    // The 2-second reset matches the rotation period in HandleSwapping.
                    tile.Swapper.Reset(2f);
                    tile.Swapper.gameObject.SetActive(true);
                    _swapperTiles.Add(tile);
                }
                indices.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Reads the saved primary gadget and two consumables from PlayerPrefs, where a missing key
    /// reads as 0. It instantiates the matching gadget, wires it to shared scene objects, and
    /// merges addon flags from both consumables.
    /// </summary>
    private void ConfigureEquipment()
    {
        var gadgetId = PlayerPrefs.GetInt("equip_primary");
        var cons1Id = (ItemId)PlayerPrefs.GetInt("equip_cons1");
        var cons2Id = (ItemId)PlayerPrefs.GetInt("equip_cons2");
        
        ItemId itemId = (ItemId)gadgetId;

        // Sets up the overlay before the gadget receives a reference to it.
        powerupOverlay.Setup();

        foreach (var gadget in Gadgets)
        {
            if (gadget.id == itemId)
            {
                _currentGadget = Instantiate(gadget);
                _currentGadget.EquipParent = equipParent;
                _currentGadget.SfxSource = Sfx;
                _currentGadget.PowerupIndicator = PowerupIndicator;
                _currentGadget.PowerupOverlay = powerupOverlay;
                break;
            }
        }

        if (_currentGadget == null)
        {
            _currentGadget = Instantiate(Gadgets[0]);
            _currentGadget.EquipParent = equipParent;
            _currentGadget.SfxSource = Sfx;
            _currentGadget.PowerupIndicator = PowerupIndicator;
            _currentGadget.PowerupOverlay = powerupOverlay;
        }

        // If both consumables match the same addon, ORing the flag twice has no extra effect.
        foreach (var addon in EquipAddons)
        {
            if (cons1Id == addon.itemId)
            {
                _currentGadget.AddonFlags |= addon.addonType;
            }

            if (cons2Id == addon.itemId)
            {
                _currentGadget.AddonFlags |= addon.addonType;
            }
        }

        _currentGadget.UpdateUI();
    }

    /// <summary>
    /// Runs every Running frame. With the Jammer addon equipped the countdown is held at zero, and
    /// otherwise every swapper's indicator shows the remaining time of the 2-second cycle.
    /// </summary>
    private void HandleSwapping()
    {
        var isJammed = ((_currentGadget.AddonFlags & AddonType.Jammer) != 0 && _currentGadget.IsEquipped);
        if (!isJammed)
        {
            _swapperDuration += Time.deltaTime;
            foreach (var tile in _swapperTiles)
            {
                // Any moving swapper restarts the cycle and leaves the remaining indicators for
                // this frame unchanged.
                if (tile.IsMoving)
                {
                    _swapperDuration = 0;
                    break;
                }
                tile.Swapper.Set(2f - _swapperDuration);
            }

            if (_swapperDuration > 2f)
            {
                // Drops destroyed entries (Unity null) before pairing, walking backwards so
                // removal keeps indices valid.
                for (var i = _swapperTiles.Count - 1; i >= 0; i--)
                {
                    if (_swapperTiles[i] == null)
                    {
                        _swapperTiles.RemoveAt(i);
                    }
                }
                
                if (_swapperTiles.Count > 1)
                {
                    // Sequential neighbour swaps rotate the group. For example, A, B and C at P0,
                    // P1 and P2 end at P1, P2 and P0, because the list order stays fixed while
                    // positions move.
                    for (int i = 0; i < _swapperTiles.Count - 1; i++)
                    {
                        var selectIndex = i;
                        var selectGridX = _swapperTiles[selectIndex].GridX;
                        var selectGridY = _swapperTiles[selectIndex].GridY;

                        var nextIndex = i + 1;

                        var tempPos = _swapperTiles[selectIndex].transform.position;
                        _swapperTiles[selectIndex].transform.position = _swapperTiles[nextIndex].transform.position;
                        _swapperTiles[nextIndex].transform.position = tempPos;
                        _swapperTiles[selectIndex].GridX = _swapperTiles[nextIndex].GridX;
                        _swapperTiles[selectIndex].GridY = _swapperTiles[nextIndex].GridY;
                        _swapperTiles[nextIndex].GridX = selectGridX;
                        _swapperTiles[nextIndex].GridY = selectGridY;

                        // Rewrites both grid cells so they point at the tiles now holding those
                        // coordinates.
                        _swapGrid[_swapperTiles[selectIndex].GridX, _swapperTiles[selectIndex].GridY] = _swapperTiles[selectIndex];
                        _swapGrid[_swapperTiles[nextIndex].GridX, _swapperTiles[nextIndex].GridY] = _swapperTiles[nextIndex];


                        // Middle tiles take part in two swaps, so they get two overlapping fades.
                        StartCoroutine(SwapFade(_swapperTiles[selectIndex]));
                        StartCoroutine(SwapFade(_swapperTiles[nextIndex]));
                       
                    }
                }
                
                _swapperDuration = 0f;
            }
        }
        else
        {
            _swapperDuration = 0;
        }
    }
    
    /// <summary>
    /// Squashes the tile's x scale to 0 and back at 10 per second, about 0.1 s each way, then sets
    /// a 0.9 × 0.9 scale. It stops early if the tile is destroyed.
    /// </summary>
    private IEnumerator SwapFade(SwapTile tile)
    {
        float scaleValue = 1f;
        var originalGoScale = tile.transform.localScale;
        var speed = 10f;
        while (scaleValue > 0f)
        {
            if (tile == null)
                break;

            scaleValue -= Time.deltaTime * speed;
            tile.transform.localScale = new Vector3(scaleValue, tile.transform.localScale.y, 1);
            yield return null;
        }

        while (scaleValue < 1f)
        {
            if (tile == null)
                break;

            scaleValue += Time.deltaTime * speed;
            tile.transform.localScale = new Vector3(scaleValue, tile.transform.localScale.y, 1);
            yield return null;
        }

        if (tile != null)
            tile.transform.localScale = new Vector3(0.9f, 0.9f, 1);
    }

    /// <summary>
    /// Spends a life and plays the scene transition. It converts stored start charge into the
    /// gadget's initial charge, waits for the opening animation, then builds the first grid with a
    /// 20-second timer.
    /// </summary>
    IEnumerator StateStarting()
    {
        CommonData.UseLife();

        _startScene.LoadScene("stage", true);
        while (_startScene.IsAnimating)
        {
            yield return new WaitForSeconds(0.1f);
        }
        
        // start charge
        var startCharge = Mathf.Clamp(Inventory.GetStockLevel(ItemId.start_charge), 0, 100);
        startCharge = CommonData.UnlimitedChargeUnlock ? 100 : startCharge;
        _currentGadget.initialCharge = 30f * (startCharge * 0.01f);
        // Stored charge is consumed for this game, unless unlimited charge keeps it at 100.
        Inventory.SetStockLevel(ItemId.start_charge, CommonData.UnlimitedChargeUnlock ? 100 : 0);

        OpeningScene.gameObject.SetActive(true);
        OpeningScene.Play("main");
        while (OpeningScene.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.8)
        {
            yield return new WaitForSeconds(0.1f);
        }

        UpdateMatchGridBySpawnChance();

        _matchCount = 0;
        timer.Set(20);
        timer.Play();
        _state = StageState.Running;
    }

    /// <summary>
    /// Handles one frame of play, ending with yield null so UpdateState calls it once per frame. A
    /// timer at zero overrides whatever sub-state was set.
    /// </summary>
    IEnumerator StateRunning()
    {
        if (timer.Seconds <= 0.0f)
        {
            _subState = StageSubState.RoundFailed;
        }
       
        switch (_subState)
        {
            case StageSubState.Running:
                 // SlowTime with the gadget equipped runs the game at 0.75 speed and turns the
                 // timer purple.
                 if ((_currentGadget.AddonFlags & AddonType.SlowTime) != 0
                     && (_currentGadget.IsEquipped))
                {
                    Time.timeScale = 0.75f;
                    timer.TextColor = new Color(0.5f, 0.0f, 0.5f);
                }
                else
                {
                    Time.timeScale = 1.0f;
                    timer.TextColor = Color.red;
                }
                HandleSwapping();
                _currentGadget.HandleInput();
                _currentGadget.HandleCharge();
                break;

            // Freezes the countdown while the powerup animation plays, then resumes play.
            case StageSubState.Powerup:
                timer.Pause();

                Time.timeScale = 1.0f;
                BgAudio.pitch = 1f;
                PowerupAnimation.Play();
                Sfx.CrossFade(PowerupSfx, 1f, 0.1f);

                while (PowerupAnimation.IsPlaying)
                {
                    yield return null;
                }

                timer.Play();
                _subState = StageSubState.Running;
                break;

            case StageSubState.Match:
               _matchCount++;
                timer.Pause();
                
                if ((_currentGadget.AddonFlags & AddonType.RandomClear) != 0 && _currentGadget.IsEquipped)
                {
                    // Draws 0 to 23, so the random clear fires with a 1 in 24 chance per match.
                    var random = Random.Range(0, 24);
                    if (random == 1)
                    {
                        _selectedTiles.Clear();
                        _matchCount = 0;
                       
                        // Selects every live tile in grid order as consecutive pairs, and counts
                        // pairs for the bonus average.
                        foreach (var tile in _swapGrid)
                        {
                            if (tile != null)
                            {
                                _selectedTiles.Add(tile);
                                _matchCount++;
                            }
                        }

                        _matchCount = _matchCount / 2;
                    }
                }
                
                // Each pair adds one to the saved "points" value. The pair's effects appear at the
                // second tile, or at the pair's midpoint when a magnet gadget is equipped, before
                // both cells are cleared and both tiles return to the pool.
                for (var tileIndex = 0; tileIndex < _selectedTiles.Count; tileIndex += 2)
                {
                    var points = PlayerPrefs.GetInt("points");
                    points++;
                    PlayerPrefs.SetInt("points", points);

                    var tile = _selectedTiles[tileIndex + 1];
                    var completePosition = _currentGadget is MagnetGadget && _currentGadget.IsEquipped
                        ? (_selectedTiles[tileIndex].transform.position + _selectedTiles[tileIndex + 1].transform.position) / 2
                        : tile.transform.position;

                    if (tile.Completed != null)
                    {
                        Instantiate(tile.Completed, completePosition, Quaternion.identity, _deathAnimations.transform);
                    }

                    if (tile.Bonus != null)
                    {
                        var bonus = Instantiate(tile.Bonus, completePosition, Quaternion.identity, _deathAnimations.transform);
                        bonus.Inventory = Inventory;
                        bonus.Stats = UserData;
                    }
                    
                    _swapGrid[_selectedTiles[tileIndex].GridX, _selectedTiles[tileIndex].GridY] = null;
                    _swapGrid[_selectedTiles[tileIndex + 1].GridX, _selectedTiles[tileIndex + 1].GridY] = null;
                    _swapperTiles.Remove(_selectedTiles[tileIndex]);
                    _swapperTiles.Remove(_selectedTiles[tileIndex + 1]);
                    TilePool.AddToBuffer(_selectedTiles[tileIndex]);
                    TilePool.AddToBuffer(_selectedTiles[tileIndex + 1]);
                }
                
                UserData.IncrementStat(UserStatId.people_saved, UserStatScope.round, _selectedTiles.Count / 2);

                var currentPeopleSaved =
                    (UserData.GetStat(UserStatId.people_saved, UserStatScope.game) ?? 0) +
                    (UserData.GetStat(UserStatId.people_saved, UserStatScope.round) ?? 0);
                _selectedTiles.Clear();

                var allMatched = true;
                for (var x = 0; x < columns; x++)
                {
                    for (var y = 0; y < rows; y++)
                    {
                        // Tiles that are no longer active in the hierarchy are cleared from the
                        // grid. The scan stops at the first remaining tile.
                        if (_swapGrid[x, y] && !_swapGrid[x, y].gameObject.activeInHierarchy)
                        {
                            _swapGrid[x, y] = null;
                        }

                        allMatched &= _swapGrid[x, y] == null;
                        if (!allMatched)
                            break;
                    }
                    if (!allMatched)
                        break;
                }

                if (allMatched)
                {
                    _subState = StageSubState.RoundComplete;
                }
                else
                {
                    timer.Play();
                    _subState = StageSubState.Running;
                }
                break;

            // Plays the completion cue and shows a rating banner. It records round stats, raises
            // Difficulty by one, builds the next grid and restarts the 20-second timer.
            case StageSubState.RoundComplete:
                timer.Pause();
                Time.timeScale = 1.0f;
                BgAudio.pitch = 1f;
                Sfx.CrossFade(RoundCompleteSfx, 1f, 0.1f);
                // Average seconds per match. For example, 12 s over 8 matches gives 1.5, which
                // earns EXCELLENT, while a round finished with 0.1 s or less left otherwise shows
                // SCRAPED.
                var matchTimeAverage = timer.Elapsed/_matchCount;
                _matchCount = 0;
                if (matchTimeAverage <= 1.5f)
                {
                    // The shared template is initialised with the text and then instantiated.
                    roundBonusTemplate.Initialise("<color=green>EXCELLENT!");
                    Instantiate(roundBonusTemplate, _deathAnimations.transform);
                }
                else if (timer.Seconds <= 0.1f)
                {
                    roundBonusTemplate.Initialise("<color=red>SCRAPED!");
                    Instantiate(roundBonusTemplate, _deathAnimations.transform);
                }
                else
                {
                    roundBonusTemplate.Initialise("<color=yellow>GREAT!");
                    Instantiate(roundBonusTemplate, _deathAnimations.transform);
                }
                

                UserData.SetStat(UserStatId.time_played, UserStatScope.round, (int)timer.Elapsed);
                UserData.SetStat(UserStatId.rounds_played, UserStatScope.round, 1);
                if (timer.Seconds <= 0.1f)
                    UserData.SetStat(UserStatId.close_call, UserStatScope.round, 1);

                _swapperDuration = 0f;
                // Swappers from the finished grid are dropped before the new grid adds its own.
                _swapperTiles.Clear();

                Difficulty++;
                UpdateMatchGridBySpawnChance();
                timer.Set(20);
                timer.Play();

                if (_currentGadget != null)
                {
                    _currentGadget.PostRoundUpdate();
                }
                
                AchievementData.UpdateAll();
                UserData.PropagateStats(UserStatScope.round);
                _subState = StageSubState.Running;
                break;

            // Stops play and switches to game-over music. It plays a death scene, counts every
            // remaining tile as lost, and either finishes the game or rebuilds the grid for
            // another try.
            case StageSubState.RoundFailed:

                UserData.SetStat(UserStatId.time_played, UserStatScope.round, (int)timer.Elapsed);
                UserData.SetStat(UserStatId.rounds_played, UserStatScope.round, 1);
                
                Time.timeScale = 1.0f;
                BgAudio.pitch = 1f;
                BgAudio.CrossFade(GameoverBg, 1f, 1f);
                _matchCount = 0;
                _swapperDuration = 0f;
                _swapperTiles.Clear();
                timer.Set(0f);
                timer.Pause();
                foreach (var tile in _selectedTiles)
                {
                    tile.IsSelected = false;
                }
                _selectedTiles.Clear();
                for (var x = 0; x < columns; x++)
                {
                    for (var y = 0; y < rows; y++)
                    {
                        if (_swapGrid[x, y])
                        {
                            _swapGrid[x, y].IsEffect = false;
                        }
                    }
                }

                var deathAnimIndex = _tries > 1 ? 1 : 0;
                var deathScene = Instantiate(DeathAnimations[deathAnimIndex], _deathAnimations.transform);
                deathScene.stage = this;
                var animator = deathScene.GetComponent<Animator>();
                animator.Play("main");

                // Allows about 20 waits of 0.1 s of scaled time for the death scene to clear
                // itself, then destroys whatever children remain.
                var currentDeathAnimationLimit = 2f;

                while (_deathAnimations.transform.childCount > 0)
                {
                    currentDeathAnimationLimit -= 0.1f;
                    if (currentDeathAnimationLimit <= 0f)
                    {
                        for (var i = _deathAnimations.transform.childCount - 1; i >= 0; i--)
                        {
                            DestroyImmediate(_deathAnimations.transform.GetChild(i).gameObject);
                        }

                        break;
                    }

                    yield return new WaitForSeconds(0.1f);
                }

                for (var x = 0; x < columns; x++)
                {
                    for (var y = 0; y < rows; y++)
                    {
                        if (_swapGrid[x, y] != null)
                        {
                            UserData.IncrementStat(UserStatId.people_lost, UserStatScope.round, 1);
                            _swapGrid[x, y] = null;
                        }
                    }
                }

                _tries--;
                if (_tries <= 0)
                {
                    _state = StageState.Finished;
                }
                else
                {
                    UpdateMatchGridBySpawnChance();
                    timer.Set(20);
                    timer.Play();
                    _subState = StageSubState.Running;
                }
                UserData.PropagateStats(UserStatScope.round);
                break;
        }

        yield return null;
    }

    /// <summary>
    /// Saves the game-scope people_saved as the game-over score, flags the meltdown ending,
    /// propagates game stats, then leaves through the shop exit.
    /// </summary>
    private IEnumerator StateFinished()
    {
        AchievementData.UpdateAll();
        CommonData.GameoverScore = UserData.GetStat(UserStatId.people_saved, UserStatScope.game) ?? 0;
        CommonData.IsMeltdown = true;
        UserData.PropagateStats(UserStatScope.game);
        SwitchState((int)StageState.ExitToShop);

        yield return null;
    }
    
    private IEnumerator StatePaused()
    {
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Opens a door transition under the UI object whose callback starts loading "stage", then
    /// idles forever so UpdateState stays here until the scene changes.
    /// </summary>
    IEnumerator StateNewGame()
    {
        var door = Resources.Load<TransitionDoorUI>("UI/Prefabs/Transitions/TransitionDoor");
        var doorInstance = Instantiate(door, GameObject.Find("UI").transform);
        doorInstance.Initialize(TransitionDoorType.OpenToClosed, 100, (doorGo) =>
        {
            // The string overload of StartCoroutine finds the private LoadSceneCoroutine by name
            // and passes "stage" as its argument.
            StartCoroutine("LoadSceneCoroutine", "stage");
        });

        while (true)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Fades the UI/Fade image to opaque black at 3 alpha per second, about a third of a second,
    /// then loads "menu" and idles until the scene switches.
    /// </summary>
    public IEnumerator StateExitToMenu()
    {
        var fade = GameObject.Find("UI/Fade").GetComponent<Image>();

        while (fade.color.a < 1.0f)
        {
            var newFadeValue = (fade.color.a + (Time.deltaTime*3));
            fade.color = new Color(0f, 0f, 0f, newFadeValue);
            yield return new WaitForSeconds(0.01f);
        }

        StartCoroutine("LoadSceneCoroutine", "menu");

        while (true)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    /// <summary>
    /// Holding activation keeps progress at 0.9 until loading finishes. The code then allows
    /// activation so the scene switches.
    /// </summary>
    private IEnumerator LoadSceneCoroutine(string sceneName)
    {
        AsyncOperation stageScene = SceneManager.LoadSceneAsync(sceneName);
        stageScene.allowSceneActivation = false;
        while (!stageScene.isDone)
        {
            if (stageScene.progress == 0.9f)
                stageScene.allowSceneActivation = true;
            yield return null;
        }
    }
    
    public void SwitchState(int state)
    {
        // NewGame and Quit can arrive from the pause menu while Time.timeScale is 0, so time is
        // restored before the state changes.
        if (state == (int)StageState.NewGame || state == (int)StageState.Quit)
        {
            Time.timeScale = 1.0f;
        }

        _state = (StageState)state;
    }

    public void SwitchSubState(int subState)
    {
        _subState = (StageSubState)subState;
    }

    /// <summary>
    /// Looks up the panel by path under "UI", shows it with the exit confirmation hidden, and
    /// freezes time. UpdateState then sits in StatePaused.
    /// </summary>
    public void Pause()
    {
        var ui = GameObject.Find("UI");
        var pausePanel = ui.transform.Find("PausePanel").gameObject;
        pausePanel.SetActive(true);
        var exitConfirm = ui.transform.Find("PausePanel/ExitConfirm").gameObject;
        exitConfirm.SetActive(false);
        Time.timeScale = 0.0f;
        _state = StageState.Paused;
    }
    
    /// <summary>
    /// Always returns to Running, whatever state was active before the pause.
    /// </summary>
    public void UnPause()
    {
        var ui = GameObject.Find("UI");
        var pausePanel = ui.transform.Find("PausePanel").gameObject;
        pausePanel.SetActive(false);

        Time.timeScale = 1.0f;
        _state = StageState.Running;
    }

    public void EndGameConfirm()
    {
        var ui = GameObject.Find("UI");
        var exitConfirm = ui.transform.Find("PausePanel/ExitConfirm").gameObject;
        exitConfirm.SetActive(true);
    }

    public void CancelEndGameConfirm()
    {
        var ui = GameObject.Find("UI");
        var exitConfirm = ui.transform.Find("PausePanel/ExitConfirm").gameObject;
        exitConfirm.SetActive(false);
    }

    /// <summary>
    /// Unequipping happens at once. Equipping requires CanEquip and also switches to the Powerup
    /// sub-state, which pauses the timer and plays the powerup animation.
    /// </summary>
    public void ToggleGadgetEquip()
    {
        if (_currentGadget.IsEquipped)
        {
            _currentGadget.SetEquip(false);
        }
        else if (_currentGadget.CanEquip)
        {
            _currentGadget.SetEquip(true);
            SwitchSubState((int)StageSubState.Powerup);
        }
    }

}
