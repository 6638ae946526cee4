/*
 * Builds the player prefab and the tab-button prefab in code. Register loads the input actions
 * once and hands both builders to Engine. BuildPlayer puts every controller on one root and links
 * them to each other and to the HUD, mostly by field name. It then builds a screen-pixel HUD of
 * panels, most of them hidden. The helpers place each UI object at absolute coordinates, so a
 * child given its parent's coordinates overlays it.
 */
using System;
using System.IO;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// The player prefab (NetworkManager.PlayerPrefab): the player's camera, controllers and sounds, and its HUD canvas.
// Also the tab button prefab that the HUD adds for each production or infantry building.
public static class PlayerPrefab
{
    const int TerrainLayer = 6;

    // The input actions asset, one for the run, which every player object refers to as a prefab's asset does.
    static InputActionAsset controls;

    public static void Register()
    {
        // File.ReadAllText throws if Controls.inputactions is missing from
        // AppContext.BaseDirectory, and because it runs before either RegisterPrefab call, a
        // failure leaves neither prefab registered.
        controls = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));
        Engine.RegisterPrefab("Player", BuildPlayer);
        Engine.RegisterPrefab("UI/Tab Button", BuildTabButton);
    }

    static GameObject BuildPlayer()
    {
        var root = new GameObject("Player");
        // The mask is 1 << 6 = 64, and the camera and the selection controller share it.
        LayerMask terrainMask = 1 << TerrainLayer;

        root.AddComponent<NetworkObject>();
        var player = root.AddComponent<Player>();
        var playerCamera = root.AddComponent<PlayerCamera>();
        var selection = root.AddComponent<PlayerSelectionController>();
        root.AddComponent<PlayerBuildingController>();
        var input = root.AddComponent<PlayerInputController>();
        var formations = root.AddComponent<FormationsController>();
        var sound = root.AddComponent<PlayerSoundController>();
        var productionTab = root.AddComponent<UI_ProductionTab>();
        var hud = root.AddComponent<UI_PlayerHUD>();

        var cameraObject = new GameObject("Camera");
        cameraObject.transform.SetParent(root.transform, false);
        playerCamera.playerCamera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<AudioListener>();
        Wire.Set(cameraObject.AddComponent<Screenshot>(), "camera", playerCamera.playerCamera);
        Wire.Set(playerCamera, "terrainMask", terrainMask);

        // Selection and input each get the other, as do selection and formations, so these
        // references run both ways.
        Wire.Set(selection, "formations", formations);
        Wire.Set(selection, "inputController", input);
        Wire.Set(selection, "terrainMask", terrainMask);

        Wire.Set(input, "input", controls);
        Wire.Set(input, "selectionController", selection);
        Wire.Set(input, "productionTab", productionTab);
        Wire.Set(input, "playerCamera", playerCamera);

        Wire.Set(formations, "controller", selection);

        Wire.Set(sound, "source", root.AddComponent<AudioSource>());
        // Each clip is made by Clip: one sample, one channel at 44100 Hz, under the name given.
        Wire.Set(sound, "alliesBuilding", Clip("Allies Building"));
        Wire.Set(sound, "alliesConstructionCompleted", Clip("Allies Construction Completed"));
        Wire.Set(sound, "alliesCanceled", Clip("Allies Canceled"));
        Wire.Set(sound, "alliesOnHold", Clip("Allies On Hold"));
        Wire.Set(sound, "alliesTraining", Clip("Allies Training"));

        // The HUD canvas, in screen pixels: a side bar on the right of the screen.
        var canvas = new GameObject("HUD", typeof(RectTransform), typeof(Canvas));
        canvas.transform.SetParent(root.transform, false);
        // The player gets the canvas by field name and productionTab directly; the HUD gets the
        // same productionTab further down.
        Wire.Set(player, "playerHud", canvas);
        player.productionTab = productionTab;

        // The panel spans x 1560 to 1900 and y 40 to 1040; the mini map, 300 tall at y = 890,
        // spans 740 to 1040, flush with the panel's top.
        var mainPanel = Rect("Main Panel", canvas.transform, 1730, 540, 340, 1000);
        var miniMap = Rect("Mini Map", mainPanel, 1730, 890, 320, 300).gameObject;
        Wire.Set(hud, "miniMap", miniMap.AddComponent<RawImage>());
        miniMap.AddComponent<ClickHandlerTest>();
        // Three arrays are paired by index, and field names are built by suffix: i = 2 sets
        // "infantryB" and "infantryI". A new category needs an entry in all three.
        string[] categories = { "Production", "Defense", "Infantry", "Vehicles", "Air", "Naval" };
        string[] categoryFields = { "production", "defense", "infantry", "vehicle", "air", "naval" };
        UnityAction[] categoryActions = { hud.ProductionTab, hud.DefenseTab, hud.InfantryTab, hud.VehiclesTab, hud.AirTab, hud.NavalTab };
        for (int i = 0; i < categories.Length; i++)
        {
            // Buttons step 56 from x = 1590, so i = 5 puts Naval at 1870; at 50 wide each leaves 6
            // pixels to the next, and all fit within the panel's 1560 to 1900.
            var button = Button(categories[i] + " Button", mainPanel, 1590 + i * 56, 700, 50, 50, categoryActions[i]);
            Wire.Set(hud, categoryFields[i] + "B", button);
            Wire.Set(hud, categoryFields[i] + "I", button.GetComponent<Image>());
            // The category is matched by its display name, so renaming the string drops the
            // disabling.
            if (categories[i] == "Defense")
            {
                // No building enables the defense category, and the HUD never updates it.
                button.interactable = false;
                button.GetComponent<Image>().color = Pointers.disabledUIColor;
            }
        }
        string[] formationNames = { "Line", "Circle", "Triangle", "Cone", "Rectangle" };
        UnityAction[] formationActions = { hud.LineFormationB, hud.CircleFormationB, hud.TriangleFormationB, hud.ConeFormationB, hud.RectangleFormationB };
        for (int i = 0; i < formationNames.Length; i++)
        {
            // Buttons step 68 from x = 1594 and are 58 wide, which puts Rectangle at 1866 with 10
            // pixels between buttons; the label is added as a child because this Button adds none.
            var button = Button(formationNames[i] + " Formation Button", mainPanel, 1594 + i * 68, 330, 58, 40, formationActions[i]);
            Text("Text", button.transform, 1594 + i * 68, 330, 58, 40).text = formationNames[i];
        }
        mainPanel.gameObject.SetActive(false);

        // The layout group sets its children's positions itself, in a row, overriding the
        // positions they were created with.
        var secondaryPanel = Rect("Secondary Panel", canvas.transform, 1730, 640, 330, 40);
        secondaryPanel.gameObject.AddComponent<HorizontalLayoutGroup>();

        var selectedPanel = Rect("Selected Object Panel", canvas.transform, 1730, 190, 330, 120);
        Wire.Set(hud, "selectedName", Text("Selected Name", selectedPanel, 1730, 230, 330, 30));
        Wire.Set(hud, "selectedAbilityImage", Image("Ability Image", selectedPanel, 1730, 170, 60, 60));
        selectedPanel.gameObject.SetActive(false);

        var alliesProduction = Rect("Allies Production", canvas.transform, 1730, 480, 330, 120);
        var productionPanel = alliesProduction.gameObject.AddComponent<UI_AlliesProductionTab>();
        string[] productionItems = { "Power Plant", "Barracks", "Refinery" };
        string[] productionImages = { "alliesPowerplantImage", "alliesBarracksImage", "alliesRefineryImage" };
        string[] productionTimers = { "alliesPowerPlantTimer", "alliesBarracksTimer", "alliesRefineryTimer" };
        for (int i = 0; i < productionItems.Length; i++)
        {
            // Images step 110 from x = 1620, giving 1620, 1730 and 1840, each 100 wide with 10
            // between; each timer is a same-size child drawn over its image.
            var image = Image("Allies " + productionItems[i] + " Image", alliesProduction, 1620 + i * 110, 480, 100, 100);
            // The strings must match the target field names exactly, casing included.
            Wire.Set(productionPanel, productionImages[i], image);
            Wire.Set(productionPanel, productionTimers[i], Image("Allies " + productionItems[i] + " Timer", image.transform, 1620 + i * 110, 480, 100, 100));
        }
        alliesProduction.gameObject.SetActive(false);

        // This panel has the same rect as the production panel, so the two occupy one place; both
        // start hidden.
        var alliesInfantry = Rect("Allies Infantry", canvas.transform, 1730, 480, 330, 120);
        var infantryPanel = alliesInfantry.gameObject.AddComponent<UI_AlliesInfantryTab>();
        var peacekeeper = Image("Allies Peacekeeper Image", alliesInfantry, 1620, 480, 100, 100);
        Wire.Set(infantryPanel, "alliesPeacekeeperImage", peacekeeper);
        // The count text, 30 tall at y = 545, spans 530 to 560, so it sits right on the image's
        // top edge at 480 + 50 = 530.
        Wire.Set(infantryPanel, "alliesPeacekeeperText", Text("Allies Peacekeeper Count", alliesInfantry, 1620, 545, 100, 30));
        Wire.Set(infantryPanel, "alliesPeacekeeperTimer", Image("Allies Peacekeeper Timer", peacekeeper.transform, 1620, 480, 100, 100));
        alliesInfantry.gameObject.SetActive(false);

        // productionTab gets each panel twice: its GameObject by field name and its tab component
        // directly.
        Wire.Set(productionTab, "alliesProduction", alliesProduction.gameObject);
        Wire.Set(productionTab, "alliesInfantry", alliesInfantry.gameObject);
        productionTab.alliesProductionTab = productionPanel;
        productionTab.alliesInfantryTab = infantryPanel;

        // Both tooltips and the formation information share the spot at 960, 460, and all three
        // start hidden.
        var attackMove = Text("Attack Move Tooltip", canvas.transform, 960, 460, 200, 30);
        attackMove.text = "Attack Move";
        attackMove.gameObject.SetActive(false);
        var attack = Text("Attack Tooltip", canvas.transform, 960, 460, 200, 30);
        attack.text = "Attack";
        attack.gameObject.SetActive(false);

        var formationInformation = Rect("Formation Information", canvas.transform, 960, 460, 200, 60);
        // The spacing and column lines at y = 475 and 445 split the 60-pixel box, 430 to 490, into
        // two 30-pixel rows.
        Wire.Set(hud, "unitSpacing", Text("Spacing Text", formationInformation, 960, 475, 200, 30));
        Wire.Set(hud, "column", Text("Column Text", formationInformation, 960, 445, 200, 30));
        formationInformation.gameObject.SetActive(false);

        // The box starts at zero size at the screen centre and hidden; the cast holds because Rect
        // gave it a RectTransform.
        var selectionBox = Image("Selection Box", canvas.transform, 960, 540, 0, 0);
        selectionBox.gameObject.SetActive(false);
        Wire.Set(selection, "selectionBox", (RectTransform)selectionBox.transform);

        Wire.Set(hud, "disabledColor", Pointers.disabledUIColor);
        Wire.Set(hud, "normalColor", Pointers.enabledUIColor);
        Wire.Set(hud, "mainPanel", mainPanel.gameObject);
        Wire.Set(hud, "secondaryPanel", secondaryPanel.gameObject);
        Wire.Set(hud, "selectedObjectPanel", selectedPanel.gameObject);
        // This loads the prefab that Register registered as "UI/Tab Button".
        Wire.Set(hud, "tabPrefab", Resources.Load("UI/Tab Button") as GameObject);
        hud.productionTab = productionTab;
        Wire.Set(hud, "formations", formations);
        Wire.Set(hud, "inputController", input);
        Wire.Set(hud, "attackMoveTooltip", attackMove.gameObject);
        hud.attackTooltip = attack.gameObject;
        hud.formationInformation = formationInformation.gameObject;
        return root;
    }

    static GameObject BuildTabButton()
    {
        // The button is 40 by 30 at world 0,0 with no parent, an empty text child and no listener.
        var button = Button("Tab Button", null, 0, 0, 40, 30, null);
        Text("Text", button.transform, 0, 0, 40, 30);
        return button.gameObject;
    }

    static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 1, 1, 44100, false);
    }

    static RectTransform Rect(string name, Transform parent, float x, float y, float width, float height)
    {
        // Adding a RectTransform to a plain GameObject replaces its Transform, so the returned
        // rect is the object's own transform.
        var rect = new GameObject(name).AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        // This is set after SetParent(parent, false), so x and y stay world coordinates whatever
        // the parent.
        rect.position = new Vector3(x, y, 0);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    static Image Image(string name, Transform parent, float x, float y, float width, float height)
    {
        return Rect(name, parent, x, y, width, height).gameObject.AddComponent<Image>();
    }

    static TextMeshProUGUI Text(string name, Transform parent, float x, float y, float width, float height)
    {
        return Rect(name, parent, x, y, width, height).gameObject.AddComponent<TextMeshProUGUI>();
    }

    static Button Button(string name, Transform parent, float x, float y, float width, float height, UnityAction action)
    {
        // Unlike the menu's Button, this one takes any size and adds no label.
        var button = Image(name, parent, x, y, width, height).gameObject.AddComponent<Button>();
        if (action != null) button.onClick.AddListener(action);
        return button;
    }
}
