/*
 * Builds the game's objects in code and wires every field the scripts read, before the engine
 * wakes any of them. Load can point the save folder elsewhere. It then clears the engine, builds,
 * and only then loads, so Awake and OnEnable meet a finished scene. Build gives each script an
 * object, switches most of them off, and builds each script's menu under one shared canvas, hidden
 * at first. The helpers append each new object as the last child of its parent, so the order of
 * calls here is the order in which Terminal prints the menus and numbers their controls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The game's scene, which Unity would load from the editor's file: every object that the
// scripts' wired fields name, built with the game's real classes, then woken on the stand-in.
public class Scene
{
    public Probe probe;
    public Game game;
    public Town town;
    public Shopping shopping;
    public Gear gear;
    public Loader loader;
    public CharacterCreation creator;
    public GameOver gameOver;
    public Support support;
    public Player player;
    public Transform canvas;

    // Builds and loads the scene; the game keeps its files in saveFolder, when one is given.
    public static Scene Load(string saveFolder)
    {
        if (saveFolder != null)
        {
            Application.persistentDataPath = saveFolder;
        }
        // Reset drops the behaviours, coroutines and objects of any earlier scene and resets input
        // and time, so loading twice starts from nothing rather than on top of the old scene.
        Engine.Reset();
        var scene = new Scene();
        scene.Build();
        // Load comes only after Build, so every Awake and OnEnable sees a scene whose fields are
        // already wired.
        Engine.Load();
        return scene;
    }

    void Build()
    {
        probe = AddScript<Probe>("Probe");
        game = AddScript<Game>("Game");
        town = AddScript<Town>("Town");
        shopping = AddScript<Shopping>("Shopping");
        gear = AddScript<Gear>("Gear");
        loader = AddScript<Loader>("Loader");
        creator = AddScript<CharacterCreation>("Character creation");
        gameOver = AddScript<GameOver>("Game over");
        support = AddScript<Support>("Support");
        player = AddScript<Player>("Player");
        // These scripts are switched off while none is awake, so the switch sends no OnDisable.
        // Load skips their OnEnable, and Frame gives them neither Start nor Update until something
        // enables them.
        foreach (Behaviour script in new Behaviour[] { game, town, shopping, gear, creator, gameOver, player })
        {
            script.enabled = false;
        }
        // Every menu hangs under this canvas, and Terminal prints only the canvas's children and
        // the cave, so anything meant to be seen must be added below it.
        canvas = new GameObject("Canvas").transform;
        // The item panel is built once, before the menus, and handed to both Shopping and Gear; it
        // has no parent, so it is never printed itself.
        var itemPanelPrefab = BuildItemPanelPrefab();
        BuildLoader();
        BuildCreator();
        BuildTown();
        BuildShopping(itemPanelPrefab);
        BuildGear(itemPanelPrefab);
        BuildGame();
        BuildGameOver();
        BuildSupport();
    }

    void BuildLoader()
    {
        loader.menuBase = AddMenu("Main menu");
        // The main menu is the canvas's first child, so when it is shown it prints first and its
        // buttons take the first control numbers.
        loader.newButton = AddButton(loader.menuBase.transform, "New Game", loader.NewGame);
        loader.continueButton = AddButton(loader.menuBase.transform, "Continue", loader.ContinueGame);
        loader.loadingText = AddText(loader.menuBase.transform, "Loading...");
        loader.creator = creator;
        loader.game = game;
        loader.town = town;
    }

    void BuildCreator()
    {
        creator.menuBase = AddMenu("Create a diver");
        creator.nameField = Add("Name", creator.menuBase.transform).AddComponent<InputField>();
        // Terminal's type command sets the text and then invokes onValueChanged itself, which is
        // how this listener learns of a typed name.
        creator.nameField.onValueChanged.AddListener(text => creator.TryEnablingButton());
        creator.genderSlider = Add("Gender", creator.menuBase.transform).AddComponent<Slider>();
        creator.startButton = AddButton(creator.menuBase.transform, "Start", creator.StartGame);
        creator.genderAnimations = new string[] { "Male", "Female" };
        creator.game = game;
        creator.town = town;
    }

    void BuildTown()
    {
        town.menuBase = AddMenu("Lodge");
        town.resultText = AddText(town.menuBase.transform, string.Empty);
        AddButton(town.menuBase.transform, "Shop", town.Shop);
        AddButton(town.menuBase.transform, "Change Gear", town.ChangeGear);
        AddButton(town.menuBase.transform, "Dive", town.Dive);
        AddButton(town.menuBase.transform, "Sleep", town.Sleep);
        town.game = game;
        town.shopping = shopping;
        town.gear = gear;
    }

    void BuildShopping(GameObject itemPanelPrefab)
    {
        shopping.menuBase = AddMenu("Shop");
        shopping.cashLabel = AddText(shopping.menuBase.transform, string.Empty);
        shopping.panelBase = Add("Items", shopping.menuBase.transform).transform;
        AddButton(shopping.menuBase.transform, "Return to Lodge", shopping.ReturnToLodge);
        shopping.itemPanelPrefab = itemPanelPrefab;
        shopping.game = game;
        shopping.town = town;
    }

    void BuildGear(GameObject itemPanelPrefab)
    {
        gear.gearMenuBase = AddMenu("Gear");
        var page = gear.gearMenuBase.transform;
        gear.gearCashLabel = AddText(page, string.Empty);
        var harness = Add("Harness", page).transform;
        gear.harnessLabel = AddText(harness, string.Empty);
        gear.harnessButton = AddButton(harness, "Change Harness", gear.OnChangeHarness);
        var regulator = Add("Regulator", page).transform;
        gear.regulatorLabel = AddText(regulator, string.Empty);
        gear.regulatorButton = AddButton(regulator, "Change Regulator", gear.OnChangeRegulator);
        gear.tankLabels = new Text[8];
        gear.psiLabels = new Text[8];
        gear.tankButtons = new Button[8];
        gear.fillButtons = new Button[8];
        for (int i = 0; i < 8; i += 1)
        {
            // The lambdas below capture this copy; capturing the loop variable instead would give
            // every button index 8, the value i holds when the loop ends.
            int index = i;
            // A tank's children are two childless texts and two buttons, so Terminal prints the
            // slot as one row, leaving out empty texts, for example '[5] Change Tank | [6] Fill'.
            var tank = Add("Tank " + (i + 1), page).transform;
            gear.tankLabels [i] = AddText(tank, string.Empty);
            gear.psiLabels [i] = AddText(tank, string.Empty);
            gear.tankButtons [i] = AddButton(tank, "Change Tank", () => gear.OnChangeTank(index));
            gear.fillButtons [i] = AddButton(tank, "Fill", () => gear.OnFillTank(index));
        }
        gear.dRingLabels = new Text[8];
        gear.dRingButtons = new Button[8];
        for (int i = 0; i < 8; i += 1)
        {
            int index = i;
            var dRing = Add("D-ring " + (i + 1), page).transform;
            gear.dRingLabels [i] = AddText(dRing, string.Empty);
            gear.dRingButtons [i] = AddButton(dRing, "Change Accessory", () => gear.OnChangeAccessory(index));
        }
        AddButton(page, "Return to Lodge", gear.ReturnToLodge);

        gear.selectionMenuBase = AddMenu("Selection");
        gear.selectionCashLabel = AddText(gear.selectionMenuBase.transform, string.Empty);
        gear.panelBase = Add("Choices", gear.selectionMenuBase.transform).transform;
        AddButton(gear.selectionMenuBase.transform, "Cancel", gear.OnCancelSelection);
        gear.itemPanelPrefab = itemPanelPrefab;
        gear.game = game;
        gear.town = town;
    }

    void BuildGame()
    {
        game.gameOver = gameOver;
        game.town = town;
        game.support = support;
        game.player = player;
        game.hudBase = AddMenu("Gauges");
        // The HUD holds only childless texts, so Terminal prints all eight gauges as one row
        // joined by ' | ', without the empty ones.
        game.gauges = new Text[8];
        for (int i = 0; i < game.gauges.Length; i += 1)
        {
            game.gauges [i] = AddText(game.hudBase.transform, string.Empty);
        }
        game.playerSwimSpeed = 2f;

        player.sr = player.gameObject.AddComponent<SpriteRenderer>();
        player.gameObject.AddComponent<Animator>();
        player.lightSource = Add("Light source", player.transform);
        game.playerLight = player.lightSource.AddComponent<Light>();

        var bubbles = new GameObject("Bubbles");
        bubbles.AddComponent<Renderer>();
        game.playerBubbles = bubbles.AddComponent<ParticleSystem>();
        game.feedbackSprite = new GameObject("Feedback").AddComponent<SpriteRenderer>();
        game.feedbackSprite.enabled = false;

        game.spritePrefab = new GameObject("Cube");
        game.spritePrefab.AddComponent<SpriteRenderer>().enabled = false;
        game.linePrefab = new GameObject("Line");
        var line = game.linePrefab.AddComponent<SpriteRenderer>();
        // PrintCave tells lines apart from relics by comparing with this very sprite object, and
        // prints them as '~'.
        line.sprite = new Sprite { name = "Line" };
        line.enabled = false;
        // Terminal gives a sprite from either set the same index, so narcosis changes no character
        // of the cave printout.
        game.normalSprites = Placeholders("Normal");
        game.narcosisSprites = Placeholders("Narcosis");

        game.ambientAudio = game.gameObject.AddComponent<AudioSource>();
        game.breathAudio = game.gameObject.AddComponent<AudioSource>();
        game.inhalations = new AudioClip[] { new AudioClip { name = "Inhalation" } };
        game.exhalations = new AudioClip[] { new AudioClip { name = "Exhalation" } };
    }

    void BuildGameOver()
    {
        gameOver.menuBase = AddMenu("Game over");
        gameOver.nameField = AddText(gameOver.menuBase.transform, string.Empty);
        gameOver.restartButton = AddButton(gameOver.menuBase.transform, "Restart", gameOver.Restart);
        gameOver.loader = loader;
        gameOver.player = player;
    }

    void BuildSupport()
    {
        // The kanji chart is art that the repository doesn't hold: a blank placeholder picture.
        support.kanjiBase = AddMenu("Kanji help");
        // With the menu active, Terminal prints this as '(picture: Kanji help)', since the object
        // has no children and only a sprite renderer to show.
        support.kanjiBase.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "Kanji help" };
        support.commandBase = AddMenu("Commands");
        support.commandContentBase = Add("Command list", support.commandBase.transform).transform;
        // The help line sits straight under the canvas rather than in a menu, so it prints on
        // every screen while its object is active and its text enabled and not empty.
        support.helpText = AddText(canvas, "Hold F1 for kanji help, F2 for the commands.");
        var panel = new GameObject("Command panel").AddComponent<CommandPanel>();
        panel.command = AddText(panel.transform, string.Empty);
        panel.input = AddText(panel.transform, string.Empty);
        support.displayPrefab = panel.gameObject;
    }

    GameObject BuildItemPanelPrefab()
    {
        var panel = new GameObject("Item panel").AddComponent<ItemPanel>();
        panel.nameLabel = AddText(panel.transform, string.Empty);
        panel.descriptionLabel = AddText(panel.transform, string.Empty);
        panel.priceLabel = AddText(panel.transform, string.Empty);
        panel.buyButton = AddButton(panel.transform, "Buy", null);
        // The label is the button's first child, created by AddButton; reading it by index depends
        // on AddButton adding nothing before it.
        panel.buyLabel = panel.buyButton.transform.GetChild(0).GetComponent<Text>();
        panel.sellButton = AddButton(panel.transform, "Sell", null);
        panel.sellLabel = panel.sellButton.transform.GetChild(0).GetComponent<Text>();
        return panel.gameObject;
    }

    static T AddScript<T>(string name) where T : MonoBehaviour, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    // A menu's base starts inactive, as every one of them does in the scene.
    GameObject AddMenu(string name)
    {
        var menu = Add(name, canvas);
        menu.SetActive(false);
        return menu;
    }

    static GameObject Add(string name, Transform parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent, false);
        return gameObject;
    }

    static Text AddText(Transform parent, string text)
    {
        // Each text gets an object of its own with no children, which is what lets Terminal print
        // a parent made only of texts as one row.
        var label = Add("Text", parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    // A button with its label as its one child.
    static Button AddButton(Transform parent, string label, Action onClick)
    {
        var button = Add(label, parent).AddComponent<Button>();
        // The label is added before any listener, as the button's child at index 0, where Terminal
        // and the item panel read it.
        AddText(button.transform, label);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    // The game uses sprite indexes 0 to 39; the art is not in the repository.
    static Sprite[] Placeholders(string kind)
    {
        var sprites = new Sprite[40];
        for (int i = 0; i < sprites.Length; i += 1)
        {
            sprites [i] = new Sprite { name = kind + " " + i };
        }
        return sprites;
    }
}
