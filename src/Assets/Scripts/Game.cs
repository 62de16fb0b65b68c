using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using PcgRandom;

/// <summary>
/// Runs a cave dive. Generates the cave, handles player input, movement, line tying, relic recovery,
/// breathing gas, decompression, silt and narcosis, and saves and loads the game state.
/// </summary>
public class Game : MonoBehaviour
{
  /// <summary>
  /// Maximum number of floors and rows and columns the game supports.
  /// </summary>
  public const int Dimension = 32;
  /// <summary>
  /// Maximum number of items the player can carry.
  /// </summary>
  public const int MaxInventoryItems = 128;
  /// <summary>
  /// Maximum number of items the player can wear or hold accessories.
  /// </summary>
  public const int MaxAccessories = 8;
  /// <summary>
  /// Percent cash returned on sales.
  /// </summary>
  public const float SellPercent = 0.33f;
  /// <summary>
  /// Number of tissue compartments to keep track of while diving.
  /// </summary>
  public const int NumTissues = 16;
  /// <summary>
  /// Average respiratory minute volume, in cubic feet per minute.
  /// </summary>
  public const float AverageRVM = 0.7f;
  /// <summary>
  /// Maximum number of relics on any level.
  /// </summary>
  public const int MaxNumRelics = 2048;
  /// <summary>
  /// Percentage of volume of the lungs to total volume.
  /// </summary>
  public const float LungCapacityCf = 0.525f;
  /// <summary>
  /// Percentage of air released per dive.
  /// </summary>
  public const float BubbleScale = 0.2f;
  /// <summary>
  /// Amount of oxygen consumed by body in one minute underwater based on AverageRVM.
  /// </summary>
  public const float OxygenConsumptionCf = 0.00875f;
  /// <summary>
  /// Game over singleton.
  /// </summary>
  public GameOver gameOver;
  /// <summary>
  /// Town singleton.
  /// </summary>
  public Town town;
  /// <summary>
  /// In cave support singleton.
  /// </summary>
  public Support support;
  /// <summary>
  /// HUD background game object.
  /// </summary>
  public GameObject hudBase;
  /// <summary>
  /// Gauge texts.
  /// </summary>
  public Text[] gauges;
  /// <summary>
  /// Item types.
  /// </summary>
  public Item[] items;
  /// <summary>
  /// Gas types.
  /// </summary>
  public Item[] gasses;
  /// <summary>
  /// Player game object.
  /// </summary>
  public Player player;
  /// <summary>
  /// Player transform.
  /// </summary>
  public Transform pTrans;
  /// <summary>
  /// Move and yaw speed.
  /// </summary>
  public float playerSwimSpeed;
  /// <summary>
  /// Player helmet light.
  /// </summary>
  public Light playerLight;
  /// <summary>
  /// Player emits bubbles when dumping air.
  /// </summary>
  public ParticleSystem playerBubbles;
  /// <summary>
  /// Bubbles orientation.
  /// </summary>
  private Quaternion m_playerBubbleOrientation;
  /// <summary>
  /// Animate player to breath.
  /// </summary>
  private Animator m_playerAnimator;
  /// <summary>
  /// Player name.
  /// </summary>
  public string playerName;
  /// <summary>
  /// Using male or female sprite.
  /// </summary>
  public int playerGenderHash;
  /// <summary>
  /// Players cash.
  /// </summary>
  public int playerCash;
  /// <summary>
  /// Players cash pending recovery on return.
  /// </summary>
  public int playerPendingCash;
  /// <summary>
  /// Player relics recovered.
  /// </summary>
  public int playerRelicsRecovered;
  /// <summary>
  /// Player relics pending recovery.
  /// </summary>
  public int playerPendingRelicsRecovered;
  /// <summary>
  /// Holding breath.
  /// </summary>
  public bool isBreathHeld;
  /// <summary>
  /// LungTotalVolume volume when holding breath.
  /// </summary>
  public float lungTotalVolume;
  /// <summary>
  /// Oxygen volume when holding breath.
  /// </summary>
  public float lungOxygenVolume;
  /// <summary>
  /// Lung percentage of oxygen to total volume.
  /// </summary>
  public float lungOxygenPercentage;
  /// <summary>
  /// Nitrogen volume when holding breath.
  /// </summary>
  public float lungNitrogenVolume;
  /// <summary>
  /// Lung percentage of nitrogen to total volume.
  /// </summary>
  public float lungNitrogenPercentage;
  /// <summary>
  /// Helium volume when holding breath.
  /// </summary>
  public float lungHeliumVolume;
  /// <summary>
  /// Lung percentage of helium to total volume.
  /// </summary>
  public float lungHeliumPercentage;
  /// <summary>
  /// Maximum depth reached on current dive.
  /// </summary>
  public int diveMaxDepth;
  /// <summary>
  /// Elapsed dive time.
  /// </summary>
  public int diveMinutes;
  /// <summary>
  /// True when player has entered the cave.
  /// </summary>
  public bool playerInCave;
  /// <summary>
  /// Last point the player attached line to, so it can be drawn.
  /// </summary>
  public Vector3 lastLinePoint;
  /// <summary>
  /// Player inventory.
  /// </summary>
  public Item[] inventory;
  /// <summary>
  /// Number of items in inventory.
  /// </summary>
  public int numInventory;
  /// <summary>
  /// Harness index into inventory.
  /// </summary>
  public int harnessIndex;
  /// <summary>
  /// Regulator index into inventory.
  /// </summary>
  public int regulatorIndex;
  /// <summary>
  /// Index of light being used.
  /// </summary>
  public int selectedLight;
  /// <summary>
  /// Index of tank being used.
  /// </summary>
  public int selectedTank;
  /// <summary>
  /// Indexes into inventory of worn tanks.
  /// </summary>
  public int[] tankIndexes;
  /// <summary>
  /// Indexes into inventory of worn accessories.
  /// </summary>
  public int[] dRingIndexes;
  /// <summary>
  /// Current nitrogen saturation in each tissue compartment.
  /// </summary>
  private float[] m_tissueNitrogen;
  /// <summary>
  /// Current helium saturation on each tissue compartment.
  /// </summary>
  private float[] m_tissueHelium;
  /// <summary>
  /// actual/required floor to keep tissues safe, lower is OK
  /// </summary>
  private int m_safeFloor;
  /// <summary>
  /// Latest action taken by the player.
  /// </summary>
  private Feedback m_feedback;
  /// <summary>
  /// True when feedback sequence is running.
  /// </summary>
  private bool m_isFeedbackAnimating;
  /// <summary>
  /// True when player is trying to do something.
  /// </summary>
  private bool m_isPlayerActing;
  /// <summary>
  /// True when villain blocks player's movement.
  /// </summary>
  private bool m_isPlayerBlocked;
  /// <summary>
  /// Feedback sprite game object.
  /// </summary>
  public SpriteRenderer feedbackSprite;
  /// <summary>
  /// Template for floor.
  /// </summary>
  public GameObject spritePrefab;
  /// <summary>
  /// Template for lines.
  /// </summary>
  public GameObject linePrefab;
  /// <summary>
  /// Sprites in use, normal or narcosis.
  /// </summary>
  public Sprite[] thingSprites;
  /// <summary>
  /// Sprites that render normally.
  /// </summary>
  public Sprite[] normalSprites;
  /// <summary>
  /// Sprites that render with narcosis effects.
  /// </summary>
  public Sprite[] narcosisSprites;
  /// <summary>
  /// Game object containing all the floor sprites.
  /// </summary>
  private Transform m_currentFloor;
  /// <summary>
  /// Sprite renderers of floor.
  /// </summary>
  private SpriteRenderer[,,] m_currentFloorRenderers;
  /// <summary>
  /// Line sprite renderers.
  /// </summary>
  private SpriteRenderer[] m_lineRenderers;
  /// <summary>
  /// Number of line renderers.
  /// </summary>
  private int m_numLineRenderers;
  /// <summary>
  /// Relic sprite renderers.
  /// </summary>
  private SpriteRenderer[] m_relicRenderers;
  /// <summary>
  /// Number of relic renderers.
  /// </summary>
  private int m_numRelicRenderers;
  /// <summary>
  /// Audio source with ambient aquatic noise.
  /// </summary>
  public AudioSource ambientAudio;
  /// <summary>
  /// Audio source with breathing noise.
  /// </summary>
  public AudioSource breathAudio;
  /// <summary>
  /// Sound played when breathing in.
  /// </summary>
  public AudioClip[] inhalations;
  /// <summary>
  /// Sounds played when breathing out.
  /// </summary>
  public AudioClip[] exhalations;
  /// <summary>
  /// Next clip to play for respiration.
  /// </summary>
  private AudioClip[] m_nextBreath;
  /// <summary>
  /// Time left until play next breath.
  /// </summary>
  private float m_breathTimeLeft;
  /// <summary>
  /// Keys mapped to player actions.
  /// </summary>
  private KeyMap[] m_keyMaps;
  /// <summary>
  /// Player actions last frame.
  /// </summary>
  private ActionId m_lastActions;
  /// <summary>
  /// Player actions this frame.
  /// </summary>
  private ActionId m_thisActions;
  /// <summary>
  /// Half-time and a and b coefficients of each tissue compartment, nitrogen then helium.
  /// </summary>
  private TissueCompartment[,] m_tissueTable;
  /// <summary>
  /// Map of things to sprites.
  /// </summary>
  private Thing[] m_things;
  /// <summary>
  /// Random number stream for level.
  /// </summary>
  private Pcg m_levelPcg;
  /// <summary>
  /// Cave has Dimension^3 cubes, floors are indexed in z first then y and x last.
  /// </summary>
  private int[,,] m_cave;
  /// <summary>
  /// Ladder position.
  /// </summary>
  private int3 m_ladderPosition;
  /// <summary>
  /// Pcg for general game stuff.
  /// </summary>
  private Pcg m_gamePcg;
  /// <summary>
  /// State of each point in the cave.
  /// </summary>
  private CaveFlags[,,] m_caveFlags;
  /// <summary>
  /// Level relics.
  /// </summary>
  private int[,,] m_relics;
  /// <summary>
  /// Number of remaining relics.
  /// </summary>
  public int relicsRemaining;
  /// <summary>
  /// Positions in cave to test when generating level.
  /// </summary>
  private int3[] m_pointsToTest;
  /// <summary>
  /// Front of queue of points to test.
  /// </summary>
  private int m_pointsToTestFront;
  /// <summary>
  /// Back of queue of points to test.
  /// </summary>
  private int m_pointsToTestBack;
  /// <summary>
  /// Points already queued.
  /// </summary>
  private System.Collections.BitArray m_touchedPoints;

  /// <summary>
  /// Game constructor.
  /// </summary>
  public Game()
  {
  }

  /// <summary>
  /// Unity awakens us, used here to initialize singletons.
  /// </summary>
  private void Awake()
  {
    // map keys to actions
    m_keyMaps = new KeyMap[]
    {
      new KeyMap(ActionId.Forward, KeyCode.W, KeyMap.None),
      new KeyMap(ActionId.Backward, KeyCode.S, KeyMap.None),
      new KeyMap(ActionId.YawLeft, KeyCode.A, KeyMap.None),
      new KeyMap(ActionId.YawRight, KeyCode.D, KeyMap.None),
      new KeyMap(ActionId.Ascend, KeyCode.R, KeyMap.None),
      new KeyMap(ActionId.Descend, KeyCode.F, KeyMap.None),
      new KeyMap(ActionId.PitchDown, KeyCode.W, KeyMap.Shift),
      new KeyMap(ActionId.PitchUp, KeyCode.S, KeyMap.Shift),
      new KeyMap(ActionId.RollLeft, KeyCode.A, KeyMap.Shift),
      new KeyMap(ActionId.RollRight, KeyCode.D, KeyMap.Shift),
      new KeyMap(ActionId.LeftGauges, KeyCode.Q, KeyMap.None),
      new KeyMap(ActionId.RightGauges, KeyCode.E, KeyMap.None),
      new KeyMap(ActionId.AttachLine, KeyCode.Tab, KeyMap.None),
      new KeyMap(ActionId.CutLine, KeyCode.Tab, KeyMap.Shift),
      new KeyMap(ActionId.TakeRelic, KeyCode.Space, KeyMap.None),
      new KeyMap(ActionId.TakeRelic, KeyCode.Backspace, KeyMap.None),
      new KeyMap(ActionId.SearchLine, KeyCode.Space, KeyMap.Shift),
      new KeyMap(ActionId.SearchLine, KeyCode.Backspace, KeyMap.Shift),
      new KeyMap(ActionId.NextLight, KeyCode.G, KeyMap.None),
      new KeyMap(ActionId.PrevLight, KeyCode.G, KeyMap.Shift),
      new KeyMap(ActionId.NextTank, KeyCode.T, KeyMap.None),
      new KeyMap(ActionId.PrevTank, KeyCode.T, KeyMap.Shift),
      new KeyMap(ActionId.ToggleBreath, KeyCode.Alpha1, KeyMap.None),
      new KeyMap(ActionId.Hover, KeyCode.X, KeyMap.None),
    };
    support.Initialize();
    support.UpdateCommands(m_keyMaps);
    m_tissueTable = new TissueCompartment[2, NumTissues]
    {
      {
        new TissueCompartment(   4.0f, 1.2599f, 0.5050f ),
        new TissueCompartment(   8.0f, 1.0000f, 0.6514f ),
        new TissueCompartment(  12.5f, 0.8618f, 0.7222f ),
        new TissueCompartment(  18.5f, 0.7562f, 0.7725f ),
        new TissueCompartment(  27.0f, 0.6667f, 0.8125f ),
        new TissueCompartment(  38.3f, 0.5933f, 0.8434f ),
        new TissueCompartment(  54.3f, 0.5282f, 0.8693f ),
        new TissueCompartment(  77.0f, 0.4701f, 0.8910f ),
        new TissueCompartment( 109.0f, 0.4187f, 0.9092f ),
        new TissueCompartment( 146.0f, 0.3798f, 0.9222f ),
        new TissueCompartment( 187.0f, 0.3497f, 0.9319f ),
        new TissueCompartment( 239.0f, 0.3223f, 0.9403f ),
        new TissueCompartment( 305.0f, 0.2971f, 0.9477f ),
        new TissueCompartment( 390.0f, 0.2737f, 0.9544f ),
        new TissueCompartment( 498.0f, 0.2523f, 0.9602f ),
        new TissueCompartment( 635.0f, 0.2327f, 0.9653f ),
      },
      {
        new TissueCompartment(   1.5f, 1.7435f, 0.1911f ),
        new TissueCompartment(   3.0f, 1.3838f, 0.4295f ),
        new TissueCompartment(   4.7f, 1.1925f, 0.5446f ),
        new TissueCompartment(   7.0f, 1.0465f, 0.6265f ),
        new TissueCompartment(  10.2f, 0.9226f, 0.6917f ),
        new TissueCompartment(  14.5f, 0.8211f, 0.7420f ),
        new TissueCompartment(  20.5f, 0.7309f, 0.7841f ),
        new TissueCompartment(  29.1f, 0.6506f, 0.8195f ),
        new TissueCompartment(  41.1f, 0.5794f, 0.8491f ),
        new TissueCompartment(  55.1f, 0.5256f, 0.8703f ),
        new TissueCompartment(  70.6f, 0.4840f, 0.8860f ),
        new TissueCompartment(  90.2f, 0.4460f, 0.8997f ),
        new TissueCompartment( 115.1f, 0.4112f, 0.9118f ),
        new TissueCompartment( 147.2f, 0.3788f, 0.9226f ),
        new TissueCompartment( 187.9f, 0.3492f, 0.9321f ),
        new TissueCompartment( 239.6f, 0.3220f, 0.9404f ),
      },
    };
    m_tissueNitrogen = new float[NumTissues];
    m_tissueHelium = new float[NumTissues];
    // build items array
    int i = 1;
    // Each entry gets i++ as its index, matching its array position after "Nothing" at 0. Saved
    // games store this index, so new items belong at the end of the array.
    items = new Item[]
    {
      new Item(ItemId.None, 0, "Nothing", string.Empty, 0, 0),
      Item.NewHarness(i++, "Basic Harness", "Supports one tank and two accessories.", 400, 100, 1, 2),
      Item.NewHarness(i++, "Standard Harness", "Supports one tank and four accessories.", 800, 100, 1, 4),
      Item.NewHarness(i++, "Technical Harness", "Supports two tanks and five accessories.", 3000, 100, 2, 5),
      Item.NewHarness(i++, "Professional Harness", "Supports four tanks and six accessories.", 5000, 100, 4, 6),
      Item.NewHarness(i++, "Maverick Harness", "Supports six tanks and seven accessories.", 10000, 100, 6, 7),
      Item.NewHarness(i++, "Rogue Harness", "Supports eight tanks and eight accessories.", 20000, 100, 8, 8),
      Item.NewHarness(i++, "Basic Freediver", "Supports no tanks but four accessories.", 400, 100, 0, 4),
      Item.NewHarness(i++, "Standard Freediver", "Supports no tanks but six accessories.", 800, 100, 0, 6),
      Item.NewHarness(i++, "Technical Freediver", "Supports no tanks but eight accessories.", 3000, 100, 0, 8),
      Item.NewRegulator(i++, "Basic Regulator", "Produces many bubbles. Supports one tank.", 100, 999, 1, 100, 1.0f),
      Item.NewRegulator(i++, "Standard Regulator", "Produces some bubbles. Supports one tank.", 200, 998, 1, 90, 1.0f),
      Item.NewRegulator(i++, "Technical Regulator", "Produces few bubbles. Supports two tank.", 750, 997, 2, 50, 1.0f),
      Item.NewRegulator(i++, "Professional Regulator", "Produces few bubbles. Supports four tank.", 1250, 996, 4, 40, 1.0f),
      Item.NewRegulator(i++, "Maverick Regulator", "Produces minimal bubbles. Supports six tanks.", 2500, 995, 6, 30, 1.0f),
      Item.NewRegulator(i++, "Rogue Regulator", "Produces minimal bubbles. Supports eight tanks.", 5000, 994, 8, 20, 1.0f),
      Item.NewRegulator(i++, "Basic Rebreather", "Minimal bubbles produced. Recycles minimal gas. Most reliable rebreather. Supports one tank.", 4000, 995, 1, 10, 0.95f),
      Item.NewRegulator(i++, "Standard Rebreather", "No bubbles produced. Recycles minimal gas. Reliable rebreather. Supports one tanks.", 8000, 990, 1, 0, 0.9f),
      Item.NewRegulator(i++, "Technical Rebreather", "No bubbles produced. Recycles little gas. Reliable rebreather. Supports two tanks.", 16000, 985, 2, 0, 0.8f),
      Item.NewRegulator(i++, "Prof. Rebreather", "No bubbles produced. Recycles some gas. Complex rebreather. Supports two tanks.", 32000, 980, 3, 0, 0.45f),
      Item.NewRegulator(i++, "Maverick Rebreather", "No bubbles produced. Recycles much gas. Complex rebreather. Supports three tanks.", 64000, 975, 4, 0, 0.35f),
      Item.NewRegulator(i++, "Rogue Rebreather", "No bubbles produced. Recycles most gas. Very complex rebreather. Supports four tanks.", 128000, 970, 5, 0, 0.25f),
      Item.NewTank(i++, "Aluminum-80", "A common recreational tank with 80ft^3 gas capacity.", 200, 99, 0.39f, 80.0f),
      Item.NewAccessory(i++, "Imprial SPG", "Displays the current tank pressure, worn on the left. Imperial units.", 150, 95, ItemFlags.IsLeftArm | ItemFlags.ShowsTankPressures),
      Item.NewAccessory(i++, "Metric SPG", "Displays the current tank pressure, worn on the left. Metric units.", 150, 95, ItemFlags.IsLeftArm | ItemFlags.IsMetric | ItemFlags.ShowsTankPressures),
      Item.NewAccessory(i++, "Imperial SPG Console", "Displays the current tank pressure and depth information, worn on the left. Imperial units.", 300, 95, ItemFlags.IsLeftArm | ItemFlags.ShowsTankPressures | ItemFlags.ShowsDepth),
      Item.NewAccessory(i++, "Metric SPG Console", "Displays the current tank pressure and depth information, worn on the left. Metric units.", 300, 95,  ItemFlags.IsLeftArm | ItemFlags.IsMetric | ItemFlags.ShowsTankPressures | ItemFlags.ShowsDepth),
      Item.NewAccessory(i++, "Imperial Bottom Timer", "Displays the dive time and depth information. Worn on the right. Imperial units.", 150, 99, ItemFlags.IsRightArm | ItemFlags.ShowsDepth | ItemFlags.ShowsTime),
      Item.NewAccessory(i++, "Metric Bottom Timer", "Displays the dive time and depth information. Worn on the right. Metric units.", 150, 99, ItemFlags.IsRightArm | ItemFlags.IsMetric | ItemFlags.ShowsDepth | ItemFlags.ShowsTime),
      Item.NewAccessory(i++, "Imperial Safety Comp.", "Displays the safe decompression depth. Worn on the right. Imperial units.", 500, 95, ItemFlags.IsRightArm | ItemFlags.ShowsDepth | ItemFlags.ShowsSafeFloor),
      Item.NewAccessory(i++, "Metric Safety Comp.", "Displays the safe decompression depth. Worn on the right. Metric units.", 500, 95, ItemFlags.IsRightArm | ItemFlags.IsMetric | ItemFlags.ShowsDepth | ItemFlags.ShowsSafeFloor),
      Item.NewAccessory(i++, "Compass", "Displays the current heading. Worn on the left.", 25, 100, ItemFlags.IsLeftArm | ItemFlags.ShowsDirection),
      Item.NewAccessory(i++, "Steak Knife", "A small knife useful for cutting lines.", 5, 50, ItemFlags.CanCut),
      Item.NewAccessory(i++, "Technical Knife", "A sturdy knife with a larger handle.", 25, 75, ItemFlags.CanCut),
      Item.NewAccessory(i++, "Rogue Knife", "Easy to grip drop-forged knife.", 50, 99, ItemFlags.CanCut),
      Item.NewAccessory(i++, "Silt Screws", "Enables anchoring line to mud.", 25, 100, ItemFlags.SiltScrew),
      Item.NewLight(i++, "Safety Light", "Low intensity and range but a wide viewing angle.", 50, 95, 2.0f, 160, 4, 300),
      Item.NewLight(i++, "Hand Light", "All purpose light.", 100, 90, 3.0f, 140, 5, 200),
      Item.NewLight(i++, "Gas Spotlight", "High intensity and range with a low viewing angle.", 150, 85, 5.0f, 60, 8, 100),
      Item.NewLight(i++, "Beacon", "Bright light that quickly consumes power.", 300, 85, 5.0f, 130, 8, 20),
    };
    // build gasses array
    gasses = new Item[]
    {
      new Item(ItemId.All, 0, "Nothing", string.Empty, 0, 0),
      Item.NewGas(1, "Compressed Air", "Almost 21% oxygen, 78% nitrogen. Good to 190'/58m, high chance of nitrogen narcosis.", 5, 0.21f, 0.78f, 0.00f),
      Item.NewGas(2, "Nitrox68/32", "32% oxygen, 68% nitrogen. Safe to 100'/30m, less chance of narcosis.", 20, 0.32f, 0.68f, 0.00f),
      Item.NewGas(3, "Trimix 10/70/20", "10% oxygen, 70% helium, 20% nitrogen. Safe below 20'/6m with minimal narcosis.", 50, 0.10f, 0.20f, 0.70f),
    };
    // build inventory items
    inventory = new Item[MaxInventoryItems];
    // Slot 0 is the permanent empty item. An index of 0 in the harness, regulator, tank or d-ring
    // indexes means nothing is worn, and numInventory starts at 1.
    inventory[0] = new Item(ItemId.All, 0, "Nothing", string.Empty, 0, 0);
    // All slots are preallocated so that adding and loading copy into them in place.
    for (i = 1; i < inventory.Length; ++i)
    {
      inventory[i] = new Item();
    }
    // Both worn lists hold MaxAccessories entries, but only the first maxNumTanks or maxNumDRings
    // of the harness are read.
    tankIndexes = new int[MaxAccessories];
    dRingIndexes = new int[MaxAccessories];
    // build things mapper
    m_things = new Thing[]
    {
      new Thing(ThingId.None, 0, 0, ThingFlags.None, Color.magenta),
      new Thing(ThingId.Player, 3, 4, ThingFlags.None, new Color32(82, 90, 204, 255)),
      new Thing(ThingId.Water, 14, 14, ThingFlags.CanMove, new Color32(0, 9, 127, 255)),
      new Thing(ThingId.Stone, 12, 8, ThingFlags.CanTieLines | ThingFlags.CausesSilt, new Color32(38, 45, 127, 255)),
      new Thing(ThingId.Mud, 12, 10, ThingFlags.CanTieLines | ThingFlags.NeedsSiltScrews | ThingFlags.CausesSilt, new Color32(38, 45, 127, 255)),
      new Thing(ThingId.Ladder, 7, 14, ThingFlags.CanMove, Color.white),
      new Thing(ThingId.Air, 18, NumTissues, ThingFlags.ProvidesAir, new Color32(76, 89, 255, 255)),
      new Thing(ThingId.Silt, 20, 20, ThingFlags.None, new Color32(38, 45, 127, 255)),
      new Thing(ThingId.Bone, 22, 22, ThingFlags.None, new Color32(61, 71, 204, 255)),
      new Thing(ThingId.Shell, 24, 24, ThingFlags.None, new Color32(61, 71, 204, 255)),
      new Thing(ThingId.Skull, 26, 26, ThingFlags.None, new Color32(61, 71, 204, 255)),
      new Thing(ThingId.Pottery, 28, 28, ThingFlags.None, new Color32(61, 71, 204, 255)),
      new Thing(ThingId.Dish, 30, 30, ThingFlags.None, new Color32(61, 71, 204, 255)),
    };
    // miscellaneous initialization
    lastLinePoint = new Vector3();
    m_playerAnimator = player.GetComponent<Animator>();
    playerBubbles.renderer.sortingLayerID = 5;
    m_playerBubbleOrientation = Quaternion.AngleAxis(180.0f, Vector3.right);
    m_currentFloor = new GameObject("Current Floor").transform;
    // One sprite per cube, 32768 in all, created once. Drawing later only swaps sprites and
    // toggles renderers.
    m_currentFloorRenderers = new SpriteRenderer[Dimension, Dimension, Dimension];
    Vector3 worldPosition = new Vector3();
    for (int floor = 0; floor < Dimension; ++floor)
    {
      for (int row = 0; row < Dimension; ++row)
      {
        for (int col = 0; col < Dimension; ++col)
        {
          worldPosition.x = col;
          worldPosition.y = row;
          worldPosition.z = floor;
          GameObject go = (GameObject)Instantiate(spritePrefab, worldPosition, Quaternion.identity);
          go.transform.parent = m_currentFloor;
          m_currentFloorRenderers[floor, row, col] = go.GetComponent<SpriteRenderer>();
        }
      }
    }
    // build lines
    m_lineRenderers = new SpriteRenderer[MaxNumRelics];
    m_numLineRenderers = 0;
    // Both pools use the line prefab; relic sprites are set when a relic is drawn.
    for (int lineCount = 0; lineCount < m_lineRenderers.Length; ++lineCount)
    {
      GameObject go = (GameObject)Instantiate(linePrefab, Vector3.zero, Quaternion.identity);
      go.transform.parent = m_currentFloor;
      m_lineRenderers[lineCount] = go.GetComponent<SpriteRenderer>();
    }
    // build relics
    m_relicRenderers = new SpriteRenderer[MaxNumRelics];
    m_numRelicRenderers = 0;
    for (int lineCount = 0; lineCount < m_relicRenderers.Length; ++lineCount)
    {
      GameObject go = (GameObject)Instantiate(linePrefab, Vector3.zero, Quaternion.identity);
      go.transform.parent = m_currentFloor;
      m_relicRenderers[lineCount] = go.GetComponent<SpriteRenderer>();
      m_relicRenderers[lineCount].sortingLayerID = 4;
    }
    // initialize static stuff
    UInt64 seedAdd = (UInt64)System.DateTime.UtcNow.Ticks;
    UInt64 iterSeq = (UInt64)(System.DateTime.UtcNow.DayOfYear * Time.realtimeSinceStartup);
    // base transform to update for animation
    pTrans = player.transform;
    // Time-seeded, so each new game carves a different cave.
    m_levelPcg = new Pcg(seedAdd, iterSeq);
    m_cave = new int[Dimension, Dimension, Dimension];
    m_caveFlags = new CaveFlags[Dimension, Dimension, Dimension];
    m_relics = new int[Dimension, Dimension, Dimension];
    // Sized to every cube, since the flood fill enqueues each cube at most once.
    m_pointsToTest = new int3[Dimension * Dimension * Dimension];
    m_pointsToTestFront = 0;
    m_pointsToTestBack = 0;
    m_touchedPoints = new System.Collections.BitArray(Dimension * Dimension * Dimension);
    m_gamePcg = new Pcg((System.UInt64)(System.DateTime.Now.Ticks * Time.timeSinceLevelLoad), (System.UInt64)System.DateTime.Now.Minute);
  }

  /// <summary>
  /// Create a new player with player specified name.
  /// </summary>
  /// <param name="playerName">player specified name</param>
  public void NewGame(string playerName)
  {
    this.playerName = playerName;
    playerCash = 1000;
    numInventory = 1;
    harnessIndex = 0;
    regulatorIndex = 0;
    playerPendingCash = 0;
    playerRelicsRecovered = 0;
    playerPendingRelicsRecovered = 0;
    for (int i = 0; i < MaxAccessories; ++i)
    {
      tankIndexes[i] = 0;
    }
    for (int i = 0; i < MaxAccessories; ++i)
    {
      dRingIndexes[i] = 0;
    }
    // fill cave with stone
    int floor, row, col;
    for (floor = 0; floor < Dimension; ++floor)
    {
      for (row = 0; row < Dimension; ++row)
      {
        for (col = 0; col < Dimension; ++col)
        {
          m_cave[floor, row, col] = (int)ThingId.Stone;
          m_relics[floor, row, col] = 0;
        }
      }
    }
    // open air on the surface
    for (row = 1; row < Dimension - 1; ++row)
    {
      for (col = 1; col < Dimension - 1; ++col)
      {
        // Floor 0's border stays stone, so the outer shell of stone is unbroken for the flood fill
        // that starts at (0, 0, 0).
        m_cave[0, row, col] = (int)ThingId.Air;
      }
    }
    // put the ladder near the middle of the surface, reaching down one floor
    floor = 1;
    // The ladder's row and column fall in the middle third, about 10 to 21, so the water cubes at
    // row ± 1 and col ± 1 stay in range.
    row = m_levelPcg.Range32(Dimension / 3, Dimension * 2 / 3);
    col = m_levelPcg.Range32(Dimension / 3, Dimension * 2 / 3);
    // 32768 / 3 = 10922 accepted steps, counted even when the cube was already water.
    int levelCount = Dimension * Dimension * Dimension / 3;
    m_ladderPosition = new int3(1, row, col);
    m_cave[0, row, col] = (int)ThingId.Ladder;
    m_cave[1, row, col] = (int)ThingId.Ladder;
    player.transform.position = new Vector3(col, row, 0 );
    Probe.Log("Player starting at {0}", player.transform.position);
    // Opens the four cubes around the ladder's foot so it always touches water.
    m_cave[1, row - 1, col] = (int)(ThingId.Water);
    m_cave[1, row + 1, col] = (int)(ThingId.Water);
    m_cave[1, row, col - 1] = (int)(ThingId.Water);
    m_cave[1, row, col + 1] = (int)(ThingId.Water);
    // carve water passages through the stone with a random walk
    while (levelCount > 0)
    {
      int dir = m_levelPcg.Range32(0, Direction.Length);
      int dFloor = Direction.AdjacentFloor[dir];
      int dRow = Direction.AdjacentRow[dir];
      int dCol = Direction.AdjacentCol[dir];
      // Steps stay on floors 1 to 30 and rows and columns 1 to 30, so the surface and the outer
      // shell are never carved. A rejected step restarts the walk from the ladder and does not
      // count.
      if (floor + dFloor >= 1 && floor + dFloor < Dimension - 1 &&
          row + dRow > 0 && row + dRow < Dimension - 1 &&
          col + dCol > 0 && col + dCol < Dimension - 1)
      {
        floor += dFloor;
        row += dRow;
        col += dCol;
        if (m_cave[floor, row, col] == (int)ThingId.Stone)
        {
          m_cave[floor, row, col] = (int)ThingId.Water;
        }
        --levelCount;
      }
      else
      {
        // restart the walk from the ladder
        floor = m_ladderPosition.floor;
        row = m_ladderPosition.row;
        col = m_ladderPosition.col;
      }
    }
    // clear connectedness
    for (floor = 0; floor < Dimension; ++floor)
    {
      for (row = 0; row < Dimension; ++row)
      {
        for (col = 0; col < Dimension; ++col)
        {
          m_caveFlags[floor, row, col] = CaveFlags.None;
        }
      }
    }
    // trace stone connected to the outer corner using flood fill
    m_pointsToTestFront = 0;
    m_pointsToTestBack = 0;
    m_pointsToTest[m_pointsToTestBack].floor = 0;
    m_pointsToTest[m_pointsToTestBack].row = 0;
    m_pointsToTest[m_pointsToTestBack].col = 0;
    m_touchedPoints.SetAll(false);
    m_touchedPoints.Set(0, true);
    ++m_pointsToTestBack;
    while (m_pointsToTestFront < m_pointsToTestBack)
    {
      // Breadth-first over stone only: non-stone cubes are dequeued but never expanded.
      int3 point = m_pointsToTest[m_pointsToTestFront++];
      int thingId = m_cave[point.floor, point.row, point.col];
      if (thingId == (int)ThingId.Stone)
      {
        m_caveFlags[point.floor, point.row, point.col] |= CaveFlags.IsConnected;
        for (int dir = 0; dir < Direction.Length; ++dir)
        {
          // A clamped neighbour at the edge is the cube itself, already touched, so the fill never
          // leaves the grid.
          int nFloor = Mathf.Clamp(point.floor + Direction.AdjacentFloor[dir], 0, Dimension - 1);
          int nRow = Mathf.Clamp(point.row + Direction.AdjacentRow[dir], 0, Dimension - 1);
          int nCol = Mathf.Clamp(point.col + Direction.AdjacentCol[dir], 0, Dimension - 1);
          int testIndex = int3.Hash(nFloor, nRow, nCol);
          if (!m_touchedPoints[testIndex])
          {
            m_pointsToTest[m_pointsToTestBack].floor = nFloor;
            m_pointsToTest[m_pointsToTestBack].row = nRow;
            m_pointsToTest[m_pointsToTestBack].col = nCol;
            ++m_pointsToTestBack;
            m_touchedPoints[testIndex] = true;
          }
        }
      }
    }
    // turn disconnected stone into water
    for (floor = 0; floor < Dimension; ++floor)
    {
      for (row = 0; row < Dimension; ++row)
      {
        for (col = 0; col < Dimension; ++col)
        {
          // Stone not reachable through stone from the shell becomes water, so no floating stone
          // remains.
          if(m_cave[floor, row, col] == (int)ThingId.Stone &&
             (m_caveFlags[floor, row, col] & CaveFlags.IsConnected) == 0)
          {
            m_cave[floor, row, col] = (int)ThingId.Water;
          }
        }
      }
    }
    // place relics in stone with water above it
    relicsRemaining = m_levelPcg.Range32((MaxNumRelics / 3) * 2, MaxNumRelics);
    for (int relicCount = relicsRemaining; relicCount > 0; --relicCount)
    {
      int tryCount = 10;
      do
      {
        floor = m_levelPcg.Range32(2, Dimension - 1);
        row = m_levelPcg.Range32(1, Dimension - 1);
        col = m_levelPcg.Range32(1, Dimension - 1);
        // A relic needs stone with water directly above and no relic yet. Floors start at 2, so
        // the cube above is at least floor 1.
        if (m_cave[floor, row, col] == (int)ThingId.Stone && m_cave[floor - 1, row, col] == (int)ThingId.Water && m_relics[floor, row, col] == 0)
        {
          break;
        }
      } while (tryCount-- > 0);
      // Each relic that finds no spot here lowers relicsRemaining, so it ends equal to the number
      // placed.
      if (tryCount <= 0)
      {
        --relicsRemaining;
      }
      else
      {
        // Relic types run from Bone up to just before ThingId.Length and are drawn through
        // m_things.
        m_relics[floor, row, col] = m_levelPcg.Range32((int)ThingId.Bone, (int)ThingId.Length);
      }
    }
    // turn some stone under water into mud, more often deeper down
    for (floor = 1; floor < Dimension; ++floor)
    {
      for (row = 1; row < Dimension - 1; ++row)
      {
        for (col = 1; col < Dimension - 1; ++col)
        {
          // Roughly floor out of 32 of exposed stone turns to mud, so deeper floors get more.
          // Relics may end up lying in mud.
          if (m_cave[floor, row, col] == (int)ThingId.Stone && m_cave[floor - 1, row, col] == (int)ThingId.Water && m_levelPcg.Range32(0, Dimension) <= floor)
          {
            m_cave[floor, row, col] = (int)ThingId.Mud;
          }
        }
      }
    }
    // The cave stays hidden until the player enters. All three files are written so the session
    // can be loaded.
    m_currentFloor.gameObject.SetActive(false);
    SaveCave();
    SaveCaveData();
    SavePlayer();
  }

  /// <summary>
  /// Load a player from his player data file and his cave file.
  /// </summary>
  public void LoadGame()
  {
    LoadCave();
    LoadCaveData();
    LoadPlayer();
  }

  /// <summary>
  /// Called when player enters the cave.
  /// </summary>
  public void EnterCave()
  {
    playerInCave = true;
    diveMinutes = 0;
    diveMaxDepth = 1;
    selectedLight = 0;
    SelectLight(0);
    selectedTank = 0;
    SelectTank(0);
    // Every owned light starts the dive with a full battery.
    for (int i = 0; i < numInventory; ++i)
    {
      inventory[i].lightBattery = inventory[i].lightMaxBattery;
    }
    // start the dive at the ladder with a breath of air
    isBreathHeld = false;
    // Gas 1 is compressed air, the same index used for every breath of surface air.
    FillLungsWithGas(LungCapacityCf, 1);
    // The first tie runs from the ladder. With diveMaxDepth at 1, the max depth gauge starts at 0.
    lastLinePoint.x = m_ladderPosition.col;
    lastLinePoint.y = m_ladderPosition.row;
    lastLinePoint.z = m_ladderPosition.floor;
    Vector3 p = pTrans.position;
    p.x = m_ladderPosition.col;
    p.y = m_ladderPosition.row;
    p.z = m_ladderPosition.floor;
    pTrans.position = p;
    pTrans.rotation = Quaternion.identity;
  }

  /// <summary>
  /// Restore cave to state it was in when saved. Called after game objects are re-enabled.
  /// </summary>
  public void RestoreCave()
  {
    // With the indexes loaded, direction 0 re-picks the saved light and tank and syncs the helmet
    // light.
    SelectLight(0);
    SelectTank(0);
  }

  /// <summary>
  /// Unity calls this to reinitialize things.
  /// </summary>
  public void OnEnable()
  {
    thingSprites = normalSprites;
    // base hud off
    hudBase.SetActive(false);
    player.enabled = true;
    playerBubbles.Clear();
    playerBubbles.gameObject.SetActive(true);
    // playerGenderHash is played as an animator state hash.
    m_playerAnimator.Play(playerGenderHash);
    m_playerAnimator.speed = 0.1f;
    m_currentFloor.gameObject.SetActive(true);
    gameObject.SetActive(true);
    // clear action flags
    m_isPlayerActing = false;
    // reset current floor
    m_currentFloor.position = Vector3.zero;
    // get noisy
    ambientAudio.enabled = true;
    breathAudio.enabled = true;
    m_nextBreath = inhalations;
    m_breathTimeLeft = 0.0f;
    // Every cube is hidden first so nothing from an earlier plane stays visible.
    for(int floor = 0; floor < Dimension; ++floor)
    {
      for (int row = 0; row < Dimension; ++row)
      {
        for (int col = 0; col < Dimension; ++col)
        {
          m_currentFloorRenderers[floor, row, col].enabled = false;
        }
      }
    }
    ClearDecorations();
    RenderFloor(pTrans.position, playerUp, playerRight, playerBelow);
    OrientFloor(pTrans.position, playerUp, playerRight, pTrans.rotation);
  }

  /// <summary>
  /// Turn off sfx and save.
  /// </summary>
  private void OnDisable()
  {
    ambientAudio.enabled = false;
    breathAudio.enabled = false;
    // Runs whenever this component is disabled, such as on reaching the ladder. The cave layout
    // file is not rewritten here.
    SaveCaveData();
    SavePlayer();
  }

  /// <summary>
  /// Bound a vector to the board.
  /// </summary>
  /// <param name="p">vector to round and mod into board bounds</param>
  /// <returns>modified vector</returns>
  private Vector3 Bound(Vector3 p)
  {
    // Rounds, then wraps into 0..31. Adding Dimension once is enough because callers here never go
    // below -31; for example, -1 becomes 31 and 32 becomes 0.
    p.x = (Mathf.RoundToInt(p.x) + Dimension) % Dimension;
    p.y = (Mathf.RoundToInt(p.y) + Dimension) % Dimension;
    p.z = (Mathf.RoundToInt(p.z) + Dimension) % Dimension;
    return p;
  }

  /// <summary>
  /// Clamp a vector into the board.
  /// </summary>
  /// <param name="p">vector to clamp into board bounds</param>
  /// <returns>clamped vector</returns>
  private Vector3 Clamp(Vector3 p)
  {
    p.x = Mathf.Clamp(p.x, 0.0f, Dimension - 1);
    p.y = Mathf.Clamp(p.y, 0.0f, Dimension - 1);
    p.z = Mathf.Clamp(p.z, 0.0f, Dimension - 1);
    return p;
  }

  /// <summary>
  /// Show the floor as off.
  /// </summary>
  /// <param name="origin">rotates around this point in the cube</param>
  /// <param name="up">up orientation</param>
  /// <param name="right">right orientation</param>
  private void HideFloor(Vector3 origin, Vector3 up, Vector3 right)
  {
    // refresh walls
    for (int row = 0; row < Dimension; ++row)
    {
      for (int col = 0; col < Dimension; ++col)
      {
        Vector3 p = origin + row * up + col * right;
        p = Bound(p);
        SpriteRenderer sr = m_currentFloorRenderers[(int)p.z, (int)p.y, (int)p.x];
        sr.enabled = false;
      }
    }
  }

  /// <summary>
  /// Orient the current floor.
  /// </summary>
  /// <param name="origin">rotates around this point in the cube</param>
  /// <param name="up">up orientation</param>
  /// <param name="right">right orientation</param>
  private void OrientFloor(Vector3 origin, Vector3 up, Vector3 right, Quaternion orientation)
  {
    // refresh walls
    for (int row = 0; row < Dimension; ++row)
    {
      for (int col = 0; col < Dimension; ++col)
      {
        // Turning a plane within itself visits the same cubes, which lets Yaw reorient sprites
        // without redrawing.
        Vector3 p = origin + row * up + col * right;
        p = Bound(p);
        SpriteRenderer sr = m_currentFloorRenderers[(int)p.z, (int)p.y, (int)p.x];
        sr.transform.rotation = orientation;
      }
    }
    // reorient line renderers
    for (int i = 0; i < m_numLineRenderers; ++i)
    {
      m_lineRenderers[i].transform.rotation = orientation;
    }
    for (int i = 0; i < m_numRelicRenderers; ++i)
    {
      m_relicRenderers[i].transform.rotation = orientation;
    }
  }

  /// <summary>
  /// Render the current floor.
  /// </summary>
  /// <param name="origin">rotates around this point in the cube</param>
  /// <param name="up">up orientation</param>
  /// <param name="right">right orientation</param>
  /// <param name="below">below orientation</param>
  private void RenderFloor(Vector3 origin, Vector3 up, Vector3 right, Vector3 below)
  {
    // Sized by the number of things because counts are indexed by thing id.
    int[] neighborhood = new int[m_things.Length];
    // refresh walls
    for (int row = 0; row < Dimension; ++row)
    {
      for (int col = 0; col < Dimension; ++col)
      {
        // This is the plane through origin spanned by up and right. Bound wraps the offsets so a
        // full 32×32 slice is covered: for example, origin x 5 with right = -x and col 31 gives
        // -26, which wraps to 6.
        Vector3 p = origin + row * up + col * right;
        p = Bound(p);
        int floor = (int)p.z;
        int r = (int)p.y;
        int c = (int)p.x;
        SpriteRenderer sr = m_currentFloorRenderers[floor, r, c];
        int spriteIdx;
        CaveFlags flags = m_caveFlags[floor, r, c];
        int thingId = m_cave[floor, r, c];
        // Silt hides everything in the cube, including lines and relics.
        if ((flags & CaveFlags.IsSilted) == CaveFlags.IsSilted)
        {
          thingId = (int)ThingId.Silt;
          spriteIdx = m_things[thingId].sideSpriteIdx;
        }
        else
        {
          if ((flags & CaveFlags.HasLine) == CaveFlags.HasLine)
          {
            // Line and relic sprites are taken from their pools by running count, so
            // ClearDecorations must run before a fresh pass. One plane has 1024 cubes, which fits
            // within the 2048-entry pools.
            SpriteRenderer spriteRend = m_lineRenderers[m_numLineRenderers++];
            spriteRend.enabled = true;
            spriteRend.transform.position = p;
          }
          // Open water shows what lies beneath it along the player's below axis, so the view looks
          // down through the water. The ladder draws its own side sprite instead.
          if (thingId != (int)ThingId.Ladder && (m_things[thingId].flags & ThingFlags.CanMove) == ThingFlags.CanMove)
          {
            Vector3 underneath = p + below;
            // Clamped rather than wrapped, so the lookup stays inside the cave at its outer faces.
            underneath = Clamp(underneath);
            floor = Mathf.RoundToInt(underneath.z);
            r = Mathf.RoundToInt(underneath.y);
            c = Mathf.RoundToInt(underneath.x);
            thingId = m_cave[floor, r, c];
            spriteIdx = m_things[thingId].aboveSpriteIdx;
            // render a relic lying in the cube below
            int relicType = m_relics[floor, r, c];
            if (relicType != 0)
            {
              SpriteRenderer spriteRend = m_relicRenderers[m_numRelicRenderers++];
              spriteRend.enabled = true;
              spriteRend.transform.position = p;
              Thing thing = m_things[relicType];
              spriteRend.sprite = thingSprites[thing.aboveSpriteIdx];
              spriteRend.color = thing.tint;
            }
          }
          else
          {
            spriteIdx = m_things[thingId].sideSpriteIdx;
          }
        }
        Color color = m_things[thingId].tint;
        sr.sprite = thingSprites[spriteIdx];
        sr.color = color;
        // show only cubes with water or the ladder within the 3x3 neighborhood
        GetNeighborhood(neighborhood, p, up, right);
        // Cubes with no water or ladder in their 3×3 neighbourhood in the plane stay hidden, so
        // solid rock away from passages is not drawn.
        sr.enabled = neighborhood[(int)ThingId.Water] > 0 || neighborhood[(int)ThingId.Ladder] > 0;
      }
    }
  }

  /// <summary>
  /// Clear lines and relics from decorations.
  /// </summary>
  private void ClearDecorations()
  {
    for (int i = 0; i < m_numLineRenderers; ++i)
    {
      m_lineRenderers[i].enabled = false;
    }
    m_numLineRenderers = 0;
    for (int i = 0; i < m_numRelicRenderers; ++i)
    {
      m_relicRenderers[i].enabled = false;
    }
    m_numRelicRenderers = 0;
  }

  /// <summary>
  /// Get the neighborhood of the cave position.
  /// </summary>
  /// <param name="kernel">fill with 3x3 neighborhood counts centered at origin</param>
  /// <param name="origin">rotates around this point in the cube</param>
  /// <param name="up">up orientation</param>
  /// <param name="right">right orientation</param>
  private void GetNeighborhood(int[] kernel, Vector3 origin, Vector3 up, Vector3 right)
  {
    // Counts include the centre cube, nine in all, and wrap at the edges the same way RenderFloor
    // does.
    Array.Clear(kernel, 0, kernel.Length);
    for (int row = -1; row <= 1; ++row)
    {
      for (int col = -1; col <= 1; ++col)
      {
        Vector3 p = origin + row * up + col * right;
        p = Bound(p);
        kernel[m_cave[(int)p.z, (int)p.y, (int)p.x]]++;
      }
    }
  }

  /// <summary>
  /// Unity calls this to process controls and animation.
  /// </summary>
  private void Update()
  {
    // compute this frame's actions
    int mask = 0;
    // Last frame's actions are kept so IsPressed can detect the edge.
    m_lastActions = m_thisActions;
    m_thisActions = ActionId.None;
    // The modifier mask is compared exactly below. Shift+W is therefore PitchDown and never
    // Forward, and a held Control or Alt matches no mapping.
    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
    {
      mask |= KeyMap.Shift;
    }
    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
    {
      mask |= KeyMap.Control;
    }
    if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
    {
      mask |= KeyMap.Meta;
    }
    for (int i = 0; i < m_keyMaps.Length; ++i)
    {
      KeyMap keyMap = m_keyMaps[i];
      // GetKeyDown fires only on the frame the key goes down.
      if (Input.GetKeyDown(keyMap.code) && keyMap.mask == mask)
      {
        m_thisActions |= keyMap.actionId;
      }
    }
    // At most one action starts per frame, in this order of priority, and none while a move or
    // feedback animation runs.
    if (!m_isPlayerActing && !m_isFeedbackAnimating)
    {
      if (IsPressed(ActionId.Forward))
      {
        StartCoroutine(Move(Vector3.up));
      }
      else
      if (IsPressed(ActionId.Backward))
      {
        StartCoroutine(Move(Vector3.down));
      }
      else
      if (IsPressed(ActionId.YawLeft))
      {
        StartCoroutine(Yaw(Quaternion.AngleAxis(-90.0f, Vector3.back)));
      }
      else
      if (IsPressed(ActionId.YawRight))
      {
        StartCoroutine(Yaw(Quaternion.AngleAxis(90.0f, Vector3.back)));
      }
      else
      if (IsPressed(ActionId.Ascend))
      {
        // Ascend moves along the player's above axis, which points toward floor 0 at the starting
        // orientation.
        StartCoroutine(ChangeLayer(Vector3.back));
      }
      else
      if (IsPressed(ActionId.Descend))
      {
        StartCoroutine(ChangeLayer(Vector3.forward));
      }
      else
      if (IsPressed(ActionId.PitchDown))
      {
        StartCoroutine(Rotate(Quaternion.AngleAxis(90.0f, Vector3.right)));
      }
      else
      if (IsPressed(ActionId.PitchUp))
      {
        StartCoroutine(Rotate(Quaternion.AngleAxis(-90.0f, Vector3.right)));
      }
      else
      if (IsPressed(ActionId.RollLeft))
      {
        StartCoroutine(Rotate(Quaternion.AngleAxis(90.0f, Vector3.up)));
      }
      else
      if (IsPressed(ActionId.RollRight))
      {
        StartCoroutine(Rotate(Quaternion.AngleAxis(-90.0f, Vector3.up)));
      }
      else
      if (IsPressed(ActionId.AttachLine))
      {
        StartCoroutine(TieLine(Vector3.forward));
      }
      else
      if (IsPressed(ActionId.CutLine))
      {
        StartCoroutine(CutLine());
      }
      else
      if (IsPressed(ActionId.TakeRelic))
      {
        StartCoroutine(TakeRelic(Vector3.forward));
      }
      else
      if (IsPressed(ActionId.SearchLine))
      {
        StartCoroutine(SearchLine(Vector3.forward));
      }
      else
      if (IsPressed(ActionId.LeftGauges))
      {
        ShowGauges(ItemFlags.IsLeftArm);
      }
      else
      if (IsPressed(ActionId.RightGauges))
      {
        ShowGauges(ItemFlags.IsRightArm);
      }
      else
      if (IsPressed(ActionId.NextLight))
      {
        SelectLight(1);
        TurnDone(Game.AverageRVM);
      }
      else
      if (IsPressed(ActionId.PrevLight))
      {
        SelectLight(-1);
        TurnDone(Game.AverageRVM);
      }
      else
      if (IsPressed(ActionId.NextTank))
      {
        SelectTank(1);
        StartCoroutine(AnimateFeedback(Feedback.NextTank, pTrans.position));
        TurnDone(Game.AverageRVM);
      }
      else
      if (IsPressed(ActionId.PrevTank))
      {
        SelectTank(-1);
        StartCoroutine(AnimateFeedback(Feedback.PrevTank, pTrans.position));
        TurnDone(Game.AverageRVM);
      }
      else
      if (IsPressed(ActionId.ToggleBreath))
      {
        isBreathHeld = !isBreathHeld;
        Feedback feedback;
        if (isBreathHeld)
        {
          feedback = Feedback.StopBreathing;
        }
        else
        {
          // Resuming breathing starts with an inhale.
          m_nextBreath = inhalations;
          feedback = Feedback.StartBreathing;
        }
        StartCoroutine(AnimateFeedback(feedback, pTrans.position));
        TurnDone(Game.AverageRVM);
      }
      else
      if (IsPressed(ActionId.Hover))
      {
        StartCoroutine(AnimateFeedback(Feedback.Waiting, pTrans.position));
        TurnDone(Game.AverageRVM);
      }
    }
    // continue breath sound if not holding breath nor out of air
    breathAudio.enabled = !isBreathHeld && inventory[selectedTank].gasVolume > 0.0f;
    if (breathAudio.enabled)
    {
      m_breathTimeLeft -= Time.deltaTime;
      if (m_breathTimeLeft <= 0.0f)
      {
        int clipIdx = m_gamePcg.Range32(0, m_nextBreath.Length);
        AudioClip clip = m_nextBreath[clipIdx];
        // Waits at least the clip's length, otherwise roughly 3 to 6 seconds.
        m_breathTimeLeft = Mathf.Max(clip.length, m_gamePcg.Range32(3000, 6000) / 1000.0f);
        breathAudio.clip = clip;
        breathAudio.pitch = 0.9f + m_gamePcg.Range32(0, 200) / 1000.0f;
        breathAudio.Play();
        // Alternates between inhale and exhale clips.
        m_nextBreath = (m_nextBreath == inhalations) ? exhalations : inhalations;
      }
    }
  }

  /// <summary>
  /// Animate the player passing through the level.
  /// </summary>
  /// <param name="direction">direction vector (shouldn't be diagonal)</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator ChangeLayer(Vector3 direction)
  {
    m_isPlayerActing = true; // lock controls
    float t = 0.0f;
    Vector3 p = new Vector3();
    Vector3 origin = pTrans.position;
    Vector3 target = pTrans.position + pTrans.rotation * direction;
    // The destination plane is drawn before swimming so it shows during the move. If the move is
    // blocked, the origin plane is redrawn at the end.
    RenderFloor(target, playerUp, playerRight, playerBelow);
    OrientFloor(target, playerUp, playerRight, pTrans.rotation);
    // animate move
    while (t < 0.5f)
    {
      p.x = Mathf.SmoothStep(origin.x, target.x, t);
      p.y = Mathf.SmoothStep(origin.y, target.y, t);
      p.z = Mathf.SmoothStep(origin.z, target.z, t);
      pTrans.position = p;
      yield return null;
      t += Time.deltaTime * playerSwimSpeed * 2.0f;
    }
    // Every move swims halfway first and only then tests the target. At 2 × playerSwimSpeed per
    // second, a full move takes 0.5 / playerSwimSpeed seconds.
    if (CanEnter(target))
    {
      while (t < 1.0f)
      {
        p.x = Mathf.SmoothStep(origin.x, target.x, t);
        p.y = Mathf.SmoothStep(origin.y, target.y, t);
        p.z = Mathf.SmoothStep(origin.z, target.z, t);
        pTrans.position = p;
        yield return null;
        t += Time.deltaTime * playerSwimSpeed * 2.0f;
      }
      ClearDecorations();
      HideFloor(origin, playerUp, playerRight);
      RenderFloor(target, playerUp, playerRight, playerBelow);
      pTrans.position = target;
      OnEnter(target);
    }
    else
    {
      // Bumping a blocked cube may stir silt there, or refill the lungs if it is surface air.
      OnBlocked(target);
      // bounce back to origin
      while (t < 1.0f)
      {
        // Interpolating from target back to origin, starting at t = 0.5, begins at the same
        // midpoint, so the bounce has no jump.
        p.x = Mathf.SmoothStep(target.x, origin.x, t);
        p.y = Mathf.SmoothStep(target.y, origin.y, t);
        p.z = Mathf.SmoothStep(target.z, origin.z, t);
        pTrans.position = p;
        yield return null;
        t += Time.deltaTime * playerSwimSpeed * 2.0f;
      }
      ClearDecorations();
      HideFloor(target, playerUp, playerRight);
      RenderFloor(origin, playerUp, playerRight, playerBelow);
      pTrans.position = origin;
    }
    // Every action costs one dive minute, whether it was blocked or not.
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Player reaches over with blade and cuts the line here if a knife is worn.
  /// </summary>
  private IEnumerator CutLine()
  {
    m_isPlayerActing = true; // lock controls
    Vector3 origin = pTrans.position;
    Vector3 target = pTrans.position + pTrans.rotation * Vector3.forward;
    yield return StartCoroutine(MoveDown(origin, target));
    // A quarter of cut attempts stir silt on the cube in front, whether or not a line is cut.
    if (m_gamePcg.Range32(0, 100) < 25)
    {
      OnBlocked(target);
    }
    // find a worn knife
    bool hasKnife = false;
    int knifeIndex = int.MaxValue;
    for (int i = 0; i < inventory[harnessIndex].maxNumDRings; ++i)
    {
      Item item = inventory[dRingIndexes[i]];
      if ((item.flags & ItemFlags.CanCut) == ItemFlags.CanCut)
      {
        // The worn cutter with the lowest inventory index is the one used and possibly lost.
        knifeIndex = Mathf.Min(knifeIndex, item.inventoryIndex);
        hasKnife = true;
      }
    }
    int floor = Mathf.RoundToInt(origin.z);
    int row = Mathf.RoundToInt(origin.y);
    int col = Mathf.RoundToInt(origin.x);
    // The line is looked up in the player's own cube, not the cube reached toward.
    bool isDestTied = (m_caveFlags[floor, row, col] & CaveFlags.HasLine) == CaveFlags.HasLine;
    if (hasKnife && isDestTied)
    {
      m_caveFlags[floor, row, col] &= ~CaveFlags.HasLine;
      // Reliability is a percent: a knife at 99 is lost about once per hundred cuts, one at 50
      // half the time.
      if (m_gamePcg.Range32(0, 100) >= inventory[knifeIndex].reliability)
      {
        // knife has seen better days
        RemoveInventory(knifeIndex);
        StartCoroutine(AnimateFeedback(Feedback.Dropped, origin));
      }
      ClearDecorations();
      RenderFloor(origin, playerUp, playerRight, playerBelow);
    }
    else if (hasKnife)
    {
      StartCoroutine(AnimateFeedback(Feedback.LineAbsent, origin));
    }
    else
    {
      // With no knife worn, the same icon as a failed tie is shown.
      StartCoroutine(AnimateFeedback(Feedback.CantTie, origin));
    }
    yield return StartCoroutine(MoveBack(origin, target));
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Animate the player moving forward and back.
  /// </summary>
  /// <param name="direction">direction vector (shouldn't be diagonal)</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator Move(Vector3 direction)
  {
    m_isPlayerActing = true; // lock controls
    float t = 0.0f;
    Vector3 p = new Vector3();
    Vector3 origin = pTrans.position;
    // Forward and backward stay in the displayed plane, so nothing is redrawn.
    Vector3 target = pTrans.position + pTrans.rotation * direction;
    // animate move
    while (t < 0.5f)
    {
      p.x = Mathf.SmoothStep(origin.x, target.x, t);
      p.y = Mathf.SmoothStep(origin.y, target.y, t);
      p.z = Mathf.SmoothStep(origin.z, target.z, t);
      pTrans.position = p;
      yield return null;
      t += Time.deltaTime * playerSwimSpeed * 2.0f;
    }
    if (CanEnter(target))
    {
      while (t < 1.0f)
      {
        p.x = Mathf.SmoothStep(origin.x, target.x, t);
        p.y = Mathf.SmoothStep(origin.y, target.y, t);
        p.z = Mathf.SmoothStep(origin.z, target.z, t);
        pTrans.position = p;
        yield return null;
        t += Time.deltaTime * playerSwimSpeed * 2.0f;
      }
      pTrans.position = target;
      OnEnter(target);
    }
    else
    {
      OnBlocked(target);
      // bounce back to origin
      while (t < 1.0f)
      {
        p.x = Mathf.SmoothStep(target.x, origin.x, t);
        p.y = Mathf.SmoothStep(target.y, origin.y, t);
        p.z = Mathf.SmoothStep(target.z, origin.z, t);
        pTrans.position = p;
        yield return null;
        t += Time.deltaTime * playerSwimSpeed * 2.0f;
      }
      pTrans.position = origin;
    }
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Animate the player pitching or rolling.
  /// </summary>
  /// <param name="direction">direction rotation (shouldn't go beyond right angles)</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator Rotate(Quaternion direction)
  {
    m_isPlayerActing = true; // lock controls
    float t = 0.0f;
    Vector3 p = pTrans.position;
    Quaternion q = new Quaternion();
    Quaternion origin = pTrans.rotation;
    Quaternion target = pTrans.rotation * direction;
    // The new plane is drawn up front so it is visible during the turn.
    RenderFloor(pTrans.position, target * Vector3.up, target * Vector3.right, target * Vector3.forward);
    // animate move
    while (t < 1.0f)
    {
      q = Quaternion.Lerp(origin, target, t);
      pTrans.rotation = q;
      OrientFloor(p, target * Vector3.up, target * Vector3.right, q);
      yield return null;
      t += Time.deltaTime * playerSwimSpeed;
    }
    pTrans.rotation = target;
    OrientFloor(p, target * Vector3.up, target * Vector3.right, target);
    ClearDecorations();
    // The old and new planes cross along a line of cubes. Hiding the old one before the final draw
    // keeps those shared cubes visible.
    HideFloor(p, origin * Vector3.up, origin * Vector3.right);
    RenderFloor(p, target * Vector3.up, target * Vector3.right, target * Vector3.forward);
    OnEnter(p);
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Animate the player turning within the current floor.
  /// </summary>
  /// <param name="direction">direction rotation (shouldn't go beyond right angles)</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator Yaw(Quaternion direction)
  {
    m_isPlayerActing = true; // lock controls
    float t = 0.0f;
    Vector3 pivot = pTrans.position;
    Quaternion current = new Quaternion();
    Quaternion start = pTrans.rotation;
    Quaternion end = pTrans.rotation * direction;
    // turn without redrawing, the floor stays the same
    while (t < 1.0f)
    {
      current = Quaternion.Lerp(start, end, t);
      pTrans.rotation = current;
      // The end rotation's axes span the same plane as the start's, so the same renderers are
      // turned.
      OrientFloor(pivot, end * Vector3.up, end * Vector3.right, current);
      yield return null;
      t += Time.deltaTime * playerSwimSpeed;
    }
    pTrans.rotation = end;
    OrientFloor(pivot, end * Vector3.up, end * Vector3.right, end);
    OnEnter(pTrans.position);
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Show equipment gauges on the left or right gauge arms.
  /// </summary>
  /// <param name="arm">use left or right arm</param>
  private void ShowGauges(ItemFlags arm)
  {
    m_isPlayerActing = true; // lock controls
    int floor = Mathf.RoundToInt(pTrans.position.z);
    int row = Mathf.RoundToInt(pTrans.position.y);
    int col = Mathf.RoundToInt(pTrans.position.x);
    bool isSilted = (m_caveFlags[floor, row, col] & CaveFlags.IsSilted) == CaveFlags.IsSilted;
    // compute gauge values
    int depth = (floor - 1) * 10;
    int maxDepth = (diveMaxDepth - 1) * 10;
    int psi = PsiForTank(selectedTank);
    Vector3 v = playerUp;
    int x = Mathf.RoundToInt(v.x);
    int y = Mathf.RoundToInt(v.y);
    string directionText;
    // The heading follows the player's up axis. When that axis points along z after pitching, no
    // compass direction applies.
    if (y > 0)
    {
      directionText = "North";
    }
    else if (x > 0)
    {
      directionText = "East";
    }
    else if (y < 0)
    {
      directionText = "South";
    }
    else if (x < 0)
    {
      directionText = "West";
    }
    else
    {
      directionText = "NSEW";
    }
    // Each turn is one minute, shown as hours:minutes, so 75 turns read 01:15.
    string diveTime = string.Format("{0:00}:{1:00}", diveMinutes / 60, diveMinutes % 60); 
    // pick the arm
    int gaugeIndex;
    int step;
    int lastGaugeIndex;
    ItemFlags validArmFlags;
    bool hasGauges = false;
    // Left gauges fill from the first text upward and right gauges from the last downward, so both
    // arms share one array.
    if (arm == ItemFlags.IsLeftArm)
    {
      gaugeIndex = 0;
      step = 1;
      lastGaugeIndex = gauges.Length;
      validArmFlags = ItemFlags.IsLeftArm;
    }
    else
    {
      gaugeIndex = gauges.Length - 1;
      step = -1;
      lastGaugeIndex = -1;
      validArmFlags = ItemFlags.IsRightArm;
    }
    StringBuilder sb = new StringBuilder();
    // show gauges on worn accessories
    for (int i = 0; i < inventory[harnessIndex].maxNumDRings; ++i)
    {
      Item item = inventory[dRingIndexes[i]];
      if ((item.flags & validArmFlags) == validArmFlags)
      {
        if (isSilted)
        {
          sb.Append("Can't read");
        }
        else
        {
          if ((item.flags & (ItemFlags.IsMetric | ItemFlags.ShowsTankPressures)) == (ItemFlags.IsMetric | ItemFlags.ShowsTankPressures))
          {
            // 14.5038 psi per bar, so 2940 psi reads 203 bar.
            sb.AppendFormat("{0}bar\n", Mathf.RoundToInt(psi / 14.5038f));
          }
          else if ((item.flags & ItemFlags.ShowsTankPressures) == ItemFlags.ShowsTankPressures)
          {
            sb.AppendFormat("{0}psi\n", psi);
          }
          if ((item.flags & (ItemFlags.IsMetric | ItemFlags.ShowsDepth)) == (ItemFlags.IsMetric | ItemFlags.ShowsDepth))
          {
            sb.AppendFormat("{0}/{1}m\n", Mathf.RoundToInt(depth / 3.0f), Mathf.RoundToInt(maxDepth / 3.0f));
          }
          else if ((item.flags & ItemFlags.ShowsDepth) == ItemFlags.ShowsDepth)
          {
            sb.AppendFormat("{0}/{1}ft\n", depth, maxDepth);
          }
          if ((item.flags & ItemFlags.ShowsDirection) == ItemFlags.ShowsDirection)
          {
            sb.AppendLine(directionText);
          }
          if ((item.flags & ItemFlags.ShowsTime) == ItemFlags.ShowsTime)
          {
            sb.AppendLine(diveTime);
          }
          if ((item.flags & (ItemFlags.IsMetric | ItemFlags.ShowsSafeFloor)) == (ItemFlags.IsMetric | ItemFlags.ShowsSafeFloor))
          {
            // Converts floors to 10 ft each, then to metres, with a floor of 0; a safe floor of 4
            // reads 10 m.
            sb.AppendFormat("≤{0}m OK\n", Mathf.Max(Mathf.RoundToInt((m_safeFloor - 1) * 10.0f / 3), 0));
          }
          else if ((item.flags & ItemFlags.ShowsSafeFloor) == ItemFlags.ShowsSafeFloor) 
          {
            sb.AppendFormat("≤{0}ft OK\n", Mathf.Max( (m_safeFloor - 1) * 10, 0));
          }
        }
        gauges[gaugeIndex].enabled = true;
        gauges[gaugeIndex].text = sb.ToString();
        gaugeIndex += step;
        // Each matching accessory gets its own text, so the builder is emptied after each one.
        sb.Length = 0;
        hasGauges = true;
      }
    }
    // With no matching accessory, one text says so and the rest are hidden below.
    if (!hasGauges)
    {
      gauges[gaugeIndex].enabled = true;
      gauges[gaugeIndex].text = "No gauges.";
      gaugeIndex += step;
    }
    // show no gauges on the remainder
    while (gaugeIndex != lastGaugeIndex)
    {
      gauges[gaugeIndex].enabled = false;
      gaugeIndex += step;
    }
    TurnDone(Game.AverageRVM);
    // The HUD is shown after TurnDone, which hides it at its start, so the gauges stay up until
    // the next turn.
    hudBase.SetActive(true);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Take any relic in the cube in front of the player.
  /// </summary>
  /// <param name="direction">direction to move player</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator TakeRelic(Vector3 direction)
  {
    m_isPlayerActing = true; // lock controls
    Vector3 origin = pTrans.position;
    Vector3 target = pTrans.position + pTrans.rotation * direction;
    yield return StartCoroutine(MoveDown(origin, target));
    // One grab in ten stirs silt on the cube in front.
    if (m_gamePcg.Range32(0, 100) < 10)
    {
      OnBlocked(target);
    }
    int floor = Mathf.RoundToInt(target.z);
    int row = Mathf.RoundToInt(target.y);
    int col = Mathf.RoundToInt(target.x);
    // The relic sprite sits at the cube above the relic, which is the player's cube, so its floor
    // is taken from origin.
    int spriteFloor = Mathf.RoundToInt(origin.z);
    if (m_relics[floor, row, col] != 0)
    {
      // remove sprite
      for (int relicRenderIdx = 0; relicRenderIdx < m_numRelicRenderers; ++relicRenderIdx)
      {
        Vector3 relicP = m_relicRenderers[relicRenderIdx].transform.position;
        if (Mathf.RoundToInt(relicP.z) == spriteFloor && Mathf.RoundToInt(relicP.y) == row && Mathf.RoundToInt(relicP.x) == col)
        {
          m_relicRenderers[relicRenderIdx].enabled = false;
          break;
        }
      }
      // Pays 100 per floor, held as pending until the player returns; a relic on floor 12 adds
      // 1200.
      playerPendingCash += floor * 100;
      ++playerPendingRelicsRecovered;
      m_relics[floor, row, col] = 0;
    }
    yield return StartCoroutine(MoveBack(origin, target));
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Search the line visually and indicate whether it was found.
  /// </summary>
  /// <param name="direction">direction to move player</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator SearchLine(Vector3 direction)
  {
    m_isPlayerActing = true; // lock controls
    Vector3 origin = pTrans.position;
    Vector3 target = pTrans.position + pTrans.rotation * direction;
    yield return StartCoroutine(MoveDown(origin, target));
    if (m_gamePcg.Range32(0, 100) < 10)
    {
      OnBlocked(target);
    }
    int floor = Mathf.RoundToInt(origin.z);
    int row = Mathf.RoundToInt(origin.y);
    int col = Mathf.RoundToInt(origin.x);
    // Checks the player's own cube, as CutLine does.
    if ((m_caveFlags[floor, row, col] & CaveFlags.HasLine) == CaveFlags.HasLine)
    {
      StartCoroutine(AnimateFeedback(Feedback.LinePresent, origin));
    }
    else
    {
      StartCoroutine(AnimateFeedback(Feedback.LineAbsent, origin));
    }
    yield return StartCoroutine(MoveBack(origin, target));
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Animate the player tying a line from the last tie point to here.
  /// </summary>
  /// <param name="direction">direction to move player</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator TieLine(Vector3 direction)
  {
    m_isPlayerActing = true; // lock controls
    Vector3 v = new Vector3();
    Vector3 pos = pTrans.position;
    Vector3 target = pTrans.position + pTrans.rotation * direction;
    yield return StartCoroutine(MoveDown(pos, target));
    if (m_gamePcg.Range32(0, 100) < 25)
    {
      OnBlocked(target);
    }
    // are silt screws worn
    ItemFlags siltScrew = ItemFlags.None;
    for (int screwIndex = 0; screwIndex < inventory[harnessIndex].maxNumDRings; ++screwIndex)
    {
      int dRingIndex = dRingIndexes[screwIndex];
      // ORs the flags of all worn accessories; the result is masked down to the silt-screw bit
      // below.
      siltScrew |= inventory[dRingIndex].flags;
    }
    siltScrew &= ItemFlags.SiltScrew;
    ThingFlags thingFlags = m_things[m_cave[Mathf.RoundToInt(target.z), Mathf.RoundToInt(target.y), Mathf.RoundToInt(target.x)]].flags;
    // check destination can be tied with silt screws
    bool needsSiltScrews = (thingFlags & ThingFlags.NeedsSiltScrews) == ThingFlags.NeedsSiltScrews && siltScrew == ItemFlags.SiltScrew;
    // Stone can always take a tie; mud needs a worn silt screw.
    bool hasSiltScrew = needsSiltScrews || (thingFlags & ThingFlags.NeedsSiltScrews) == 0;
    if ((thingFlags & ThingFlags.CanTieLines) == ThingFlags.CanTieLines && hasSiltScrew)
    {
      // draw a line from the last point
      Vector3 lineDir = pos - lastLinePoint;
      // Walks from the last tie point to the player, one unit along the longest axis per step. For
      // example, from (5,5,2) to (8,6,2) the step is (1, 1/3, 0), and after rounding it visits
      // rows 5, 6 and 6 in columns 6, 7 and 8.
      float step = Mathf.Max(Mathf.Abs(lineDir.x), Mathf.Abs(lineDir.y), Mathf.Abs(lineDir.z));
      Vector3 stepDir = lineDir / step;
      bool hasRoute = true;
      v = lastLinePoint;
      // When the player is at the last tie point, step is 0 and both loops do nothing.
      for (int stepIdx = 1; stepIdx <= step; ++stepIdx)
      {
        v = v + stepDir;
        int thingType = m_cave[Mathf.RoundToInt(v.z), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.x)];
        bool canMove = (m_things[thingType].flags & ThingFlags.CanMove) == ThingFlags.CanMove;
        hasRoute = hasRoute && canMove;
      }
      if (hasRoute)
      {
        v = lastLinePoint;
        for (int stepIdx = 1; stepIdx <= step; ++stepIdx)
        {
          v = v + stepDir;
          // The start cube is not flagged again; the player's cube is.
          m_caveFlags[Mathf.RoundToInt(v.z), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.x)] |= CaveFlags.HasLine;
        }
      }
      // The tie point moves here even when a non-swimmable cube on the way prevented any flags
      // from being set.
      lastLinePoint = pos;
      // update renderer to draw lines
      ClearDecorations();
      RenderFloor(pos, playerUp, playerRight, playerBelow);
      OrientFloor(pos, playerUp, playerRight, pTrans.rotation);
    }
    else
    {
      StartCoroutine(AnimateFeedback(Feedback.CantTie, pos));
    }
    yield return StartCoroutine(MoveBack(pos, target));
    TurnDone(Game.AverageRVM);
    m_isPlayerActing = false; // unlock controls
  }

  /// <summary>
  /// Animates feedback sprite growing and shrinking at a position.
  /// </summary>
  /// <param name="type">type of feedback</param>
  /// <param name="worldPosition">target to display feedback</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator AnimateFeedback(Feedback type, Vector3 worldPosition)
  {
    // we don't want feedback to occur simultaneously, so we queue it up here
    while(m_isFeedbackAnimating)
    {
      yield return null;
    }
    m_isFeedbackAnimating = true;
    // look up appropriate sprite and color
    int spriteIndex;
    Color spriteColor;
    switch (type)
    {
    case Feedback.LineAbsent:
      spriteIndex = 33;
      spriteColor = Color.red;
      break;
    case Feedback.LinePresent:
      spriteIndex = 32;
      spriteColor = Color.cyan;
      break;
    case Feedback.CantTie:
      spriteIndex = 34;
      spriteColor = Color.red;
      break;
    case Feedback.Waiting:
      spriteIndex = 36;
      spriteColor = Color.cyan;
      break;
    case Feedback.StartBreathing:
      spriteIndex = 38;
      spriteColor = Color.cyan;
      break;
    case Feedback.StopBreathing:
      spriteIndex = 37;
      spriteColor = Color.cyan;
      break;
    case Feedback.NeedAir:
      spriteIndex = 35;
      spriteColor = Color.red;
      break;
    case Feedback.Dropped:
      spriteIndex = 39;
      spriteColor = Color.red;
      break;
    case Feedback.NextTank:
      spriteIndex = 18;
      spriteColor = Color.cyan;
      break;
    case Feedback.PrevTank:
      spriteIndex = 19;
      spriteColor = Color.cyan;
      break;
    default:
      Probe.Error("Unknown feedback: {0}", type);
      yield break;
    }
    feedbackSprite.sprite = thingSprites[spriteIndex];
    feedbackSprite.color = spriteColor;
    Transform trans = feedbackSprite.transform;
    // ping the sprite to let the player see sprite has changed
    trans.position = worldPosition;
    // Starting from zero scale makes a repeated icon visibly pop.
    trans.localScale = Vector3.zero;
    feedbackSprite.enabled = true;
    Vector3 target = new Vector3(1.2f, 1.2f, 1.2f);
    float t = 0.0f;
    while(t < 1.0f)
    {
      trans.rotation = pTrans.rotation;
      trans.localScale = Vector3.Lerp(Vector3.zero, target, t);
      yield return null;
      // Grows in a quarter second and shrinks over one second, turning with the player each frame.
      t += Time.deltaTime * 4.0f;
    }
    t = 0.0f;
    while (t < 1.0f)
    {
      trans.rotation = pTrans.rotation;
      trans.localScale = Vector3.Lerp(target, Vector3.zero, t);
      yield return null;
      t += Time.deltaTime * 1.0f;
    }
    trans.localScale = Vector3.one;
    feedbackSprite.enabled = false;
    m_isFeedbackAnimating = false;
  }

  /// <summary>
  /// Move player from the origin position halfway toward the target position.
  /// </summary>
  /// <param name="origin">rest position</param>
  /// <param name="target">target of down movement</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator MoveDown(Vector3 origin, Vector3 target)
  {
    // This is the reach-out half of an action, covering t from 0 to 0.5. MoveBack must follow so
    // the player ends at origin.
    float t = 0.0f;
    Vector3 p = new Vector3();
    // animate move
    while (t < 0.5f)
    {
      p.x = Mathf.SmoothStep(origin.x, target.x, t);
      p.y = Mathf.SmoothStep(origin.y, target.y, t);
      p.z = Mathf.SmoothStep(origin.z, target.z, t);
      pTrans.position = p;
      yield return null;
      t += Time.deltaTime * playerSwimSpeed * 2.0f;
    }
  }

  /// <summary>
  /// Move player from target position back to origin position.
  /// </summary>
  /// <param name="origin">rest position</param>
  /// <param name="target">target of down movement</param>
  /// <returns>attribute for running coroutine</returns>
  private IEnumerator MoveBack(Vector3 origin, Vector3 target)
  {
    // Starts at 0.5 to continue from where MoveDown stopped, then snaps to origin at the end.
    float t = 0.5f;
    Vector3 p = new Vector3();
    // animate move
    while (t < 1.0f)
    {
      p.x = Mathf.SmoothStep(target.x, origin.x, t);
      p.y = Mathf.SmoothStep(target.y, origin.y, t);
      p.z = Mathf.SmoothStep(target.z, origin.z, t);
      pTrans.position = p;
      yield return null;
      t += Time.deltaTime * playerSwimSpeed * 2.0f;
    }
    pTrans.position = origin;
  }

  /// <summary>
  /// Test if position exists and can be swum through
  /// </summary>
  /// <param name="p">position to examine</param>
  /// <returns>true when in bounds and not occupied</returns>
  private bool CanEnter(Vector3 p)
  {
    // Bounds are tested before the array lookup, and anything outside counts as blocked. Only
    // things with CanMove, water and ladder, can be entered.
    if (p.z < 0 || p.z >= Dimension || p.y < 0 || p.y >= Dimension || p.x < 0 || p.x >= Dimension)
    {
      // outside the cave
      return false;
    }
    ThingFlags flags = m_things[m_cave[Mathf.RoundToInt(p.z), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.x)]].flags;
    return (flags & ThingFlags.CanMove) == ThingFlags.CanMove;
  }

  /// <summary>
  /// Handle blocked cell.
  /// </summary>
  /// <param name="p">cell location</param>
  private void OnBlocked(Vector3 p)
  {
    int floor = Mathf.RoundToInt(p.z);
    int row = Mathf.RoundToInt(p.y);
    int col = Mathf.RoundToInt(p.x);
    int thingId = m_cave[floor, row, col];
    if ((m_things[thingId].flags & ThingFlags.CausesSilt) == ThingFlags.CausesSilt)
    {
      // Assigns rather than adds, so the cube's other flags are cleared.
      m_caveFlags[floor, row, col] = CaveFlags.WillSilt;
    }
    if ((m_things[thingId].flags & ThingFlags.ProvidesAir) == ThingFlags.ProvidesAir)
    {
      // Bumping surface air from below refills the lungs with air.
      FillLungsWithGas(Game.LungCapacityCf, 1);
    }
  }

  /// <summary>
  /// Handle cell entered.
  /// </summary>
  /// <param name="p">cell location</param>
  private void OnEnter(Vector3 p)
  {
    ThingId thingId = (ThingId)m_cave[Mathf.RoundToInt(p.z), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.x)];
    switch (thingId)
    {
    // Reaching the ladder ends the dive. Disabling this component runs OnDisable, which saves.
    case ThingId.Ladder:
      m_currentFloor.gameObject.SetActive(false);
      playerBubbles.gameObject.SetActive(false);
      hudBase.SetActive(false);
      player.enabled = false;
      town.enabled = true;
      this.enabled = false;
      break;
    }
  }

  /// <summary>
  /// Called when player's move has resolved.
  /// </summary>
  /// <param name="rvm">volume of gas player breaths per minute</param>
  private void TurnDone(float rvm)
  {
    Vector3 pos = pTrans.position;
    int floor = Mathf.RoundToInt(pos.z);
    // Gauges shown by ShowGauges are hidden again on the next turn.
    hudBase.SetActive(false);
    // time passing and narcosis
    ++diveMinutes;
    diveMaxDepth = Mathf.Max(diveMaxDepth, floor);
    float bar = BarForFloor(floor);
    Vector3 up = playerUp;
    Vector3 right = playerRight;
    int upX = Mathf.RoundToInt(up.x);
    int upY = Mathf.RoundToInt(up.y);
    int rightX = Mathf.RoundToInt(right.x);
    int rightY = Mathf.RoundToInt(right.y);
    if (isBreathHeld)
    {
      // consume oxygen in lungs
      float oVolumeConsumed = OxygenConsumptionCf * bar;
      lungOxygenVolume -= oVolumeConsumed;
      lungTotalVolume -= oVolumeConsumed;
      lungOxygenPercentage = lungOxygenVolume / lungTotalVolume;
      lungNitrogenPercentage = lungNitrogenVolume / lungTotalVolume;
      lungHeliumPercentage = lungHeliumVolume / lungTotalVolume;
      // No inert gas is breathed this minute, so every compartment off-gasses toward zero.
      UpdateTissues(bar, 0.0f, 0.0f, 1.0f);
      // Held gas does not shrink on ascent, so lungs filled at depth burst when the player rises.
      // Filled on floor 4 (about 1.05) and held up to floor 1, the volume exceeds the 0.525 limit
      // there.
      if (lungTotalVolume > LungCapacityCf * bar)
      {
        Die("'s lungs exploded");
        return;
      }
    }
    else
    {
      // refill lungs from tank
      Item tank = inventory[selectedTank];
      Item reg = inventory[regulatorIndex];
      // Reliability is out of 1000 and is rolled on every breathing turn. At 999 a regulator fails
      // about once in 1000 minutes; at 970 about 3 times in 100. A failed regulator is unequipped
      // and index 0 is used from then on, so the tank branch below is skipped.
      if (regulatorIndex > 0 && m_gamePcg.Range32(0, 1000) >= reg.reliability)
      {
        regulatorIndex = 0;
        reg.flags &= ~ItemFlags.IsEquipped;
        reg = inventory[0];
        StartCoroutine(AnimateFeedback(Feedback.NeedAir, pTrans.position));
      }
      // These four up/right pairs are exactly the orientations whose below axis (right × up)
      // points to -z, toward floor 0. On floor 1 this means facing the surface, so the player
      // breathes outside air instead of the tank.
      if (floor == 1 &&
          (upY == 1 && rightX == -1 ||
           upX == -1 && rightY == -1 ||
           upY == -1 && rightX == 1 ||
           upX == 1 && rightY == 1))
      {
        // gasp... fresh air
        FillLungsWithGas(Game.LungCapacityCf, 1);
        UpdateTissues(bar, gasses[1].nitrogen, gasses[1].helium, 1.0f);
      }
      else if (regulatorIndex > 0 && tank.gasVolume > 0.0f)
      {
        // Gas drawn scales with pressure, is capped at what is left in the tank, then is cut by
        // the regulator's consumption factor. For example, 0.7 on floor 7 (about 3 bar) draws 2.1
        // ft³; a 0.25 rebreather takes only about 0.52 of that from the tank.
        float volumeConsumed = Mathf.Clamp(rvm * bar, 0.0f, tank.gasVolume) * reg.consumptionPercent;
        tank.gasVolume = Mathf.Clamp(tank.gasVolume - volumeConsumed, 0.0f, tank.maxGasVolume);
        UpdateTissues(bar, tank.nitrogen, tank.helium, 1.0f);
        // Lungs are refilled to capacity scaled by pressure, for example 0.525 * 2 = 1.05 at 2
        // bar. The held-breath check compares against the same product at the current floor.
        FillLungsWithGas(bar * Game.LungCapacityCf, tank.oxygen, tank.nitrogen, tank.helium );
        // The bubble chance is a percent per breathing turn. Rising bubbles silt the first stone
        // or mud cube straight above; a lower floor index is higher up.
        if (m_gamePcg.Range32(0, 100) < inventory[regulatorIndex].bubbleChance)
        {
          // rising bubbles stir up silt on the first silty cube above
          Vector3 dPos = pTrans.position;
          for (int aboveFloor = Mathf.RoundToInt(dPos.z) - 1; aboveFloor >= 0; --aboveFloor)
          {
            int thingType = m_cave[aboveFloor, Mathf.RoundToInt(dPos.y), Mathf.RoundToInt(dPos.x)];
            if ((m_things[thingType].flags & ThingFlags.CausesSilt) == ThingFlags.CausesSilt)
            {
              m_caveFlags[aboveFloor, Mathf.RoundToInt(dPos.y), Mathf.RoundToInt(dPos.x)] |= CaveFlags.WillSilt;
              break;
            }
          }
          playerBubbles.transform.rotation = m_playerBubbleOrientation;
          playerBubbles.Play();
        }
      }
      else
      {
        // exhale without being able to refill the lungs
        float volumeExhaled = rvm * BubbleScale * bar;
        lungTotalVolume -= volumeExhaled;
        lungOxygenVolume = lungTotalVolume * lungOxygenPercentage;
        lungNitrogenVolume = lungTotalVolume * lungNitrogenPercentage;
        lungHeliumVolume = lungTotalVolume * lungHeliumPercentage;
        UpdateTissues(bar, 0.0f, 0.0f, 1.0f);
      }
    }
    // is it the end?
    float oxygenPercentage = bar * lungOxygenPercentage;
    float nitrogenPercentage = bar * lungNitrogenPercentage;
    float heliumPercentage = bar * lungHeliumPercentage;
    if (lungOxygenVolume < 0.0f)
    {
      Die(" ran out of oxygen");
      return;
    }
    if (oxygenPercentage <= 0.11f)
    {
      Die(" blacked out");
      return;
    }
    if (oxygenPercentage < 0.16f)
    {
      StartCoroutine(AnimateFeedback(Feedback.NeedAir, pTrans.position));
    }
    if (oxygenPercentage >= 1.6f)
    {
      Die(" had a seizure");
      return;
    }
    // The safe floor is a ceiling: being on any floor above it (a smaller number) at the end of a
    // turn is fatal.
    if (floor < m_safeFloor)
    {
      Die("'s blood fizzed");
      return;
    }
    // The sprite set is swapped, and the plane redrawn, only when the narcosis state flips, not on
    // every turn.
    if (nitrogenPercentage > 3.0f || heliumPercentage * 0.045f > 3.0f )
    {
      if (thingSprites != narcosisSprites)
      {
        thingSprites = narcosisSprites;
        RenderFloor(pTrans.position, playerUp, playerRight, playerBelow);
      }
    }
    else
    {
      if (thingSprites != normalSprites)
      {
        thingSprites = normalSprites;
        RenderFloor(pTrans.position, playerUp, playerRight, playerBelow);
      }
    }
    // drain light battery
    Item light = inventory[selectedLight];
    light.lightBattery = Mathf.Max(light.lightBattery - 1, 0.0f);
    // Intensity follows the battery fraction, which drops by one unit per turn. The 0.01 keeps the
    // division finite for an item whose maximum battery is zero.
    playerLight.intensity = (light.lightBattery / (light.lightMaxBattery + 0.01f)) * light.lightIntensity;
    // Silt advances once per turn, after all other effects.
    UpdateSilt();
  }

  /// <summary>
  /// Player died with reason so tell game over and turn this off.
  /// </summary>
  /// <param name="reason">humorous reason for dying</param>
  private void Die(string reason)
  {
    // Save files are deleted before this component is disabled.
    DeleteData();
    town.enabled = false;
    m_currentFloor.gameObject.SetActive(false);
    playerBubbles.gameObject.SetActive(false);
    hudBase.SetActive(false);
    gameOver.OnGameOver(playerName, reason);
    this.enabled = false;
  }

  /// <summary>
  /// Compute tank PSI.
  /// </summary>
  /// <param name="itemIdx">item index of tank</param>
  /// <returns>tank pressure as PSI</returns>
  public int PsiForTank(int itemIdx)
  {
    Item item = inventory[itemIdx];
    // Gas volume is given at surface pressure, so volume over internal capacity counts
    // atmospheres: 80 ft³ in 0.4 ft³ is 200 atm, or 2940 psi.
    float psi = (item.gasVolume / item.internalCapacity) * 14.7f;
    return Mathf.RoundToInt(psi);
  }

  /// <summary>
  /// Compute tank max PSI.
  /// </summary>
  /// <param name="itemIdx">item index of tank</param>
  /// <returns>tank pressure as PSI</returns>
  public int MaxPsiForTank(int itemIdx)
  {
    Item item = inventory[itemIdx];
    float psi = (item.maxGasVolume / item.internalCapacity) * 14.7f;
    return Mathf.RoundToInt(psi);
  }

  /// <summary>
  /// Crude depth computation for given floor.
  /// </summary>
  /// <param name="floor">floor (depth from top)</param>
  /// <returns>depth in bar</returns>
  private float BarForFloor(float floor)
  {
    // Three floors per bar, with floor 1 at 1 bar. Floor 4 is about 2 bar, floor 7 about 3 bar and
    // floor 0 about 0.67 bar. The gauges show 10 ft per floor, which makes this roughly 1 bar per
    // 30 ft.
    return ((floor - 1) * 0.3333f) + 1.0f;
  }

  /// <summary>
  /// Fill lungs with one of the known gas mixes.
  /// </summary>
  /// <param name="totalVolume">lung volume</param>
  /// <param name="gasIndex">index into the gasses array</param>
  private void FillLungsWithGas(float totalVolume, int gasIndex )
  {
    FillLungsWithGas(totalVolume, gasses[gasIndex].oxygen, gasses[gasIndex].nitrogen, gasses[gasIndex].helium );
  }

  /// <summary>
  /// Compute lung volume and pressure when gas mix is circulated from regulator.
  /// </summary>
  /// <param name="totalVolume">lung volume</param>
  /// <param name="oxygen">oxygen fraction</param>
  /// <param name="nitrogen">nitrogen fraction</param>
  /// <param name="helium">helium fraction</param>
  private void FillLungsWithGas(float totalVolume, float oxygen, float nitrogen, float helium )
  {
    lungTotalVolume = totalVolume;
    lungOxygenPercentage = oxygen;
    lungOxygenVolume = lungTotalVolume * lungOxygenPercentage;
    lungNitrogenPercentage = nitrogen;
    lungNitrogenVolume = lungTotalVolume * lungNitrogenPercentage;
    lungHeliumPercentage = helium;
    lungHeliumVolume = lungTotalVolume * lungHeliumPercentage;
  }

  /// <summary>
  /// Update inert gas loading of the tissue compartments and compute the safe floor.
  /// </summary>
  /// <param name="bars">the depth (or pressure) in bars</param>
  /// <param name="nitrogen">nitrogen fraction of breathed gas</param>
  /// <param name="helium">helium fraction of breathed gas</param>
  /// <param name="minutes">time in minutes</param>
  public void UpdateTissues(float bars, float nitrogen, float helium, float minutes)
  {
    m_safeFloor = 0;
    // partial pressures at this depth
    nitrogen *= bars;
    helium *= bars;
    // Loop once for each Tissue Compartment
    float nitrogenC = 0.0f;
    for (int idx = 0; idx < Game.NumTissues; ++idx)
    {
      // Calculate the Tissue Values for each Inert Gas from the Equations
      TissueCompartment tc = m_tissueTable[0, idx];
      // Each compartment moves toward the inspired partial pressure by 1 - 2^(-minutes /
      // halfTime), so one half-time closes half the gap. For one minute, the 4-minute compartment
      // closes about 16% of it and the 635-minute compartment about 0.1%.
      m_tissueNitrogen[idx] = m_tissueNitrogen[idx] + ((nitrogen - m_tissueNitrogen[idx]) * (1.0f - Mathf.Pow(2.0f, (-minutes / tc.halfTime))));
      // (loading - a) * b is treated as a pressure in bar by the safe floor below. The largest
      // value across compartments governs.
      nitrogenC = Mathf.Max(nitrogenC, (m_tissueNitrogen[idx] - tc.a) * tc.b);
    }
    float heliumC = 0.0f;
    for (int idx = 0; idx < Game.NumTissues; ++idx)
    {
      // Calculate the Tissue Values for each Inert Gas from the Equations
      TissueCompartment tc = m_tissueTable[1, idx];
      m_tissueHelium[idx] = m_tissueHelium[idx] + ((helium - m_tissueHelium[idx]) * (1.0f - Mathf.Pow(2.0f, (-minutes / tc.halfTime))));
      heliumC = Mathf.Max(heliumC, (m_tissueHelium[idx] - tc.a) * tc.b);
    }
    // The safe floor inverts BarForFloor, at three floors per bar with floor 1 at 1 bar. For
    // example, a worst value of 1.4 gives 3 * 0.4 + 1 = 2.2, which rounds to floor 2. Tissues
    // fully loaded with surface air give at most (0.78 - 0.2327) * 0.9653 ≈ 0.53, so 3 * (0.53 -
    // 1) + 1 ≈ -0.42, which rounds to floor 0 and never limits the player. Both maxima start at 0,
    // so the result is never below -2.
    m_safeFloor = Mathf.RoundToInt(3.0f * (Mathf.Max(nitrogenC, heliumC) - 1.0f) + 1.0f);
  }

  /// <summary>
  /// Precomputed orientation for player.
  /// </summary>
  private Vector3 playerUp
  {
    get
    {
      return pTrans.rotation * Vector3.up;
    }
  }
  /// <summary>
  /// Precomputed orientation for player.
  /// </summary>
  private Vector3 playerRight
  {
    get
    {
      return pTrans.rotation * Vector3.right;
    }
  }
  /// <summary>
  /// Precomputed orientation for player.
  /// </summary>
  private Vector3 playerAbove
  {
    get
    {
      return pTrans.rotation * Vector3.back;
    }
  }

  /// <summary>
  /// Precomputed orientation for player.
  /// </summary>
  private Vector3 playerBelow
  {
    get
    {
      return pTrans.rotation * Vector3.forward;
    }
  }

  /// <summary>
  /// Check if action is being held now.
  /// </summary>
  /// <param name="id">action to check</param>
  /// <returns>true when held</returns>
  private bool IsHeld(ActionId id)
  {
    return (m_thisActions & id) == id;
  }

  /// <summary>
  /// Check for action being pressed now.
  /// </summary>
  /// <param name="id">action to check</param>
  /// <returns>true when pressed</returns>
  private bool IsPressed(ActionId id)
  {
    // True only on the frame the action first appears.
    return ((m_lastActions & id) == 0) && ((m_thisActions & id) == id);
  }

  /// <summary>
  /// Check if action is released now.
  /// </summary>
  /// <param name="id">action to check</param>
  /// <returns>true when released</returns>
  private bool IsReleased(ActionId id)
  {
    return ((m_lastActions & id) == id) && ((m_thisActions & id) == 0);
  }

  /// <summary>
  /// Clears silt flags from level.
  /// </summary>
  public void ClearSilt()
  {
    for (int floor = 0; floor < Dimension; ++floor)
    {
      for (int row = 0; row < Dimension; ++row)
      {
        for (int col = 0; col < Dimension; ++col)
        {
          m_caveFlags[floor, row, col] &= ~(CaveFlags.IsSilted | CaveFlags.WillSilt);
        }
      }
    }
  }

  /// <summary>
  /// Update silt from moments previous.
  /// </summary>
  private void UpdateSilt()
  {
    // mark cells adjacent to silted cells to silt next
    for (int floor = 0; floor < Dimension; ++floor)
    {
      for (int row = 0; row < Dimension; ++row)
      {
        for (int col = 0; col < Dimension; ++col)
        {
          // Only cubes already IsSilted spread, so cubes marked in this pass wait a turn. Silt
          // therefore grows by one ring of 26 neighbours per turn, through any kind of cube,
          // clamped at the cave edges.
          if ((m_caveFlags[floor, row, col] & CaveFlags.IsSilted) == CaveFlags.IsSilted)
          {
            int lowFloor = Mathf.Clamp(floor - 1, 0, Dimension - 1);
            int highFloor = Mathf.Clamp(floor + 1, 0, Dimension - 1);
            int lowRow = Mathf.Clamp(row - 1, 0, Dimension - 1);
            int highRow = Mathf.Clamp(row + 1, 0, Dimension - 1);
            int lowCol = Mathf.Clamp(col - 1, 0, Dimension - 1);
            int highCol = Mathf.Clamp(col + 1, 0, Dimension - 1);
            for (int fl = lowFloor; fl <= highFloor; ++fl)
            {
              for (int r = lowRow; r <= highRow; ++r)
              {
                for (int c = lowCol; c <= highCol; ++c)
                {
                  m_caveFlags[fl, r, c] |= CaveFlags.WillSilt;
                }
              }
            }
          }
        }
      }
    }
    bool didChange = false;
    for (int floor = 0; floor < Dimension; ++floor)
    {
      for (int row = 0; row < Dimension; ++row)
      {
        for (int col = 0; col < Dimension; ++col)
        {
          // WillSilt stays set after promotion, so didChange stays true on every later turn until
          // ClearSilt resets both flags.
          if ((m_caveFlags[floor, row, col] & CaveFlags.WillSilt) == CaveFlags.WillSilt)
          {
            m_caveFlags[floor, row, col] |= CaveFlags.IsSilted;
            didChange = true;
          }
        }
      }
    }
    if (didChange)
    {
      ClearDecorations();
      RenderFloor(pTrans.position, playerUp, playerRight, playerBelow);
    }
  }

  /// <summary>
  /// Add an item to the inventory.
  /// </summary>
  /// <param name="itemIdx">index in items array</param>
  public void AddItem(int itemIdx)
  {
    Item src = items[itemIdx];
    // Appends after the last used slot; slot 0 is never reused.
    Item dst = inventory[numInventory];
    dst.Copy(src);
    dst.inventoryIndex = numInventory;
    ++numInventory;
  }

  /// <summary>
  /// Remove the type of item from the inventory.
  /// </summary>
  /// <param name="itemTypeIdx">type of item</param>
  public void RemoveItem(int itemTypeIdx)
  {
    int i;
    bool hasItem = false;
    // The search starts at 1 to skip the empty slot.
    for (i = 1; i < numInventory; ++i)
    {
      if (inventory[i].itemIndex == itemTypeIdx)
      {
        hasItem = true;
        break;
      }
    }
    Probe.Assert(hasItem, "No item {0} found.", i);
    RemoveInventory(i);
  }

  /// <summary>
  /// Remove an item from the inventory. Last item copies over it and indices
  /// to inventory are all updated to account for potentially worn gear.
  /// </summary>
  /// <param name="deletedIdx">index of item to remove from inventory</param>
  public void RemoveInventory(int deletedIdx)
  {
    int lastIdx = numInventory - 1;
    // Swap-remove: references to the deleted slot are cleared first, then the last item moves into
    // the hole and references to it follow. For example, with items in 1..4, deleting 2 copies 4
    // into 2, and a harness at 4 becomes 2.
    if (harnessIndex == deletedIdx)
    {
      harnessIndex = 0;
    }
    if (regulatorIndex == deletedIdx)
    {
      regulatorIndex = 0;
    }
    for (int i = 0; i < MaxAccessories; ++i)
    {
      if (tankIndexes[i] == deletedIdx)
      {
        tankIndexes[i] = 0;
      }
    }
    for (int i = 0; i < MaxAccessories; ++i)
    {
      if (dRingIndexes[i] == deletedIdx)
      {
        dRingIndexes[i] = 0;
      }
    }
    // copy last item over current item
    int copyIdx = lastIdx;
    // Deleting the last item copies the empty item 0 over it instead, and references to it become
    // 0.
    if (deletedIdx == lastIdx)
    {
      copyIdx = 0;
    }
    inventory[deletedIdx].Copy(inventory[copyIdx]);
    inventory[deletedIdx].inventoryIndex = deletedIdx;
    --numInventory;
    int replaceIdx = deletedIdx;
    if (replaceIdx == lastIdx)
    {
      replaceIdx = 0;
    }
    if (harnessIndex == lastIdx)
    {
      harnessIndex = replaceIdx;
    }
    if (regulatorIndex == lastIdx)
    {
      regulatorIndex = replaceIdx;
    }
    if (selectedTank == lastIdx)
    {
      selectedTank = replaceIdx;
      // Direction 0 revalidates the selection without stepping.
      SelectTank(0);
    }
    if (selectedLight == lastIdx)
    {
      selectedLight = replaceIdx;
      SelectLight(0);
    }
    ReplaceIdx(tankIndexes, lastIdx, replaceIdx);
    ReplaceIdx(dRingIndexes, lastIdx, replaceIdx);
  }

  /// <summary>
  /// Replace part of an inventory array.
  /// </summary>
  /// <param name="array">array to scan</param>
  /// <param name="oldIdx">old value</param>
  /// <param name="newIdx">newValue</param>
  private void ReplaceIdx(int[] array, int oldIdx, int newIdx)
  {
    for (int i = 0; i < array.Length; ++i)
    {
      // Entries already equal to newIdx are cleared before remapping. Checking in the other order
      // would zero an entry remapped in the same pass.
      if (array[i] == newIdx)
      {
        array[i] = 0;
      }
      if (array[i] == oldIdx)
      {
        array[i] = newIdx;
      }
    }
  }

  /// <summary>
  /// Find a worn light and select it.
  /// </summary>
  /// <param name="direction">positive step or negative step</param>
  private void SelectLight(int direction)
  {
    int maxDRings = inventory[harnessIndex].maxNumDRings;
    int start = 0;
    // With nothing selected, the search starts from the first worn light, or from ring 0 if there
    // is none.
    if (selectedLight == 0)
    {
      for (int dIdx = 0; dIdx < maxDRings; ++dIdx)
      {
        int dRingIndex = dRingIndexes[dIdx];
        if ((inventory[dRingIndex].flags & ItemFlags.ProvidesLight) == ItemFlags.ProvidesLight)
        {
          start = dIdx;
          break;
        }
      }
    }
    else
    {
      for (int dIdx = 0; dIdx < maxDRings; ++dIdx)
      {
        if (dRingIndexes[dIdx] == selectedLight)
        {
          start = dIdx;
        }
      }
    }
    if (direction == 0)
    {
      // Direction 0 selects the start ring's item even when it is not a light, such as the empty
      // item.
      selectedLight = dRingIndexes[start];
      UpdateLight();
      return;
    }
    for (int offsetIdx = 1; offsetIdx < maxDRings; ++offsetIdx)
    {
      // Steps cyclically around the rings, skipping the start. With 4 rings, start 0 and direction
      // -1, rings 3, 2 and 1 are tried. If none holds a light, the selection stays as it was.
      int dIdx = ((start + (direction * offsetIdx)) + maxDRings) % maxDRings;
      if ((inventory[dRingIndexes[dIdx]].flags & ItemFlags.ProvidesLight) == ItemFlags.ProvidesLight)
      {
        selectedLight = dRingIndexes[dIdx];
        UpdateLight();
        break;
      }
    }
  }

  /// <summary>
  /// Sync helmet light to selected item.
  /// </summary>
  private void UpdateLight()
  {
    Item light = inventory[selectedLight];
    playerLight.range = light.lightRange;
    playerLight.spotAngle = light.lightAngle;
    playerLight.intensity = light.lightIntensity;
  }

  /// <summary>
  /// Find a tank that has air and select it.
  /// </summary>
  /// <param name="direction">positive step or negative step</param>
  private void SelectTank(int direction)
  {
    // Only slots supported by both the harness and the regulator are usable; a two-tank harness
    // with a one-tank regulator uses slot 0 only.
    int maxTanks = Mathf.Min(inventory[harnessIndex].maxNumTanks, inventory[regulatorIndex].maxNumTanks);
    int start = 0;
    if (selectedTank == 0)
    {
      for (int tIdx = 0; tIdx < maxTanks; ++tIdx)
      {
        int tankIndex = tankIndexes[tIdx];
        // Picks the first slot with gas. If none has gas, selectedTank stays 0.
        if (inventory[tankIndex].gasVolume > 0.0f)
        {
          start = tIdx;
          selectedTank = tankIndexes[start];
          break;
        }
      }
    }
    else
    {
      for (int tIdx = 0; tIdx < maxTanks; ++tIdx)
      {
        if (tankIndexes[tIdx] == selectedTank)
        {
          start = tIdx;
          selectedTank = tankIndexes[start];
        }
      }
    }
    if (direction == 0)
    {
      return;
    }
    for (int offsetIdx = 1; offsetIdx < maxTanks; ++offsetIdx)
    {
      // The same cyclic step as SelectLight, over tanks that still hold gas.
      int tIdx = ((start + (direction * offsetIdx)) + maxTanks) % maxTanks;
      if (inventory[tankIndexes[tIdx]].gasVolume > 0.0f)
      {
        selectedTank = tankIndexes[tIdx];
        break;
      }
    }
  }

  /// <summary>
  /// Checks whether all save files of a session exist.
  /// </summary>
  /// <returns>true when the save files are present</returns>
  public bool IsSessionFilePresent()
  {
    string cavePath = Application.persistentDataPath + "/cave.dat";
    string cavedataPath = Application.persistentDataPath + "/cavedata.dat";
    string playerPath = Application.persistentDataPath + "/player.dat";
    return File.Exists(cavePath) && File.Exists(cavedataPath) & File.Exists(playerPath);
  }

  /// <summary>
  /// Erase the save files.
  /// </summary>
  private void DeleteData()
  {
    string cavePath = Application.persistentDataPath + "/cave.dat";
    string cavedataPath = Application.persistentDataPath + "/cavedata.dat";
    string playerPath = Application.persistentDataPath + "/player.dat";
    File.Delete(cavePath);
    File.Delete(cavedataPath);
    File.Delete(playerPath);
  }

  /// <summary>
  /// Save the level generator state and the cave layout.
  /// </summary>
  public void SaveCave()
  {
    string cavePath = Application.persistentDataPath + "/cave.dat";
    using (BinaryWriter cave = new BinaryWriter(File.Open(cavePath, FileMode.Create)))
    {
      // Layout: two UInt64 generator words, then 32768 Int32 cube ids in floor, row, col order,
      // then the ladder's floor, row and col, for 131100 bytes. LoadCave must read in exactly this
      // order.
      cave.Write(m_levelPcg.state);
      cave.Write(m_levelPcg.inc);
      for (int floor = 0; floor < Dimension; ++floor)
      {
        for (int row = 0; row < Dimension; ++row)
        {
          for (int col = 0; col < Dimension; ++col)
          {
            cave.Write(m_cave[floor, row, col]);
          }
        }
      }
      cave.Write(m_ladderPosition.floor);
      cave.Write(m_ladderPosition.row);
      cave.Write(m_ladderPosition.col);
    }
  }
  
  /// <summary>
  /// Load the level generator state and the cave layout.
  /// </summary>
  public void LoadCave()
  {
    string cavePath = Application.persistentDataPath + "/cave.dat";
    using (BinaryReader cave = new BinaryReader(File.Open(cavePath, FileMode.Open)))
    {
      m_levelPcg.state = cave.ReadUInt64();
      m_levelPcg.inc = cave.ReadUInt64();
      for (int floor = 0; floor < Dimension; ++floor)
      {
        for (int row = 0; row < Dimension; ++row)
        {
          for (int col = 0; col < Dimension; ++col)
          {
            m_cave[floor, row, col] = cave.ReadInt32();
          }
        }
      }
      m_ladderPosition.floor = cave.ReadInt32();
      m_ladderPosition.row = cave.ReadInt32();
      m_ladderPosition.col = cave.ReadInt32();
    }
  }

  /// <summary>
  /// Save the level flags when player is done.
  /// </summary>
  public void SaveCaveData()
  {
    string cavedataPath = Application.persistentDataPath + "/cavedata.dat";
    using (BinaryWriter cave = new BinaryWriter(File.Open(cavedataPath, FileMode.Create)))
    {
      // Layout: the generator words, all flags, all relics, then relicsRemaining, for 262164
      // bytes. LoadCaveData reads in the same order.
      cave.Write(m_gamePcg.state);
      cave.Write(m_gamePcg.inc);
      for (int floor = 0; floor < Dimension; ++floor)
      {
        for (int row = 0; row < Dimension; ++row)
        {
          for (int col = 0; col < Dimension; ++col)
          {
            cave.Write((int)m_caveFlags[floor, row, col]);
          }
        }
      }
      for (int floor = 0; floor < Dimension; ++floor)
      {
        for (int row = 0; row < Dimension; ++row)
        {
          for (int col = 0; col < Dimension; ++col)
          {
            cave.Write(m_relics[floor, row, col]);
          }
        }
      }
      cave.Write(relicsRemaining);
    }
  }

  /// <summary>
  /// Restore level flags and relics to saved state.
  /// </summary>
  public void LoadCaveData()
  {
    string cavedataPath = Application.persistentDataPath + "/cavedata.dat";
    using (BinaryReader cave = new BinaryReader(File.Open(cavedataPath, FileMode.Open)))
    {
      m_gamePcg.state = cave.ReadUInt64();
      m_gamePcg.inc = cave.ReadUInt64();
      for (int floor = 0; floor < Dimension; ++floor)
      {
        for (int row = 0; row < Dimension; ++row)
        {
          for (int col = 0; col < Dimension; ++col)
          {
            m_caveFlags[floor, row, col] = (CaveFlags)cave.ReadInt32();
          }
        }
      }
      for (int floor = 0; floor < Dimension; ++floor)
      {
        for (int row = 0; row < Dimension; ++row)
        {
          for (int col = 0; col < Dimension; ++col)
          {
            m_relics[floor, row, col] = cave.ReadInt32();
          }
        }
      }
      relicsRemaining = cave.ReadInt32();
    }
  }

  public void SavePlayer()
  {
    string playerPath = Application.persistentDataPath + "/player.dat";
    using (BinaryWriter player = new BinaryWriter(File.Open(playerPath, FileMode.Create)))
    {
      // Field order must match LoadPlayer exactly. BinaryWriter prefixes strings with their
      // length.
      player.Write(playerName);
      player.Write(playerGenderHash);
      player.Write(playerCash);
      player.Write(playerPendingCash);
      player.Write(playerRelicsRecovered);
      player.Write(playerPendingRelicsRecovered);
      player.Write(isBreathHeld);
      player.Write(lungTotalVolume);
      player.Write(lungOxygenVolume);
      player.Write(lungOxygenPercentage);
      player.Write(lungNitrogenVolume);
      player.Write(lungNitrogenPercentage);
      player.Write(lungHeliumVolume);
      player.Write(lungHeliumPercentage);
      player.Write(diveMaxDepth);
      player.Write(diveMinutes);
      player.Write(playerInCave);
      player.Write(pTrans.position.x);
      player.Write(pTrans.position.y);
      player.Write(pTrans.position.z);
      player.Write(pTrans.rotation.x);
      player.Write(pTrans.rotation.y);
      player.Write(pTrans.rotation.z);
      player.Write(pTrans.rotation.w);
      player.Write(lastLinePoint.x);
      player.Write(lastLinePoint.y);
      player.Write(lastLinePoint.z);
      // inventory
      for (int i = 1; i < MaxInventoryItems; ++i)
      {
        // Slot 0 is not written because Awake rebuilds it. Only per-instance fields are saved; the
        // rest comes from items[itemIndex] on load.
        player.Write(inventory[i].itemIndex);
        player.Write(inventory[i].inventoryIndex);
        player.Write((int)inventory[i].flags);
        player.Write(inventory[i].lightBattery);
        player.Write(inventory[i].gasName);
        player.Write(inventory[i].gasVolume);
        player.Write(inventory[i].oxygen);
        player.Write(inventory[i].nitrogen);
        player.Write(inventory[i].helium);
      }
      player.Write(numInventory);
      player.Write(harnessIndex);
      player.Write(regulatorIndex);
      player.Write(selectedLight);
      player.Write(selectedTank);
      for (int i = 0; i < MaxAccessories; ++i)
      {
        player.Write(tankIndexes[i]);
      }
      for (int i = 0; i < MaxAccessories; ++i)
      {
        player.Write(dRingIndexes[i]);
      }
      // tissue loading
      for (int i = 0; i < NumTissues; ++i)
      {
        player.Write(m_tissueNitrogen[i]);
      }
      for (int i = 0; i < NumTissues; ++i)
      {
        player.Write(m_tissueHelium[i]);
      }
      player.Write(m_safeFloor);
    }
  }
  
  public void LoadPlayer()
  {
    string playerPath = Application.persistentDataPath + "/player.dat";
    using (BinaryReader player = new BinaryReader(File.Open(playerPath, FileMode.Open)))
    {
      playerName = player.ReadString();
      playerGenderHash = player.ReadInt32();
      playerCash = player.ReadInt32();
      playerPendingCash = player.ReadInt32();
      playerRelicsRecovered = player.ReadInt32();
      playerPendingRelicsRecovered = player.ReadInt32();
      isBreathHeld = player.ReadBoolean();
      lungTotalVolume = player.ReadSingle();
      lungOxygenVolume = player.ReadSingle();
      lungOxygenPercentage = player.ReadSingle();
      lungNitrogenVolume = player.ReadSingle();
      lungNitrogenPercentage = player.ReadSingle();
      lungHeliumVolume = player.ReadSingle();
      lungHeliumPercentage = player.ReadSingle();
      diveMaxDepth = player.ReadInt32();
      diveMinutes = player.ReadInt32();
      playerInCave = player.ReadBoolean();
      Vector3 pos;
      pos.x = player.ReadSingle();
      pos.y = player.ReadSingle();
      pos.z = player.ReadSingle();
      pTrans.position = pos;
      Quaternion quat;
      quat.x = player.ReadSingle();
      quat.y = player.ReadSingle();
      quat.z = player.ReadSingle();
      quat.w = player.ReadSingle();
      pTrans.rotation = quat;
      lastLinePoint.x = player.ReadSingle();
      lastLinePoint.y = player.ReadSingle();
      lastLinePoint.z = player.ReadSingle();
      // inventory
      for (int i = 1; i < MaxInventoryItems; ++i)
      {
        int itemIndex = player.ReadInt32();
        // The type is copied from items first and the saved per-instance fields overwrite it, so
        // the order of the items array must not change between saves.
        inventory[i].Copy(items[itemIndex]);
        inventory[i].inventoryIndex = player.ReadInt32();
        inventory[i].flags = (ItemFlags)player.ReadInt32();
        inventory[i].lightBattery = player.ReadSingle();
        inventory[i].gasName = player.ReadString();
        inventory[i].gasVolume = player.ReadSingle();
        inventory[i].oxygen = player.ReadSingle();
        inventory[i].nitrogen = player.ReadSingle();
        inventory[i].helium = player.ReadSingle();
      }
      numInventory = player.ReadInt32();
      harnessIndex = player.ReadInt32();
      regulatorIndex = player.ReadInt32();
      selectedLight = player.ReadInt32();
      selectedTank = player.ReadInt32();
      for (int i = 0; i < MaxAccessories; ++i)
      {
        tankIndexes[i] = player.ReadInt32();
      }
      for (int i = 0; i < MaxAccessories; ++i)
      {
        dRingIndexes[i] = player.ReadInt32();
      }
      // tissue loading
      for (int i = 0; i < NumTissues; ++i)
      {
        m_tissueNitrogen[i] = player.ReadSingle();
      }
      for (int i = 0; i < NumTissues; ++i)
      {
        m_tissueHelium[i] = player.ReadSingle();
      }
      m_safeFloor = player.ReadInt32();
    }
  }
}
