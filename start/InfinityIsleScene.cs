using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.HighDefinition;

// The scene "Infinity Isle (2)": the island's flat terrain, eight spawn points high above it, the game's managers
// and the scenery. It has no NetworkManager: the Main Menu's carries over.
public static class InfinityIsleScene
{
    const int TerrainLayer = 6;

    public static void Register()
    {
        Engine.RegisterScene("Infinity Isle (2)", Build);
    }

    static void Build()
    {
        // A wide, flat island whose top is at y = 0.
        var terrain = new GameObject("Terrain");
        terrain.layer = TerrainLayer;
        var ground = terrain.AddComponent<BoxCollider>();
        ground.size = new Vector3(2000, 20, 2000);
        ground.center = new Vector3(0, -10, 0);

        // Two rows of four, 200 above the ground.
        var spawnPoints = new List<SpawnPoint>();
        for (int i = 0; i < 8; i++)
        {
            var spawn = new GameObject("Spawn Point " + (i + 1));
            spawn.transform.position = new Vector3(-600 + i % 4 * 400, 200, i < 4 ? -400 : 400);
            spawn.AddComponent<NetworkObject>();
            spawnPoints.Add(spawn.AddComponent<SpawnPoint>());
        }

        var gameStart = Networked("Game Start").AddComponent<GameStart>();
        Wire.Set(gameStart, "terrainMask", (LayerMask)(1 << TerrainLayer));
        Wire.Set(gameStart, "spawnPoints", spawnPoints);
        Networked("Game Multiplayer Manager").AddComponent<GameMultiplayerManager>();
        Networked("Rpcs").AddComponent<Rpcs>();

        new GameObject("EventSystem").AddComponent<EventSystem>();

        // Scenery: the sea around the island with a buoy on it, the sound of the waves, and a flag.
        var sea = new GameObject("Sea");
        sea.transform.position = new Vector3(0, -2, 0);
        var buoy = new GameObject("Buoy");
        buoy.transform.position = new Vector3(1100, 10, 0);
        buoy.AddComponent<MeshRenderer>();
        buoy.AddComponent<WaterSurfaceTransform>().targetSurface = sea.AddComponent<WaterSurface>();

        var ambience = new GameObject("Ambient Sound");
        ambience.transform.position = new Vector3(1000, 0, 0);
        ambience.AddComponent<AudioSource>().clip = AudioClip.Create("Ocean Waves", 1, 1, 44100, false);
        ambience.AddComponent<SoundGizmo>();

        var flag = new GameObject("Flag");
        flag.AddComponent<SkinnedMeshRenderer>();
        flag.AddComponent<Animator>();
        Wire.Set(flag.AddComponent<PlayAnimation>(), "animation", "Flag Wave");
    }

    static GameObject Networked(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.AddComponent<NetworkObject>();
        return gameObject;
    }
}
