/*
 * Runs one player's side of a fixed-step lockstep simulation over Photon, and only on the instance
 * whose PhotonView is owned locally. Each fixed step that is not waiting advances a frame counter
 * and all game systems. Every gameTurnLength frames a lockstep turn broadcasts the player's queued
 * upgrades, terrain, spells, unit slot layouts and lag vote. Every client, the sender included,
 * passes those actions through PendingActions, which schedules them for two turns after the send
 * turn, so all clients apply them on the same turn. Confirmation events are counted per turn to
 * decide when the next turn may start. Unit waves spawn from shared slot arrays on a LoopCount
 * timer, while input and display run separately each rendered frame.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Every Unity callback and OnEvent checks photonView.IsMine first, so any manager not owned by
/// this client does nothing.
/// </summary>
public class PhotonPlayerManager : MonoBehaviour
{

    /// <summary>
    /// Unit layouts waiting to take effect, one dictionary per team and side, keyed by the turn on
    /// which they apply (send turn + 2). Each value holds one unit number per deployment slot, with
    /// 0 for an empty slot. SetupNextWave consumes and removes an entry when its turn arrives.
    /// </summary>
    [SerializeField]
    private Dictionary<long, int[]> pendingGreenUnitsLeft = new Dictionary<long, int[]>();

    [SerializeField]
    private Dictionary<long, int[]> pendingGreenUnitsRight = new Dictionary<long, int[]>();

    [SerializeField]
    private Dictionary<long, int[]> pendingBlueUnitsLeft = new Dictionary<long, int[]>();

    [SerializeField]
    private Dictionary<long, int[]> pendingBlueUnitsRight = new Dictionary<long, int[]>();

    [SerializeField]
    private Dictionary<long, int[]> pendingRedUnitsLeft = new Dictionary<long, int[]>();

    [SerializeField]
    private Dictionary<long, int[]> pendingRedUnitsRight = new Dictionary<long, int[]>();

    //SET UNITS

    public Unit[] GreenRight;

    /// <summary>
    /// The layouts that waves currently spawn from: Right arrays spawn clockwise and Left arrays
    /// counterclockwise. They persist between turns, so a team keeps spawning its last received
    /// layout until SpawnSetupGreen, SpawnSetupBlue or SpawnSetupRed replaces it.
    /// </summary>
    public Unit[] GreenLeft;

    public Unit[] BlueRight;

    public Unit[] BlueLeft;

    public Unit[] RedRight;

    public Unit[] RedLeft;

    private PhotonView photonView;

    /// <summary>
    /// Indexed by team: 0 is green, 1 blue and 2 red. These are the same numbers sent as the
    /// commander in events and mapped to tags in PendingActions.
    /// </summary>
    public Commander[] commander;

    // Scripts

    private CameraController cameraController;

    private GameManager gameManager;

    private GameSetupController gameSetupController;

    private PoolManager poolManager;

    private UnitInventoryManager unitInventoryManager;
    private UnitInventory unitInventory;

    private UpgradeManager upgradeManagerGeneral;

    private UpgradeManager upgradeManagerUnits;

    private SpellManager spellManager;

    private PassivesManager passivesManager;

    private ResourceTracker resourceTracker;

    private UpgradeTracker upgradeTracker;

    private TerrainManager terrainManager;

    // Deployment Panels

    private GameObject unitDeploymentPanelLeft;

    private GameObject unitDeploymentPanelRight;

    private UnitSlot[] unitSlotsLeft;

    private UnitSlot[] unitSlotsRight;

    private SellUnit sellUnitRight;

    private SellUnit sellUnitLeft;

    //SkyManager
    private CapturePointManager capturePointManager;
    private SkyManager skyManager;

    //MenuManager
    private MenuManager menuManager;

    //Player Spells
    private PhotonPlayerSpells photonPlayerSpells;

    //Player Era
    private PhotonPlayerEra photonPlayerEra;

    // Single Player AI
    private SinglePlayerAi singlePlayerAi;

    //Commanders
    private Commander commanderSO;
    private GameObject camera;

    // Spawning Things
    private float sentryOffset = 0.3f;

    /// <summary>
    /// Degrees each sentry is turned away from its commander's angle. sentryOffset is how far
    /// inside the commander's radius the sentry stands.
    /// </summary>
    private int sentryRotation = 21;

    long elapsedTime = 0;

    // Packaging Up Pending Actions
    //Systems

    private long spawnRound = 1;

    /// <summary>
    /// Wave timing in simulation steps. A wave starts once LoopCount passes spawnDelay *
    /// spawnRound, and column n of the wave waits until spawnTimer drops to spawnDelay -
    /// columnDelay * n.
    /// </summary>
    private long spawnDelay = 1050;

    private long spawnTimer = 0;

    private long columnDelay = 45;

    /// <summary>
    /// Set when the current column's delay has passed, and cleared as soon as that column spawns.
    /// </summary>
    private bool allowSpawn = false;

    /// <summary>
    /// Index of the next column to spawn in the current wave, from 0 to numberOfColumns - 1.
    /// </summary>
    private int waveColumn = 0;

    private bool spawnColumns = false;

    /// <summary>
    /// Scratch value that SpawnColumn writes for each unit; it only carries the row into SpawnUnit.
    /// </summary>
    private int row = 0;

    // How Many Units In A Wave
    private int numberOfColumns = 5;

    /// <summary>
    /// Counts simulation steps. FixedUpdate adds one per ordinary frame and LockStepTurn adds one
    /// per turn step. Steps spent waiting on confirmations add nothing, so the spawn timer advances
    /// the same way on every client.
    /// </summary>
    public long LoopCount = 0;

    // Game Turns
    // Game Frame
    public long gameFrame = 0;

    // How long until the game does a confirmation.
    public long gameTurnLength = 11;

    /// <summary>
    /// Upper bound on gameTurnLength as lag votes move it one frame at a time. minGameTurnLength is
    /// the lower bound.
    /// </summary>
    private long maxGameTurnLength = 25;

    // No shorter than a single player's turn
    private long minGameTurnLength = 8;

    // The key is the turn. The value is 1 for slower or -1 for faster.
    private Dictionary<long, int> gameTurnLag = new Dictionary<long, int>();

    // Game Turn thats synced
    public long gameTurn = 0;

    /// <summary>
    /// Fixed steps this client has spent waiting for confirmations since its last slow-down vote.
    /// Only the master client turns this count into a vote.
    /// </summary>
    public int lagCount = 0;

    /// <summary>
    /// Turns completed since the last wait or speed-up vote. It must exceed 50 before the master
    /// client votes to shorten turns.
    /// </summary>
    public int lagDecreaseCounter = 0;

    // GameTurn confirmation dictionary which holds which players confirm.
    private Dictionary<long, GameTurnConfirmation> gameTurnDictionary = new Dictionary<long, GameTurnConfirmation>();


    /// <summary>
    /// Confirmation counts for gameTurn, gameTurn - 1 and gameTurn + 1. LockStepTurn shifts them
    /// down one slot per turn, and confirmations for turns further away wait in gameTurnDictionary.
    /// </summary>
    private long currentTurnConfirms = 0;

    private long previousTurnConfirms = 0;

    private long nextTurnConfirms = 0;

    /// <summary>
    /// Stays false until CheckPlayerStart succeeds. Until then FixedUpdate does nothing else.
    /// </summary>
    private bool gameStart = false;


    /// <summary>
    /// Subscribes to every Photon event. OnDisable removes the handler, so a disabled manager stops
    /// handling lockstep and confirmation events.
    /// </summary>
    public void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
    }

    public void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;
    }

    /// <summary>
    /// Resolves collaborators by absolute scene path. Each named object must exist, because calling
    /// GetComponent on a failed GameObject.Find throws. Start and the update loops rely on these
    /// references.
    /// </summary>
    private void Awake()
    {
        photonView = GetComponent<PhotonView>();

        camera = GameObject.Find("/CameraPivot/Main Camera");

        cameraController = camera.GetComponent<CameraController>();

        gameManager = GameObject.Find("/GameManager").GetComponent<GameManager>();

        gameSetupController = GameObject.Find("/GameSetup").GetComponent<GameSetupController>();

        poolManager = GameObject.Find("/PoolManager").GetComponent<PoolManager>();

        resourceTracker = GameObject.Find("/Canvas/ResourcePanel").GetComponent<ResourceTracker>();

        upgradeTracker = GameObject.Find("/Upgrades").GetComponent<UpgradeTracker>();

        unitInventoryManager = GameObject.Find("/Canvas/InventoryPanel").GetComponent<UnitInventoryManager>();

        unitInventory = GameObject.Find("/Canvas/InventoryPanel/UnitSelectionPanel").GetComponent<UnitInventory>();

        upgradeManagerGeneral = GameObject.Find("/Canvas/InventoryPanel/UpgradesPanelGeneral").GetComponent<UpgradeManager>();

        upgradeManagerUnits = GameObject.Find("/Canvas/InventoryPanel/UpgradesPanelUnits").GetComponent<UpgradeManager>();

        spellManager = GameObject.Find("/Canvas/SpellSelectionPanel").GetComponent<SpellManager>();

        passivesManager = GameObject.Find("/Canvas/PassivesPanel").GetComponent<PassivesManager>();

        unitDeploymentPanelLeft = GameObject.Find("/Canvas/InventoryPanel/UnitDeploymentPanelLeft");


        unitDeploymentPanelRight = GameObject.Find("/Canvas/InventoryPanel/UnitDeploymentPanelRight");


        // One UnitSlot per deployment slot in child order. That order is the slot index encoded by
        // SetSpawnSequence and decoded by every other client.
        unitSlotsLeft = unitDeploymentPanelLeft.GetComponentsInChildren<UnitSlot>();


        unitSlotsRight = unitDeploymentPanelRight.GetComponentsInChildren<UnitSlot>();

        sellUnitLeft = GameObject.Find("/Canvas/InventoryPanel/UnitSellPanelLeft").GetComponent<SellUnit>();

        sellUnitRight = GameObject.Find("/Canvas/InventoryPanel/UnitSellPanelRight").GetComponent<SellUnit>();


        terrainManager = GameObject.Find("/TerrainManager").GetComponent<TerrainManager>();

        singlePlayerAi = GetComponent<SinglePlayerAi>();

        //Sky
        capturePointManager = GameObject.Find("/World/StructureLayer/CapturePoints").GetComponent<CapturePointManager>();

        skyManager = GameObject.Find("/World/BackgroundLayers").GetComponent<SkyManager>();

        //MenuManager
        menuManager = GameObject.Find("/Canvas").GetComponent<MenuManager>();

        photonPlayerSpells = GetComponent<PhotonPlayerSpells>();

        photonPlayerEra = GetComponent<PhotonPlayerEra>();
    }


    // Start is called before the first frame update
    void Start()
    {
        if (photonView.IsMine)
        {
            // CommanderSelection is this player's team index. It is also the commander number sent
            // with each lockstep event.
            commanderSO = commander[CrossSceneStaticInfo.CommanderSelection];
            Quaternion initialCameraRot = Quaternion.Euler(0, 0, commanderSO.commanderRotation);
            // Rotates the camera's parent pivot, so the camera turns to the selected commander's
            // angle.
            camera.transform.parent.rotation = initialCameraRot;
            cameraController.SetCameraZ(commanderSO.commanderRotation);

            InitializeUiPanels();

            // All three commanders are spawned on every client, because each client runs the whole
            // simulation itself.
            SpawnCommander(0);
            SpawnCommander(1);
            SpawnCommander(2);

            if (CrossSceneStaticInfo.singlePlayer == true)
            {
                // Single player uses the minimum turn length; no lag votes are applied there, so
                // this length stays fixed.
                gameTurnLength = 8;
            }

            // If other players are not ready yet, gameStart stays false and FixedUpdate retries
            // this check every fixed step.
            CheckPlayerStart();
        }
    }

    // Similar to Update except it occurs at a fixed delta time. By default its 0.02
    private void FixedUpdate()
    {
        if (photonView.IsMine)
        {
            // Check to see if game is initialized off the bat.
            if (gameStart == false)
            {
                CheckPlayerStart();
                return;
            }

            // If the frame count equals the turn count then its time to do a lock step.
            if (gameFrame == gameTurnLength)
            {
                // Single player never waits for confirmations.
                if (CrossSceneStaticInfo.singlePlayer == true)
                {
                    LockStepTurn();
                    return;
                }
                else
                {
                    // Turn 0 has nothing to confirm, so the first lockstep turn always proceeds.
                    if (gameTurn == 0)
                    {
                        LockStepTurn();
                    }
                    else if (gameTurn == 1)
                    {
                        // At turn 1 there is no earlier turn, so turn 1's own confirmations are
                        // required. From turn 2 on only the previous turn must be confirmed, which
                        // lets each client run one turn ahead of its confirmations.
                        if (CheckTurnConfirmations(gameTurn) == true)
                        {
                            LockStepTurn();
                        }
                        else
                        {
                            Debug.Log("TURN 1 WAITING ON PLAYER");
                        }
                    }
                    else
                    {
                        if (CheckTurnConfirmations(gameTurn - 1) == true)
                        {
                            LockStepTurn();
                        }
                        else
                        {
                            // A waiting step leaves gameFrame, LoopCount and the simulation
                            // untouched, so the check repeats on the next fixed step. Each repeat
                            // raises lagCount and cancels progress toward a speed-up vote.
                            Debug.Log("WAITING ON PLAYER");
                            //Set lag counter to 0
                            lagDecreaseCounter = 0;
                            //Increase local lag counter
                            lagCount += 1;
                        }
                    }

                    // Returning here skips the frame increment, so the next step runs frame 0 of
                    // the new turn.
                    return;
                }
            }
            else
            {
                // THIS IS WHERE PER FRAME LOCKSTEP STUFF HAPPENS
                if (gameManager.endGame == false)
                {
                    // Frames 0 through gameTurnLength - 1 each run one simulation step, and the
                    // lockstep step runs one more. At the default length of 11, a turn is
                    // therefore 12 simulation steps.
                    AllGameUpdates();
                }

                gameFrame += 1;

                LoopCount++;
            }
        }
    }

    // LOCKSTEP ACTIONS SHOULD OCCUR HERE
    private void LockStepTurn()
    {
        // Increments first, because the event sent below and every pending lookup use the new turn
        // number.
        gameTurn++;
        // SET UI INFO FOR GAME
        gameManager.SetGameTurn(gameTurn);
        // SEND INFO ABOUT LAST GAME TURN
        if (CrossSceneStaticInfo.fullAiBattle == false)
        {
            // In a full AI battle nothing is sent, so this client queues no actions of its own.
            EVENT_PlayerLockstepTurn(gameTurn);
        }

        // MOVE UP VALUES THAT KEEP TRACK OF CONCURRENT GAMETURNS.
        previousTurnConfirms = currentTurnConfirms;
        // The old next-turn count becomes the current count because the turn just advanced. A
        // record for the new gameTurn can also already be in gameTurnDictionary if it arrived two
        // or more turns early; its Total is added to the count.
        currentTurnConfirms = nextTurnConfirms;
        nextTurnConfirms = 0;

        // IF PENDING ACTIONS HOLDS CURRENT TURN
        if (gameTurnDictionary.ContainsKey(gameTurn))
        {
            currentTurnConfirms += gameTurnDictionary[gameTurn].Total();

            // AFTER ITS ACCESSED REMOVE.
            gameTurnDictionary.Remove(gameTurn);
        }

        if (gameManager.endGame == false)
        {
            //Figure Out What To Spawn
            SetupNextWave(gameTurn);

            // The lockstep step also advances the simulation, after the turn's layouts are in
            // place.
            AllGameUpdates();
        }

        if (CrossSceneStaticInfo.singlePlayer == false)
        {
            //Confirm to do lower grade turn lengths.
            lagDecreaseCounter += 1;

            // Looking to see if there was a lag request for this turn.
            if (gameTurnLag.ContainsKey(gameTurn))
            {
                // A vote scheduled for this turn moves the length by one frame within 8 to 25; for
                // example, 11 becomes 12 on a +1. Every client scheduled the master's vote for the
                // same turn, so their frame counts stay aligned.
                if (gameTurnLag[gameTurn] == 1)
                {
                    if (gameTurnLength < maxGameTurnLength)
                    {
                        gameTurnLength += 1;
                    }
                }
                else if (gameTurnLag[gameTurn] == -1)
                {
                    if (gameTurnLength > minGameTurnLength)
                    {
                        gameTurnLength -= 1;
                    }
                }
            }
        }

        //Reset game frame count
        gameFrame = 0;
        // Counts the lockstep step itself as a simulation step.
        LoopCount += 1;
    }

    /// <summary>
    /// Runs once per rendered frame and handles only input and display, so frame rate does not
    /// change the simulation.
    /// </summary>
    private void Update()
    {
        if (photonView.IsMine)
        {
            ButtonPressing();

            if (gameManager.endGame == false)
            {
                AllDisplayUpdates();
            }
        }
    }

    // Global game updates with no display updates
    private void AllGameUpdates()
    {
        //Time until next spawn
        spawnTimer = (spawnDelay * spawnRound - LoopCount);

        // spawnTimer is computed first, before UnitSpawnSetup reads it; the resource display also
        // shows it.
        SinglePlayerTurn();

        UnitSpawnSetup();

        upgradeTracker.GameUpdate(gameTurn);

        spellManager.CooldownGameUpdate();

        upgradeManagerGeneral.CooldownGameUpdate();

        upgradeManagerUnits.CooldownGameUpdate();

        poolManager.GameUpdateActiveUnits();

        poolManager.GameUpdateActiveProjectiles();

        skyManager.GameUpdate();

        photonPlayerSpells.GameUpdate(gameTurn);

        photonPlayerEra.GameUpdate();

        terrainManager.GameUpdate();

        resourceTracker.GameUpdate();

        sellUnitLeft.GameUpdate();

        sellUnitRight.GameUpdate();
    }
    // Global game display updates with no game loop updates
    private void AllDisplayUpdates()
    {
        //Camera
        cameraController.DisplayUpdate();
        resourceTracker.DisplayUpdate(spawnTimer, spawnRound);
        skyManager.DisplayUpdate();
        capturePointManager.DisplayUpdate();
        spellManager.CooldownDisplayUpdate();
        upgradeManagerGeneral.CooldownDisplayUpdate();
        upgradeManagerUnits.CooldownDisplayUpdate();
        photonPlayerSpells.DisplayUpdate();
        photonPlayerEra.DisplayUpdate();

        sellUnitLeft.DisplayUpdate();

        sellUnitRight.DisplayUpdate();

        poolManager.DisplayUpdateActiveUnits();

        poolManager.DisplayUpdateActiveProjectiles();
    }

    // Mimic inputs from another player for testing game.
    private void SinglePlayerTurn()
    {
        //SINGLE PLAYER OPTION
        if (CrossSceneStaticInfo.singlePlayer == true)
            singlePlayerAi.SinglePlayerStuff(LoopCount);
    }

    #region "Round Based Unit Spawning"
    // Round Based Unit Spawn Functions
    // Setup for next turn. put stuff in here its called on each turn.
    private void SetupNextWave(long lockStepTurn)
    {
        // Each team's layout for this turn replaces that side's current array. If no entry exists,
        // the previous layout stays in force.
        if (pendingGreenUnitsLeft.ContainsKey(lockStepTurn))
        {
            SpawnSetupGreen(pendingGreenUnitsLeft[lockStepTurn], false);
            pendingGreenUnitsLeft.Remove(lockStepTurn);
        }

        if (pendingGreenUnitsRight.ContainsKey(lockStepTurn))
        {
            SpawnSetupGreen(pendingGreenUnitsRight[lockStepTurn], true);
            pendingGreenUnitsRight.Remove(lockStepTurn);
        }

        if (pendingBlueUnitsLeft.ContainsKey(lockStepTurn))
        {
            SpawnSetupBlue(pendingBlueUnitsLeft[lockStepTurn], false);
            pendingBlueUnitsLeft.Remove(lockStepTurn);
        }

        if (pendingBlueUnitsRight.ContainsKey(lockStepTurn))
        {
            SpawnSetupBlue(pendingBlueUnitsRight[lockStepTurn], true);
            pendingBlueUnitsRight.Remove(lockStepTurn);
        }

        if (pendingRedUnitsLeft.ContainsKey(lockStepTurn))
        {
            SpawnSetupRed(pendingRedUnitsLeft[lockStepTurn], false);
            pendingRedUnitsLeft.Remove(lockStepTurn);
        }

        if (pendingRedUnitsRight.ContainsKey(lockStepTurn))
        {
            SpawnSetupRed(pendingRedUnitsRight[lockStepTurn], true);
            pendingRedUnitsRight.Remove(lockStepTurn);
        }
    }
    #endregion


    #region "Interval/Column Based Unit Spawning"
    // Interval/Column Based Unit Spawn Functions
    private void UnitSpawnSetup()
    {
        // The timer goes negative once LoopCount passes spawnDelay * spawnRound. In round 1,
        // LoopCount 1051 gives 1050 - 1051 = -1, so the round advances to 2 and a wave begins.
        if (spawnTimer < 0)
        {
            //Reset spawn trackers
            spawnRound += 1;

            spawnColumns = true;
        }

        if (spawnColumns == true)
        {

            // Set up wait timer on individual spawns for delays
            if (spawnTimer <= (spawnDelay - (columnDelay * waveColumn)))
            {
                // On the step the round advances, spawnTimer still holds that negative value, so
                // column 0 spawns at once. On the next step the timer is 2100 - 1052 = 1048, and
                // column 1 waits for 1005 or less, about 45 steps later; column 4 needs 870 or
                // less.
                allowSpawn = true;
            }

            if (allowSpawn == true)
            {
                // A dead team skips its columns, but the column counter still advances for the
                // wave.
                if (gameManager.greenDeath == false)
                {
                    //All the commanders are allowed to spawn. Right is cockwise, left is counter.
                    SpawnColumn(0, GreenRight, waveColumn, true);
                    SpawnColumn(0, GreenLeft, waveColumn, false);
                }
                if (gameManager.blueDeath == false)
                {
                    //All the commanders are allowed to spawn. Right is cockwise, left is counter.
                    SpawnColumn(1, BlueRight, waveColumn, true);
                    SpawnColumn(1, BlueLeft, waveColumn, false);
                }
                if (gameManager.redDeath == false)
                {
                    //All the commanders are allowed to spawn. Right is cockwise, left is counter.
                    SpawnColumn(2, RedRight, waveColumn, true);
                    SpawnColumn(2, RedLeft, waveColumn, false);
                }

                allowSpawn = false;
                //Go to next column
                waveColumn++;
                // After the last column the wave ends, and spawning waits for the timer to go
                // negative again in the next round.
                if (waveColumn == numberOfColumns)
                {
                    spawnColumns = false;
                    waveColumn = 0;
                }
            }

        }
    }
    #endregion

    #region "Common Spawning Methods"
    /// <summary>
    /// Instantiates the commander and both sentries at the world origin, turned by their angles,
    /// then moves each child 0 along its local y axis. The rotation therefore sets the direction
    /// from the origin and the y offset sets the distance.
    /// </summary>
    private void SpawnCommander(int selectedCommander)
    {
        Commander selectedCommanderUnit = commander[selectedCommander];
        var commanderUnitPrefab = selectedCommanderUnit.commanderPrefab;
        Quaternion commanderRot = Quaternion.Euler(0, 0, selectedCommanderUnit.commanderRotation);
        int commanderPosTemp = selectedCommanderUnit.commanderPosition;

        var commanderUnit = Instantiate(commanderUnitPrefab, Vector3.zero, commanderRot);

        commanderUnit.transform.GetChild(0).localPosition = new Vector2(0, commanderPosTemp);
        ApplyCommanderStats(commanderUnit, selectedCommander, commanderPosTemp, selectedCommanderUnit.commanderRotation);

        //******* COMMANDER SENTRY *******

        var commanderSentry = selectedCommanderUnit.commanderSentry.unitPrefab;
        int rotationTemp;
        // The right sentry sits sentryRotation degrees below the commander's angle.
        if (selectedCommander == 0)
        {
            rotationTemp = selectedCommanderUnit.commanderRotation - sentryRotation;
        }
        else
        {
            rotationTemp = selectedCommanderUnit.commanderRotation - sentryRotation;
        }

        var sentryUnitRight = Instantiate(commanderSentry, Vector3.zero, Quaternion.Euler(0, 0, rotationTemp));

        sentryUnitRight.transform.GetChild(0).localPosition = new Vector2(0, commanderPosTemp - sentryOffset);
        ApplySentryStats(sentryUnitRight, selectedCommander, commanderPosTemp, rotationTemp);
        // The right sentry is drawn unflipped and moves clockwise; the left sentry is flipped and
        // moves counterclockwise.
        sentryUnitRight.transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>().flipX = false;
        sentryUnitRight.transform.GetChild(0).GetComponent<UnitManager>().clockwise = true;

        // For commander 0 the left sentry's angle is sentryRotation alone, not added to
        // commanderRotation. The other commanders use commanderRotation + sentryRotation.
        if (selectedCommander == 0)
        {
            rotationTemp = sentryRotation;
        }
        else
        {
            rotationTemp = selectedCommanderUnit.commanderRotation + sentryRotation;
        }

        var sentryUnitLeft = Instantiate(commanderSentry, Vector3.zero, Quaternion.Euler(0, 0, rotationTemp));

        sentryUnitLeft.transform.GetChild(0).localPosition = new Vector2(0, commanderPosTemp - sentryOffset);
        ApplySentryStats(sentryUnitLeft, selectedCommander, commanderPosTemp, rotationTemp);
        sentryUnitLeft.transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>().flipX = true;
        sentryUnitLeft.transform.GetChild(0).GetComponent<UnitManager>().clockwise = false;

        //******* ADD UNITS TO POOL *******

        poolManager.AddPoolUnit(commanderUnit);
        // All three objects are handed to the pool manager, which runs their per-step updates.
        poolManager.AddPoolUnit(sentryUnitRight);
        poolManager.AddPoolUnit(sentryUnitLeft);
    }

    /// <summary>
    /// Needs commanderSO, so it runs only after Start has chosen the commander.
    /// </summary>
    private void InitializeUiPanels()
    {
        //Initialize Starting Units
        List<Unit> startingUnits = new List<Unit>(commanderSO.commanderUnits);
        unitInventory.InitializeStartingUnits(startingUnits);
        unitInventoryManager.RefreshUnitSelectionSlots();

        //Initialize Starting General Upgrades
        List<Upgrade> startingGeneralUpgrades = new List<Upgrade>(commanderSO.generalUpgrades);
        upgradeManagerGeneral.InitializeStartingUpgrades(startingGeneralUpgrades);

        //Initialize Starting Units Upgrades
        List<Upgrade> startingUnitsUpgrades = new List<Upgrade>(commanderSO.unitUpgrades);
        upgradeManagerUnits.InitializeStartingUpgrades(startingUnitsUpgrades);

        //Initialize Player Spells
        List<Spell> startingSpells = CrossSceneStaticInfo.CommanderSpells;
        spellManager.InitializeSpells(startingSpells);

        //Initialize Player Passives
        List<Passive> startingPassives = CrossSceneStaticInfo.CommanderPassives;
        passivesManager.InitializePassives(startingPassives);

    }

    /// <summary>
    /// Encodes a slot panel as 15 ints in slot order: the unit number of each slot's unit, or 0 if
    /// the slot is empty. More than 15 slots would index past the array. Fewer slots leave trailing
    /// zeros, which decode as empty.
    /// </summary>
    private int[] SetSpawnSequence(UnitSlot[] unitSlotArray)
    {
        int[] instantiatedUnits = new int[15];

        for (int i = 0; i < unitSlotArray.Length; i++)
        {
            if (unitSlotArray[i].unit == null)
            {
                instantiatedUnits[i] = 0;
            }
            else
            {
                instantiatedUnits[i] = unitSlotArray[i].unit.unitNumber;
            }
        }

        return instantiatedUnits;
    }

    /// <summary>
    /// Decodes a received sequence into GreenRight (clockwise) or GreenLeft. Zeros and unknown
    /// numbers both become null, so indexes stay aligned with the sender's slots.
    /// </summary>
    private void SpawnSetupGreen(int[] eventUnits, bool eventCockwise)
    {
        if (eventCockwise == true)
        {
            GreenRight = new Unit[eventUnits.Length];
            for (int i = 0; i < eventUnits.Length; i++)
                if (eventUnits[i] == 0)
                {
                    GreenRight[i] = null;
                }
                else
                {
                    GreenRight[i] = GetCommanderUnit(0, eventUnits[i]);
                }
        }
        else
        {
            GreenLeft = new Unit[eventUnits.Length];
            for (int i = 0; i < eventUnits.Length; i++)
                if (eventUnits[i] == 0)
                {
                    GreenLeft[i] = null;
                }
                else
                {
                    GreenLeft[i] = GetCommanderUnit(0, eventUnits[i]);
                }
        }
    }

    /// <summary>
    /// Same decoding as the green method, for commander 1.
    /// </summary>
    private void SpawnSetupBlue(int[] eventUnits, bool eventCockwise)
    {
        if (eventCockwise == true)
        {
            BlueRight = new Unit[eventUnits.Length];
            for (int i = 0; i < eventUnits.Length; i++)
                if (eventUnits[i] == 0)
                {
                    BlueRight[i] = null;
                }
                else
                {
                    BlueRight[i] = GetCommanderUnit(1, eventUnits[i]);
                }
        }
        else
        {
            BlueLeft = new Unit[eventUnits.Length];
            for (int i = 0; i < eventUnits.Length; i++)
                if (eventUnits[i] == 0)
                {
                    BlueLeft[i] = null;
                }
                else
                {
                    BlueLeft[i] = GetCommanderUnit(1, eventUnits[i]);
                }
        }
    }

    /// <summary>
    /// Same decoding as the green method, for commander 2.
    /// </summary>
    private void SpawnSetupRed(int[] eventUnits, bool eventCockwise)
    {
        if (eventCockwise == true)
        {
            RedRight = new Unit[eventUnits.Length];
            for (int i = 0; i < eventUnits.Length; i++)
                if (eventUnits[i] == 0)
                {
                    RedRight[i] = null;
                }
                else
                {
                    RedRight[i] = GetCommanderUnit(2, eventUnits[i]);
                }
        }
        else
        {
            RedLeft = new Unit[eventUnits.Length];
            for (int i = 0; i < eventUnits.Length; i++)
                if (eventUnits[i] == 0)
                {
                    RedLeft[i] = null;
                }
                else
                {
                    RedLeft[i] = GetCommanderUnit(2, eventUnits[i]);
                }
        }
    }

    // Looks up a unit by its unit number; unknown numbers count as an empty slot.
    private Unit GetCommanderUnit(int commanderIndex, int unitNumber)
    {
        // Unit numbers are 1-based. For example, with 6 units, 1 returns the first entry and 7
        // returns null.
        var units = commander[commanderIndex].commanderUnits;
        if (unitNumber < 1 || unitNumber > units.Count())
        {
            return null;
        }
        return units[unitNumber - 1];
    }

    // Spawn based on a column count.
    private void SpawnColumn(int unitCommander, Unit[] spawnArray, int spawnColumn, bool clockwise)
    {
        // Column c of a wave is slots c, c + 5 and c + 10; for example, column 2 spawns slots 2, 7
        // and 12 in rows 0, 1 and 2. Null slots and indexes past the array end are skipped.
        for (int i = 0; i < spawnArray.Length; i += numberOfColumns)
        //This is for one column at a time.
        {
            int currentUnit = spawnColumn + i;

            if (currentUnit < spawnArray.Length && spawnArray[currentUnit] != null)
            {
                if (currentUnit < numberOfColumns)
                {
                    row = 0;
                }
                else if (currentUnit < (numberOfColumns * 2))
                {
                    row = 1;
                }
                else
                {
                    row = 2;
                }

                SpawnUnit(unitCommander, spawnArray[currentUnit].unitNumber, row, clockwise);
            }

        }
    }

    // Spawn the actual unit. Set unit animation information and stats. Load it into the object pool.
    private void SpawnUnit(int unitCommander, int unitNumber, int row, bool clockwise)
    {
        Commander commanderUnit = commander[unitCommander];
        // unitNumber is 1-based here too, matching GetCommanderUnit.
        Unit selectedUnit = commanderUnit.commanderUnits[unitNumber - 1];
        var selectedUnitPrefab = selectedUnit.unitPrefab;

        int spawnPos;

        // Row 0 gets commanderPosition + 1, row 1 the position itself and row 2 one less; for
        // example, position 10 gives 11, 10 and 9.
        switch (row)
        {
            case 0:
                spawnPos = commanderUnit.commanderPosition + 1;
                break;
            case 1:
                spawnPos = commanderUnit.commanderPosition;
                break;
            case 2:
                spawnPos = commanderUnit.commanderPosition - 1;
                break;
            default:
                spawnPos = commanderUnit.commanderPosition;
                break;
        }

        poolManager.SpawnUnitFromPool(selectedUnitPrefab, selectedUnit, unitCommander, clockwise, spawnPos, commanderUnit.commanderRotation);
    }


    // Set Starting Info For Each Unit that Spawns.
    private void ApplySentryStats(GameObject unitPrefab, int unitCommander, int spawnPos, int initialRot)
    {
        // Takes the first UnitStats and UnitManager found under the instantiated object.
        var stats = unitPrefab.GetComponentInChildren<UnitStats>();
        var unitManager = unitPrefab.GetComponentInChildren<UnitManager>();

        Unit selectedUnit = commander[unitCommander].commanderSentry;

        stats.SetupSentryValues(selectedUnit);
        unitManager.SetupSentryValues(selectedUnit, spawnPos, initialRot);
    }
    private void ApplyCommanderStats(GameObject unitPrefab, int selectedCommander, int spawnPos, int initialRot)
    {
        // Same lookup as ApplySentryStats, but the values come from the whole commander entry
        // rather than its sentry.
        var unitManager = unitPrefab.GetComponentInChildren<UnitManager>();
        var stats = unitPrefab.GetComponentInChildren<UnitStats>();

        Commander unit = commander[selectedCommander];

        stats.SetupCommanderValues(unit, selectedCommander);
        unitManager.SetupCommanderValues(unit, spawnPos, initialRot);
    }
    #endregion


    #region "PhotonStuff"
    // Queues the actions of a player for the turn two turns after the event turn.
    private void PendingActions(int eventCommander, long eventGameTurn, int[] eventUpgrades, int[] eventTerrain, string[] eventSpellName, int[] eventSpellSection, int[] eventUnitsL, int[] eventUnitsR, int eventLag)
    {
        // An action sent on turn T is applied by every client, the sender included, on turn T + 2.
        // This gives the event time to reach the others before that turn runs.
        long turnSpawn = eventGameTurn + 2;

        #region "Upgrades"
        if (eventUpgrades.Length != 0)
        {
            for (int i = 0; i < eventUpgrades.Length; i++)
            {
                // Upgrades are keyed as a "commander_id" string, so the tracker knows whose
                // upgrade it is.
                upgradeTracker.pendingUpgrades.Add(new System.Tuple<long, string>(turnSpawn, eventCommander + "_" + eventUpgrades[i]));
            }
        }
        #endregion

        #region "Terrain"
        if (eventTerrain.Length != 0)
        {
            for (int i = 0; i < eventTerrain.Length; i++)
            {
                // An unknown commander number leaves the tag and section at their defaults.
                GameTurnTerrain gameTurnTerrain = new GameTurnTerrain();

                switch (eventCommander)
                {
                    case 0:
                        gameTurnTerrain.tagCheck = Enums.Tag.Green;
                        gameTurnTerrain.secNum = eventTerrain[i];
                        break;
                    case 1:
                        gameTurnTerrain.tagCheck = Enums.Tag.Blue;
                        gameTurnTerrain.secNum = eventTerrain[i];
                        break;
                    case 2:
                        gameTurnTerrain.tagCheck = Enums.Tag.Red;
                        gameTurnTerrain.secNum = eventTerrain[i];
                        break;
                    default:
                        break;
                }

                // Same order on every client, however the events arrived: a turn's claims by commander
                int at = photonPlayerSpells.pendingTerrain.FindIndex(p => p.Item1 == turnSpawn && p.Item2.tagCheck > gameTurnTerrain.tagCheck);
                // Inserting before the first same-turn entry with a higher tag keeps a turn's
                // entries sorted by tag. Entries with equal tags stay in the order they were
                // inserted.
                photonPlayerSpells.pendingTerrain.Insert(at < 0 ? photonPlayerSpells.pendingTerrain.Count : at, new System.Tuple<long, GameTurnTerrain>(turnSpawn, gameTurnTerrain));
            }
        }
        #endregion

        #region "Spells"
        if (eventSpellName.Length != 0 && eventSpellSection.Length != 0)
        {
            // If the name and section arrays differ in length, every spell in the event is
            // dropped.
            if (eventSpellName.Length == eventSpellSection.Length)
            {
                for (int i = 0; i < eventSpellName.Length; i++)
                {
                    GameTurnSpell gameTurnSpell = new GameTurnSpell();

                    gameTurnSpell.spellPrefabName = eventSpellName[i];
                    gameTurnSpell.secNum = eventSpellSection[i];
                    gameTurnSpell.commander = eventCommander;

                    // Same order on every client, however the events arrived: a turn's spells by commander
                    int at = photonPlayerSpells.pendingSpells.FindIndex(p => p.Item1 == turnSpawn && p.Item2.commander > eventCommander);
                    photonPlayerSpells.pendingSpells.Insert(at < 0 ? photonPlayerSpells.pendingSpells.Count : at, new System.Tuple<long, GameTurnSpell>(turnSpawn, gameTurnSpell));
                }
            }
        }
        #endregion

        #region "Units"
        // Both sides must be nonempty. Dictionary.Add throws if this commander already has a
        // layout for turnSpawn, so each commander must send at most once per turn.
        if (eventUnitsL.Length != 0 && eventUnitsR.Length != 0)
        {
            switch (eventCommander)
            {
                case 0:
                    pendingGreenUnitsLeft.Add(turnSpawn, eventUnitsL);
                    pendingGreenUnitsRight.Add(turnSpawn, eventUnitsR);
                    break;
                case 1:
                    pendingBlueUnitsLeft.Add(turnSpawn, eventUnitsL);
                    pendingBlueUnitsRight.Add(turnSpawn, eventUnitsR);
                    break;
                case 2:
                    pendingRedUnitsLeft.Add(turnSpawn, eventUnitsL);
                    pendingRedUnitsRight.Add(turnSpawn, eventUnitsR);
                    break;
                default:
                    break;
            }

        }
        #endregion

        #region "Lag"

        //Do the lag counting here
        if (eventLag == 1)
        {
            // If several votes target the same turn, the last one written wins; a vote of 0 writes
            // nothing.
            if (gameTurnLag.ContainsKey(turnSpawn))
            {
                gameTurnLag[turnSpawn] = 1;
            }
            else
            {
                gameTurnLag.Add(turnSpawn, 1);
            }
        }
        else if (eventLag == -1)
        {
            if (gameTurnLag.ContainsKey(turnSpawn))
            {
                gameTurnLag[turnSpawn] = -1;
            }
            else
            {
                gameTurnLag.Add(turnSpawn, -1);
            }
        }

        #endregion
    }

    // Event for sending out lockstep information about loop turn
    private void EVENT_PlayerLockstepTurn(long lockstepTurn)
    {
        #region "Upgrades"
        // Each queue is read and then cleared, so an action is not sent again on the next turn.
        List<int> collectedUpgrades = new List<int>();
        collectedUpgrades.AddRange(upgradeManagerUnits.GetUpgradeIDs());
        upgradeManagerUnits.ClearUpgradeIDs();

        collectedUpgrades.AddRange(upgradeManagerGeneral.GetUpgradeIDs());
        upgradeManagerGeneral.ClearUpgradeIDs();

        collectedUpgrades.AddRange(photonPlayerEra.GetUpgradeIDs());
        photonPlayerEra.ClearUpgradeIDs();
        #endregion

        #region "Terrain"
        List<int> collectedTerrainSections = new List<int>();
        collectedTerrainSections.AddRange(photonPlayerSpells.GetTerrainSections());
        photonPlayerSpells.ClearTerrainSections();
        #endregion

        #region "Spells"
        List<string> collectedSpells = new List<string>();
        collectedSpells.AddRange(photonPlayerSpells.GetSpellNames());
        photonPlayerSpells.ClearSpellNames();

        List<int> collectedSpellSections = new List<int>();
        collectedSpellSections.AddRange(photonPlayerSpells.GetSpellSections());
        photonPlayerSpells.ClearSpellSections();
        #endregion

        #region "Units"

        //Each entry is the unit number of the unit in that slot, or 0 for an empty slot.
        int[] unitSequenceLeft = SetSpawnSequence(unitSlotsLeft);
        // Both sides are always sent, even when every slot is 0, which keeps unit layouts flowing
        // every turn.
        int[] unitSequenceRight = SetSpawnSequence(unitSlotsRight);

        #endregion

        #region "Lag"

        //Calculated global game turn lag/adjust
        int calculatedLag = 0;
        //Single Player Does Not Need Lag
        if (CrossSceneStaticInfo.singlePlayer == false)
        {

            // Only the master client votes, so all clients follow one decision. A speed-up needs
            // more than 50 turns without a wait and a turn number divisible by 50. With no waits,
            // lagDecreaseCounter equals gameTurn - 1 here, because it is incremented after this
            // call, so the first possible speed-up is at turn 100.
            if (PhotonNetwork.IsMasterClient)
            {
                // Any wait since the last vote produces a slow-down vote, which takes priority
                // over a speed-up.
                if (lagCount > 0)
                {
                    //Send out a +1 to switch your Turn Length to a higher time as you've gotten behind
                    calculatedLag = 1;
                    //Set your lag counter back to 0

                    lagCount = 0;

                }
                else if (lagDecreaseCounter > 50 && gameTurn % 50 == 0)
                {
                    //The Turn hits go down by 1
                    calculatedLag = -1;
                    //Then reset lag decrease counter.
                    lagDecreaseCounter = 0;
                }
            }
        }
        #endregion

        // The sender schedules its own actions through the same path and turn as the receivers, so
        // every client queues the same data.
        PendingActions(CrossSceneStaticInfo.CommanderSelection, lockstepTurn, collectedUpgrades.ToArray(), collectedTerrainSections.ToArray(), collectedSpells.ToArray(), collectedSpellSections.ToArray(), unitSequenceLeft, unitSequenceRight, calculatedLag);

        //No event call when you're single player
        if (CrossSceneStaticInfo.singlePlayer == false)
        {
            // The element order here is the order in which OnEvent reads by index; the two must
            // change together.
            object[] data = new object[] { CrossSceneStaticInfo.CommanderSelection, lockstepTurn, collectedUpgrades.ToArray(), collectedTerrainSections.ToArray(), collectedSpells.ToArray(), collectedSpellSections.ToArray(), unitSequenceLeft, unitSequenceRight, calculatedLag };

            //Sends this player's turn info to the other players.
            RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
            // Sent reliably to the other players only; the local copy was already queued above.
            PhotonNetwork.RaiseEvent(CrossSceneStaticInfo.LOCKSTEPTURN, data, raiseEventOptions, SendOptions.SendReliable);
        }
    }

    // Event for receiving lockstep information from players
    private void OnEvent(EventData photonEvent)
    {
        // Events arrive on every manager subscribed on this client, but only the owned manager
        // acts on them.
        if (photonView.IsMine)
        {
            if (photonEvent.Code == CrossSceneStaticInfo.LOCKSTEPTURN) //This is the pending actions event. turnspawn is always gamemanager.turn + 2;
            {
                //Put these options into slots
                object[] data = (object[])photonEvent.CustomData;
                //Player Commander
                int eventCommander = (int)data[0];

                //Game Turn that action takes place.
                long eventGameTurn = (long)data[1];

                #region "Send Out The information put it into an event"
                //This is all the upgrades select by the other player.
                int[] eventUpgrades = (int[])data[2];

                //Sections of the map that are being changed as information
                int[] eventTerrain = (int[])data[3];

                string[] eventSpellPrefabName = (string[])data[4];

                int[] eventSpellSections = (int[])data[5];

                //Unit Sequence for that player Left.
                int[] eventUnitsL = (int[])data[6];

                //Unit Sequence for that player Right
                int[] eventUnitsR = (int[])data[7];

                //Fast, slow, or normal time
                int eventLag = (int)data[8];
                #endregion


                // The received actions are queued first. The receipt is then counted locally and
                // reported to the others, so each player can tell that this client has the event.
                PendingActions(eventCommander, eventGameTurn, eventUpgrades, eventTerrain, eventSpellPrefabName, eventSpellSections, eventUnitsL, eventUnitsR, eventLag);

                //Local Player.
                ConfirmPlayers(CrossSceneStaticInfo.CommanderSelection, eventCommander, eventGameTurn);
                EVENT_Confirmation(eventCommander, eventGameTurn, CrossSceneStaticInfo.CommanderSelection);


            }
            else if (photonEvent.Code == CrossSceneStaticInfo.EVENT_CONFIRM) //This is the confirmation event. 
            {
                object[] data = (object[])photonEvent.CustomData;

                int eventCommander = (int)data[0];

                long eventGameTurn = (long)data[1];

                int localCommander = (int)data[2];

                // The confirming player is data[2]. data[0] is the player whose turn event was
                // received.
                ConfirmPlayers(localCommander, eventCommander, eventGameTurn);
            }
            else if (photonEvent.Code == CrossSceneStaticInfo.UPGRADE_PASSIVE) //Share Passive Information For Display
            {
                object[] data = (object[])photonEvent.CustomData;

                string passiveName = (string)data[0];

                //Creates string so that passive spells sucessfully get activated.
                string passiveOptions = (int)data[1] + "_" + passiveName;

                // Builds the same "commander_name" key format that upgrades use.
                upgradeTracker.SetPassive(passiveOptions);
            }
        }
    }

    // SEND OUT EVENT CONFIRMATION
    private void EVENT_Confirmation(int eventCommander, long eventGameTurn, int commander)
    {
        //Sends the confirmation to the other players.
        object[] data = new object[] { eventCommander, eventGameTurn, commander };
        // Sent to the others only. The sender counts its own receipt directly in OnEvent.
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
        PhotonNetwork.RaiseEvent(CrossSceneStaticInfo.EVENT_CONFIRM, data, raiseEventOptions, SendOptions.SendReliable);
    }

    /// <summary>
    /// Confirmations within the three-turn window are counted by plain increments. Turns further
    /// away are recorded per confirming/confirmed pair, where a repeat of the same pair sets the
    /// same flag rather than adding.
    /// </summary>
    private void ConfirmPlayers(int confirmCommander, int eventCommander, long eventGameTurn)
    {
        // If it is for the current turn then update the currentturncount.
        if (eventGameTurn == gameTurn)
        {
            currentTurnConfirms += 1;
        }
        // Confirmation Was for a previous turn. 
        else if (eventGameTurn == gameTurn - 1)
        {
            previousTurnConfirms += 1;
        }
        //For Tuns Still on the Future
        else if (eventGameTurn == gameTurn + 1)
        {
            nextTurnConfirms += 1;
        }
        else
        {
            GameTurnConfirmation tempGameTurnConfirmation;
            // Turn already exists in the confirmation Dictionary so add another confirmation
            if (gameTurnDictionary.ContainsKey(eventGameTurn))
            {
                tempGameTurnConfirmation = gameTurnDictionary[eventGameTurn];

                // confirmCommander is the player reporting the receipt and eventCommander is the
                // player whose event it was; a player confirming itself sets nothing.
                switch (confirmCommander)
                {
                    case 0:
                        if (eventCommander == 1)
                        {
                            tempGameTurnConfirmation.greenConfirmsBlue = 1;
                        }
                        else if (eventCommander == 2)
                        {
                            tempGameTurnConfirmation.greenConfirmsRed = 1;
                        }
                        break;
                    case 1:
                        if (eventCommander == 0)
                        {
                            tempGameTurnConfirmation.blueConfirmsGreen = 1;
                        }
                        else if (eventCommander == 2)
                        {
                            tempGameTurnConfirmation.blueConfirmsRed = 1;
                        }
                        break;
                    case 2:
                        if (eventCommander == 0)
                        {
                            tempGameTurnConfirmation.redConfirmsGreen = 1;
                        }
                        else if (eventCommander == 1)
                        {
                            tempGameTurnConfirmation.redConfirmsBlue = 1;
                        }
                        break;
                    default:
                        break;
                }

                //Set the result and return.
                gameTurnDictionary[eventGameTurn] = tempGameTurnConfirmation;
            }
            else
            {
                // The first confirmation seen for this turn starts a fresh record.
                tempGameTurnConfirmation = new GameTurnConfirmation();

                switch (confirmCommander)
                {
                    case 0:
                        if (eventCommander == 1)
                        {
                            tempGameTurnConfirmation.greenConfirmsBlue = 1;
                        }
                        else if (eventCommander == 2)
                        {
                            tempGameTurnConfirmation.greenConfirmsRed = 1;
                        }
                        break;
                    case 1:
                        if (eventCommander == 0)
                        {
                            tempGameTurnConfirmation.blueConfirmsGreen = 1;
                        }
                        else if (eventCommander == 2)
                        {
                            tempGameTurnConfirmation.blueConfirmsRed = 1;
                        }
                        break;
                    case 2:
                        if (eventCommander == 0)
                        {
                            tempGameTurnConfirmation.redConfirmsGreen = 1;
                        }
                        else if (eventCommander == 1)
                        {
                            tempGameTurnConfirmation.redConfirmsBlue = 1;
                        }
                        break;
                    default:
                        break;
                }

                //Set the result and return.
                gameTurnDictionary.Add(eventGameTurn, tempGameTurnConfirmation);
            }
        }

    }

    /// <summary>
    /// With 3 players, each client expects 6: the other two players' turn events, plus from each of
    /// those two a confirm about the other's event and a confirm about this client's own event.
    /// With 2 players that is 1 + 1 = 2. A room of one always passes. Any other turn returns false.
    /// </summary>
    private bool CheckTurnConfirmations(long turn)
    {
        // For the current turn the count must be exactly 6 or 2. For the previous turn, two
        // players accept 2 or more.
        if (turn == gameTurn)
        {
            //Extra Calculation needed as if somebody disconnects the count needs to be changed
            if ((currentTurnConfirms == 6 && PhotonNetwork.CurrentRoom.PlayerCount == 3) || (currentTurnConfirms == 2 && PhotonNetwork.CurrentRoom.PlayerCount == 2) || PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        else if (turn == gameTurn - 1)
        {
            //Extra Calculation needed as if somebody disconnects the count needs to be changed
            if ((previousTurnConfirms == 6 && PhotonNetwork.CurrentRoom.PlayerCount == 3) || (previousTurnConfirms >= 2 && PhotonNetwork.CurrentRoom.PlayerCount == 2) || PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }
    #endregion

    //Check Single Player or Other Players in Setup Phase.
    private void CheckPlayerStart()
    {
        // Single player starts immediately. Otherwise GameSetupController decides, and this check
        // repeats each fixed step until it succeeds.
        if (gameSetupController.CheckPlayers() == true || CrossSceneStaticInfo.singlePlayer)
        {
            gameStart = true;
        }
        else
        {
            gameStart = false;
        }
    }


    // Key Controls
    private void ButtonPressing()
    {
        // Escape opens the menu and returns, so a Z press in the same frame is ignored.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            menuManager.MenuDisplay();
            return;
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            // Z switches the canvas display through the menu manager.
            menuManager.CanvasDisplay();
        }
    }
}
