/*
 * Builds each scene in code: Register maps scene names to builder methods for SceneManager, and
 * each builder creates the objects, wires the scripts' fields and replaces the host's named
 * buttons. Objects meant only for copying go under an inactive Prefabs object, so they stay idle
 * while copies made with Instantiate, which copies each object's own active flag, can run under
 * another parent. Private script fields are filled by reflection, and the menu's start button
 * loads the game scene.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The engine's scenes, built in code: the objects, prefabs and inspector values that the scripts read.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Left null unless the host got a second argument; PhoneMenu then keeps the NetworkScan's own
    /// address.
    /// </summary>
    public static string discoveryAddress;

    public static void Register()
    {
        SceneManager.builders["menu_scene"] = Menu;
        SceneManager.builders["game"] = Game;
        SceneManager.builders["main_menu"] = PhoneMenu;
        // The controller scene gets an empty builder, so loading it creates nothing here.
        SceneManager.builders["controller"] = () => { };
    }

    private static GameObject Make(string name, float x = 0, float y = 0, GameObject parent = null)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y);
        // Position is set before parenting and the stub transform keeps it as given, so x and y
        // stay world coordinates for children too.
        go.transform.parent = parent == null ? null : parent.transform;
        return go;
    }

    private static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    private static BoxCollider2D Box(GameObject go, float width, float height, bool trigger)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    // Inspector values that the scripts keep private.
    private static void Set(object target, string field, object value)
    {
        // Finds non-public fields of the target's runtime type but not private ones declared in a
        // base class; a wrong name makes GetField return null and the call throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static Animator PanelAnimator(GameObject go)
    {
        var animator = go.AddComponent<Animator>();
        animator.transitions["exiting"] = "ExitFromBottom";
        animator.transitions["ExitFromBottom"] = "Ended";
        return animator;
    }

    private static void Menu()
    {
        GameObject prefabs = Inactive(Make("Prefabs"));
        GameObject lobby = Make("NetworkLobby", parent: prefabs);
        lobby.AddComponent<NetworkLobby>();
        Make("NetworkSpawner").AddComponent<NetworkSpawner>().networkPrefab = lobby.transform;

        GameObject title = Make("Title", 0, 3);
        title.AddComponent<Text>().text = "Link";
        GameObject play = Make("Play");
        play.AddComponent<Text>().text = "Play";

        GameObject panelObject = Make("NetworkPanel");
        var panel = panelObject.AddComponent<UINetworkPanel>();
        panel.animator = PanelAnimator(panelObject);
        panel.usingPhoneDescription = Inactive(Make("PhoneDescription", 0, 2, panelObject));
        panel.usingPhoneDescription.AddComponent<Text>().text = "Connect your phones to this network";
        panel.textPlayersReady = Inactive(Make("PlayersReady", 0, 1, panelObject)).AddComponent<TextMeshPro>();
        panel.objectsToHide = new[] { title, play };
        panel.startButton = Make("Start", 0, -3, panelObject);
        panel.startButton.AddComponent<Text>().text = "Start";

        Host.buttons.Clear();
        // Button names are the words of the click command: "click phones" calls the toggle with
        // true, "click keyboard" with false.
        Host.buttons["play"] = panel.OnShow;
        Host.buttons["phones"] = () => panel.OnToggleValueChanged(true);
        Host.buttons["keyboard"] = () => panel.OnToggleValueChanged(false);
        Host.buttons["back"] = panel.OnBackClicked;
        Host.buttons["start"] = () =>
        {
            // Start does nothing while the Start object or any of its parents is inactive, the way
            // a hidden button can't be pressed.
            if (!panel.startButton.activeInHierarchy) return;
            panel.OnSignalStartPressed();
            // After signalling start the game scene is loaded, and its builder replaces these
            // buttons with its own.
            SceneManager.LoadScene("game");
        };
    }

    /// <summary>
    /// Each bonus prefab is a 0.6 by 0.6 trigger tagged bonus with duration 6, showing a covered
    /// sprite named ? and holding a revealed sprite named after the bonus; Show prints "sprite ?"
    /// while the renderer keeps the covered one.
    /// </summary>
    private static Transform BonusPrefab<T>(GameObject prefabs, string name) where T : Bonus, new()
    {
        GameObject go = Make(name, parent: prefabs);
        go.tag = "bonus";
        Box(go, 0.6f, 0.6f, true);
        T bonus = go.AddComponent<T>();
        bonus.coveredSprite = new Sprite { name = "?" };
        bonus.revealedSprite = new Sprite { name = name };
        bonus.bonusDuration = 6;
        go.AddComponent<SpriteRenderer>().sprite = bonus.coveredSprite;
        return go.transform;
    }

    private static void Game()
    {
        GameObject prefabs = Inactive(Make("Prefabs"));
        GameObject player = Make("Player", parent: prefabs);
        player.tag = "player";
        player.AddComponent<Rigidbody2D>();
        Box(player, 1, 1, false);
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<Player>().speed = 3;

        GameObject linkObject = Make("Link", parent: prefabs);
        Link link = linkObject.AddComponent<Link>();
        link.linkReachEndTime = 0.5f;
        link.maxLinkLengthBeforeBreak = 8;
        link.transmissionTime = 4;
        link.linkFadeCompleteDistanceEqual = 0.2f;
        link.fadeOutTime = 0.5f;
        // GradientAlphaKey takes alpha then time, so the line is fully opaque from start to end.
        var gradient = new Gradient { alphaKeys = new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) } };
        linkObject.AddComponent<LineRenderer>().colorGradient = gradient;

        var speed = BonusPrefab<SpeedDiversifier>(prefabs, "Speed");
        speed.GetComponent<SpeedDiversifier>().multiplier = 2;
        var weight = BonusPrefab<WeightDiversifier>(prefabs, "Weight");
        weight.GetComponent<WeightDiversifier>().multiplier = 2;
        var bonuses = new List<Transform> { speed, weight, BonusPrefab<StopMovementDiversifier>(prefabs, "Stop"), BonusPrefab<ImmunityBonus>(prefabs, "Immunity") };

        // The arena: borders outside -9..9 x -6..6, a wall in the middle.
        float[,] borders = { { -9.5f, 0, 1, 13 }, { 9.5f, 0, 1, 13 }, { 0, 6.5f, 20, 1 }, { 0, -6.5f, 20, 1 } };
        // Each row is x, y, width, height: the first is a 1 by 13 box at x -9.5, spanning x -10 to
        // -9 and y -6.5 to 6.5, and the third a 20 by 1 box spanning y 6 to 7.
        for (int i = 0; i < 4; i++)
        {
            GameObject border = Make("Border", borders[i, 0], borders[i, 1]);
            border.tag = "border";
            Box(border, borders[i, 2], borders[i, 3], true);
        }
        GameObject wall = Make("Wall", 0, -1);
        wall.tag = "wall";
        // Layer 8 matches LayerMask.GetMask("Walls"), which gives 1 << 8 = 256.
        wall.layer = 8;
        // A solid 1 by 2 box centred at (0, -1), covering x -0.5 to 0.5 and y -2 to 0.
        Box(wall, 1, 2, false);

        GameObject handlerObject = Make("GameHandler");
        var handler = handlerObject.AddComponent<GameHandler>();
        handler.playerPrefab = player.transform;
        handler.linkPrefab = linkObject.transform;
        handler.playerContainer = Make("Players").transform;
        handler.spawnPositions = new[] { Make("Spawn1", 3, 2).transform, Make("Spawn2", -3, 2).transform, Make("Spawn3", 3, -4).transform, Make("Spawn4", -3, -4).transform };
        handler.playerSprites = new[] { new Sprite { name = "P1" }, new Sprite { name = "P2" }, new Sprite { name = "P3" }, new Sprite { name = "P4" } };
        float[] bonusX = { -6, 0, 6, -6, 0, 6 }, bonusY = { 4, 4, 4, -4, -4, -4 };
        // Six coordinates, three at y 4 and three at y -4; the loop needs maxBonusSpawnPosition to
        // be at most 6, or bonusX[i] throws, and writes into an array the handler must already
        // hold.
        for (int i = 0; i < GameHandler.maxBonusSpawnPosition; i++)
        {
            handler.bonusSpawnPoints[i] = Make("BonusSpawn" + (i + 1), bonusX[i], bonusY[i]).transform;
        }
        handler.maxActiveBonus = 2;
        handler.bonusSpawnTime = 2;

        var bonusManager = Make("BonusManager").AddComponent<BonusManager>();
        // BonusManager keeps these fields private, so they go in through Set: the four bonus
        // prefabs and a Bonuses parent object.
        Set(bonusManager, "bonusesList", bonuses);
        Set(bonusManager, "bonusesParent", Make("Bonuses").transform);

        var input = Make("InputManager").AddComponent<InputManager>();
        // Only P1 and P2 get keyboard keys: WASD with Space, the arrows with Return.
        input.playersMovementsCode = new List<InputManager.PlayerMovementInputCodes>
        {
            Keys(PlayerIdentifier.P1, KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D),
            Keys(PlayerIdentifier.P2, KeyCode.UpArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.RightArrow),
        };
        input.playersFireCode = new List<InputManager.PairKeyPlayer>
        {
            new InputManager.PairKeyPlayer { key = KeyCode.Space, player = PlayerIdentifier.P1 },
            new InputManager.PairKeyPlayer { key = KeyCode.Return, player = PlayerIdentifier.P2 },
        };

        var ui = Make("InGameUIManager").AddComponent<InGameUIManager>();
        ui.playerUIs = new UIPlayer[4];
        for (int i = 0; i < 4; i++)
        {
            // Even indices sit at x 8 and odd ones at -8, all at y 5: UI P1 at (8, 5), UI P2 at
            // (-8, 5), UI P3 at (8, 5).
            ui.playerUIs[i] = Inactive(Make("UI P" + (i + 1), i % 2 == 0 ? 8 : -8, 5)).AddComponent<UIPlayer>();
            ui.playerUIs[i].activeBonuses = new List<UIPlayer.PairContainerUI>();
            for (int j = 0; j < InGameUIManager.MAX_UI_BONUSES; j++)
            {
                GameObject container = Inactive(Make("Bonus" + (j + 1), 0, 0, ui.playerUIs[i].gameObject));
                var bonusContainer = container.AddComponent<UIBonusContainer>();
                bonusContainer.bonusImage = container.AddComponent<Image>();
                bonusContainer.timeText = container.AddComponent<Text>();
                // Each slot starts with its container paired to null.
                ui.playerUIs[i].activeBonuses.Add(new UIPlayer.PairContainerUI(bonusContainer, null));
            }
        }
        GameObject endPanel = Make("EndPanel");
        ui.gameEndedPanel = endPanel.AddComponent<UIGameEndedPanel>();
        ui.gameEndedPanel.tfWinnerPlayer = endPanel.AddComponent<TextMeshPro>();
        ui.gameEndedPanel.animator = PanelAnimator(endPanel);

        Host.buttons.Clear();
        // The game scene answers only back, wired to the end panel.
        Host.buttons["back"] = ui.gameEndedPanel.OnBackClicked;
    }

    /// <summary>
    /// Directions are unit vectors in the order up, left, down, right, one key each.
    /// </summary>
    private static InputManager.PlayerMovementInputCodes Keys(PlayerIdentifier player, KeyCode up, KeyCode left, KeyCode down, KeyCode right)
    {
        return new InputManager.PlayerMovementInputCodes
        {
            player = player,
            InputKeyCode = new List<InputManager.PairKeyValue>
            {
                new InputManager.PairKeyValue { key = up, direction = new Vector2(0, 1) },
                new InputManager.PairKeyValue { key = left, direction = new Vector2(-1, 0) },
                new InputManager.PairKeyValue { key = down, direction = new Vector2(0, -1) },
                new InputManager.PairKeyValue { key = right, direction = new Vector2(1, 0) },
            }
        };
    }

    private static void PhoneMenu()
    {
        var scan = Make("NetworkScan").AddComponent<NetworkScan>();
        scan.stateText = Make("State", 0, 1).AddComponent<Text>();
        scan.playerName = Make("Name").AddComponent<InputField>();
        if (discoveryAddress != null) scan.discoveryAddress = discoveryAddress;
        // The player name field becomes the target of the host's type command, and connect starts
        // DiscoverServerIP.
        Host.inputField = scan.playerName;
        Host.buttons.Clear();
        Host.buttons["connect"] = scan.DiscoverServerIP;
    }
}
