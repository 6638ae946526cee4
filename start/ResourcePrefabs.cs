using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

// The Resources prefabs that Rpcs and the controllers load by path: the allied buildings, the buildings
// under construction or transformation, the units, and the units' formation ghosts.
public static class ResourcePrefabs
{
    const int IgnoreLayer = 2;
    const int TerrainLayer = 6;
    const int BuildingLayer = 7;
    const int UnitLayer = 8;

    public static void Register()
    {
        Engine.RegisterPrefab("Buildings/Allies Construction Yard", ConstructionYard);
        Engine.RegisterPrefab("Buildings/Allies Barracks", Barracks);
        Engine.RegisterPrefab("Other/Allies Barracks Build", BarracksBuild);
        Engine.RegisterPrefab("Other/Allies MCV Transform", MCVTransform);
        Engine.RegisterPrefab("Units/Allies Peacekeeper", Peacekeeper);
        Engine.RegisterPrefab("Units/Allies MCV", MCV);
        Engine.RegisterPrefab("Ghosts/Allies Peacekeeper Ghost", () => Ghost("Allies Peacekeeper Ghost"));
        Engine.RegisterPrefab("Ghosts/Allies MCV Ghost", () => Ghost("Allies MCV Ghost"));
    }

    static GameObject ConstructionYard()
    {
        var yard = NewBuilding<AlliesConstructionYard>("Allies Construction Yard", BuildingType.Production, ProductionType.AlliesProduction, new Vector3(20, 10, 20));
        var root = yard.gameObject;
        yard.showAbility = true;
        yard.abilityImage = Icon("Pack Up Icon");

        var radius = root.AddComponent<BuildRadius>();
        radius.renderer = root.GetComponent<LineRenderer>();
        radius.radius = 60;
        Wire.Set(radius, "material", Mat("Build Radius Material"));

        // An MCV may deploy anywhere, so the yard needs no other yard's radius.
        Placement(root, true, 15, 10);

        Wire.Set(yard, "topLight", Child("Top Light", root.transform, new Vector3(0, 12, 0)).AddComponent<Light>());
        Wire.Set(yard, "light1", Child("Light 1", root.transform, new Vector3(-9, 6, 9)).AddComponent<Light>());
        Wire.Set(yard, "light2", Child("Light 2", root.transform, new Vector3(9, 6, 9)).AddComponent<Light>());

        // Four pieces of the roof; each has a loose copy that falls off as the yard's health drops.
        yard.piecesParent = Child("Pieces", root.transform, new Vector3(0, 10, 0));
        var damageModel = root.AddComponent<DamageModelTest>();
        Wire.Set(damageModel, "building", yard);
        for (int i = 0; i < 4; i++)
        {
            var position = new Vector3(i % 2 * 10 - 5, 0, i / 2 * 10 - 5);
            var piece = Mesh("Piece " + (i + 1), yard.piecesParent.transform, position);
            damageModel.originalMeshObjects.Add(piece);

            var loose = Mesh("Loose Piece " + (i + 1), yard.piecesParent.transform, position);
            loose.AddComponent<Rigidbody>().isKinematic = true;
            loose.SetActive(false);
            damageModel.meshObjects.Add(loose);
        }
        return root;
    }

    static GameObject Barracks()
    {
        var barracks = NewBuilding<AlliesBarracks>("Allies Barracks", BuildingType.Infantry, ProductionType.AlliesInfantry, new Vector3(16, 8, 16));
        Wire.Set(barracks, "unitSpawn", Child("Unit Spawn", barracks.transform, new Vector3(0, 0, 14)).transform);
        return barracks.gameObject;
    }

    // The barracks while it goes up: its build animation runs for 1 s, then an Allies Barracks replaces it.
    static GameObject BarracksBuild()
    {
        var build = NewOther<AlliesBarracksBuild>("Allies Barracks Build", "Build", "Build Backwards");
        var root = build.gameObject;
        root.layer = BuildingLayer;
        Box(root, new Vector3(16, 8, 16));
        Placement(root, false, 12, 8);
        return root;
    }

    // The MCV unpacking into a yard (forwards) or a yard packing into an MCV (backwards), 1 s each way.
    static GameObject MCVTransform()
    {
        return NewOther<AlliesMCVTransform>("Allies MCV Transform", "Deploy", "Pack Up").gameObject;
    }

    static GameObject Peacekeeper()
    {
        // The box holds the point 2 above the feet that AttackTick casts from, so a ray from inside it skips the shooter.
        var peacekeeper = NewUnit<AlliesPeacekeeper>("Allies Peacekeeper", new Vector3(1, 2.5f, 1), 10, "Ghosts/Allies Peacekeeper Ghost");
        // The model's pivot is at its feet, just above the ground, where SlopeRotation feels for the slope.
        var model = peacekeeper.GetComponentInChildren<SkinnedMeshRenderer>();
        model.transform.localPosition = new Vector3(0, 0.5f, 0);
        model.materials = new[] { Mat("Peacekeeper Material"), Mat("Outline Material") };
        Wire.Set(model.gameObject.AddComponent<SlopeRotation>(), "terrainMask", (LayerMask)(1 << TerrainLayer));

        var weaponImage = Icon("Weapon Icon");
        var shieldImage = Icon("Shield Icon");
        var shield = Mesh("Shield", model.transform, new Vector3(0, 1, 0.5f));
        shield.SetActive(false);
        var weapon = Mesh("Weapon", model.transform, new Vector3(0.4f, 1, 0.3f));
        Wire.Set(peacekeeper, "weaponImage", weaponImage);
        Wire.Set(peacekeeper, "shieldImage", shieldImage);
        Wire.Set(peacekeeper, "weapon", weapon);
        Wire.Set(peacekeeper, "shield", shield);
        Wire.Set(peacekeeper, "weaponRunSpeed", 10f);
        Wire.Set(peacekeeper, "shieldWalkSpeed", 5f);
        Wire.Set(peacekeeper, "weaponRun", "Weapon Run");
        Wire.Set(peacekeeper, "shieldWalk", "Shield Walk");
        Wire.Set(peacekeeper, "shieldSwitch", "Shield Switch");
        Wire.Set(peacekeeper, "shieldIdle", "Shield Idle");
        Wire.Set(peacekeeper, "weaponIdle", "Weapon Idle");

        peacekeeper.showAbility = true;
        peacekeeper.abilityImage = shieldImage;
        peacekeeper.idleAnimation = "Weapon Idle";
        peacekeeper.moveAnimation = "Weapon Run";
        peacekeeper.attackAnimation = "Weapon Fire";
        peacekeeper.deathAnimation = "Death";
        peacekeeper.unitCanAttack = true;
        peacekeeper.baseDamage = 10;
        peacekeeper.attackRadius = 25;
        peacekeeper.timeBetweenAttack = 1;
        peacekeeper.damageReduction = 2;
        peacekeeper.radiusMask = (1 << BuildingLayer) | (1 << UnitLayer);
        Wire.Set(peacekeeper, "weaponFire", Clip("Peacekeeper Fire"));
        Wire.Set(peacekeeper, "weaponReload", Clip("Peacekeeper Reload"));
        return peacekeeper.gameObject;
    }

    static GameObject MCV()
    {
        var mcv = NewUnit<AlliesMCV>("Allies MCV", new Vector3(6, 4, 10), 8, "Ghosts/Allies MCV Ghost");
        var treads = Child("Treads", mcv.transform, Vector3.zero).AddComponent<SkinnedMeshRenderer>();
        treads.material = Mat("Treads Material");
        Wire.Set(mcv, "treadsRenderer", treads);
        Wire.Set(mcv, "transformPrefab", "Allies MCV Transform");
        Wire.Set(mcv, "buildingPrefab", "Allies Construction Yard");
        mcv.useAnimations = false;
        mcv.showAbility = true;
        mcv.abilityImage = Icon("Deploy Icon");
        return mcv.gameObject;
    }

    // A unit's see-through copy that shows where it will stand in a formation.
    static GameObject Ghost(string name)
    {
        var ghost = new GameObject(name);
        ghost.layer = IgnoreLayer;
        ghost.AddComponent<SkinnedMeshRenderer>().material = Mat("Ghost Material");
        return ghost;
    }

    // The parts that every building has: a box collider on the building layer, a model, an Animator that
    // Rpcs enables once spawned, the mini-map icon, the health bar and two smoke effects for production.
    static T NewBuilding<T>(string name, BuildingType type, ProductionType production, Vector3 size) where T : Building
    {
        var root = new GameObject(name);
        root.layer = BuildingLayer;
        root.AddComponent<NetworkObject>();
        var building = root.AddComponent<T>();
        building.buildingName = name;
        building.buildingType = type;
        building.productionType = production;
        Box(root, size);
        root.AddComponent<Animator>().enabled = false;
        Model(root.transform);
        building.miniMapObject = MiniMap(root.transform);
        building.healthUIObject = HealthBar(root.transform, size.y + 4, null, building);
        Wire.Set(building, "smokeEffects", new List<ParticleSystem>
        {
            Child("Smoke 1", root.transform, new Vector3(-size.x / 4, size.y, 0)).AddComponent<ParticleSystem>(),
            Child("Smoke 2", root.transform, new Vector3(size.x / 4, size.y, 0)).AddComponent<ParticleSystem>()
        });
        return building;
    }

    // A building that plays one animation forwards or backwards, then Update replaces it.
    static T NewOther<T>(string name, string defaultAnimation, string backwardsAnimation) where T : OtherBuilding
    {
        var root = new GameObject(name);
        root.AddComponent<NetworkObject>();
        var other = root.AddComponent<T>();
        other.animator = root.AddComponent<Animator>();
        other.animator.enabled = false;
        other.defaultAnimation = defaultAnimation;
        other.backwardsAnimation = backwardsAnimation;
        Model(root.transform);
        other.miniMapObject = MiniMap(root.transform);
        return other;
    }

    // The parts that every unit has: a collider on the unit layer, a NavMeshAgent, an Animator, a local and a
    // global AudioSource (the first one plays the spawn sound), a model, the mini-map icon, the health bar
    // and the formation ghost.
    static T NewUnit<T>(string name, Vector3 size, float speed, string ghostPath) where T : Unit
    {
        var root = new GameObject(name);
        root.layer = UnitLayer;
        root.AddComponent<NetworkObject>();
        var unit = root.AddComponent<T>();
        unit.unitName = name;
        Box(root, size);
        unit.agent = root.AddComponent<NavMeshAgent>();
        unit.agent.speed = speed;
        unit.animator = root.AddComponent<Animator>();
        unit.animator.enabled = false;
        unit.localSource = root.AddComponent<AudioSource>();
        unit.globalSource = root.AddComponent<AudioSource>();
        Model(root.transform);
        unit.miniMapObject = MiniMap(root.transform);
        unit.healthUIObject = HealthBar(root.transform, size.y + 2, unit, null);
        unit.ghostPrefab = Resources.Load(ghostPath) as GameObject;
        unit.created = Clip(name + " Created");
        return unit;
    }

    // Where PlacementCheck looks for even ground: four corners above the ground, and what it may overlap.
    static void Placement(GameObject root, bool bypassBuildRadius, float placementRadius, float halfWidth)
    {
        var check = root.AddComponent<PlacementCheck>();
        Wire.Set(check, "terrainLayer", (LayerMask)(1 << TerrainLayer));
        Wire.Set(check, "buildingLayer", (LayerMask)(1 << BuildingLayer));
        Wire.Set(check, "bypassBuildRadius", bypassBuildRadius);
        Wire.Set(check, "placementRadius", placementRadius);
        var points = new List<Transform>();
        for (int i = 0; i < 4; i++)
            points.Add(Child("Point " + (i + 1), root.transform, new Vector3(i % 2 == 0 ? -halfWidth : halfWidth, 5, i < 2 ? -halfWidth : halfWidth)).transform);
        Wire.Set(check, "points", points);
        check.excludeFromCheck.Add(root);
    }

    static void Box(GameObject root, Vector3 size)
    {
        var box = root.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0, size.y / 2, 0);
    }

    static void Model(Transform parent)
    {
        Child(parent.name + " Model", parent, Vector3.zero).AddComponent<SkinnedMeshRenderer>().material = Mat(parent.name + " Material");
    }

    static GameObject MiniMap(Transform parent)
    {
        var icon = Mesh("Mini Map Icon", parent, new Vector3(0, 50, 0));
        icon.layer = IgnoreLayer;
        icon.SetActive(false);
        return icon;
    }

    // World UI above the object, hidden until it is selected or hovered: green, then yellow, then red.
    static GameObject HealthBar(Transform parent, float height, Unit unit, Building building)
    {
        var bar = Child("Health Bar", parent, new Vector3(0, height, 0));
        var healthBar = bar.AddComponent<UI_HealthBar>();
        Wire.Set(healthBar, "unit", unit);
        Wire.Set(healthBar, "building", building);
        Wire.Set(healthBar, "progressBar", Child("Health", bar.transform, Vector3.zero).AddComponent<Image>());
        Wire.Set(healthBar, "colorRanges", new[]
        {
            new ColorRange { min = 0.5f, max = 1f, color = Color.green },
            new ColorRange { min = 0.25f, max = 0.5f, color = Color.yellow },
            new ColorRange { min = 0f, max = 0.25f, color = Color.red }
        });
        bar.SetActive(false);
        return bar;
    }

    static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    // A child with a MeshRenderer and a material of its own name.
    static GameObject Mesh(string name, Transform parent, Vector3 localPosition)
    {
        var mesh = Child(name, parent, localPosition);
        mesh.AddComponent<MeshRenderer>().material = Mat(name + " Material");
        return mesh;
    }

    static Material Mat(string name)
    {
        return new Material(Shader.Find("HDRP/Lit")) { name = name };
    }

    static Sprite Icon(string name)
    {
        var sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGB24, false), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 1, 1, 44100, false);
    }
}
