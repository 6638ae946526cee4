/*
 * Lets the local player place a building or other prefab by moving a ghost copy of it over the
 * terrain. InitGhost or InitGhostFromUnit creates the ghost and sets buildMode, and no second
 * ghost is made until CancelPlacement destroys it and resets the state. Each frame, Update moves
 * the ghost to the terrain point under the cursor; holding the left button turns it, releasing
 * places it, and a right click cancels. A placement either hands the pose to the unit that started
 * it or spawns the prefab through Rpcs and tells the production tab.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.AI;

public class PlayerBuildingController : NetworkBehaviour
{
    /// <summary>
    /// Set only by Start on the local player's object, so other scripts reach the local controller
    /// and its buildMode through this field.
    /// </summary>
    public static PlayerBuildingController instance;
    public bool buildMode;
    /// <summary>
    /// Public and not changed here; while false, releasing the button does not place anything.
    /// </summary>
    public bool canPlace = true;
    /// <summary>
    /// True once the left button is held; while it is true the ghost stops following the cursor, so
    /// dragging turns it around its planted spot.
    /// </summary>
    private bool rotate;
    public GameObject buildingGhost;
    /// <summary>
    /// Set only by InitGhostFromUnit; when non-null, placement goes through unit.DoAbility instead
    /// of spawning the prefab by name.
    /// </summary>
    private Unit unit;
    private Vector3 placedPosition;
    private Quaternion placedRotation;
    private string prefabName;

    /// <summary>
    /// Polls every 0.1 s for up to 15 s until IsLocalPlayer becomes true, then claims instance; if
    /// that never happens within about 150 polls, instance is left as it was.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        bool loop = true;
        float current = 0f;
        int maxTime = 15;
        while (loop)
        {
            if (IsLocalPlayer)
            {
                instance = this;
                loop = false;
            }
            yield return new WaitForSeconds(0.1f);
            current += 0.1f;
            if (current >= maxTime)
            {
                loop = false;
            }
        }
    }


    private void Update()
    {
        if (IsLocalPlayer)
        {
            if (buildingGhost != null)
            {
                // All placement input is skipped while the pointer is over UI, so clicking a
                // button neither places nor turns the ghost.
                if (!EventSystem.current.IsPointerOverGameObject())
                {
                    // Shows the build radius circle of every available building while a ghost
                    // exists; CancelPlacement hides them again.
                    foreach (Building building in PlayerSelectionController.instance.avaliableBuildings)
                    {
                        if (building != null)
                        {
                            if (building.GetComponent<BuildRadius>())
                            {
                                building.GetComponent<BuildRadius>().displayCircle = true;
                            }
                        }
                    }

                    if (!rotate)
                    {
                        buildingGhost.transform.position = PlayerCamera.instance.terrainHitPoint;
                    }

                    if (Input.GetKey(KeyCode.Mouse0))
                    {
                        rotate = true;
                        // Direction points from the cursor back to the ghost; the large step of
                        // deltaTime*10000 radians turns forward fully onto it. The -180 yaw then
                        // faces the ghost toward the cursor: with the cursor due east, the
                        // direction is west and the flip makes it face east.
                        Vector3 direction = buildingGhost.transform.position - PlayerCamera.instance.terrainHitPoint;
                        Quaternion lookRotation = Quaternion.LookRotation(Vector3.RotateTowards(transform.forward, direction, Time.deltaTime * 10000, 0.0f));
                        lookRotation *= Quaternion.Euler(0, -180, 0);
                        // Keeps only the y and w components so the ghost turns about the vertical
                        // axis without tilting.
                        buildingGhost.transform.rotation = new Quaternion(0, lookRotation.y, 0, lookRotation.w);
                    }
                    else if (Input.GetKeyUp(KeyCode.Mouse0) && canPlace)
                    {
                        // The pose is saved before CancelPlacement destroys the ghost, because
                        // both placement paths need it.
                        placedPosition = buildingGhost.transform.position;
                        placedRotation = buildingGhost.transform.rotation;
                        if (unit != null)
                        {
                            unit.DoAbility(placedPosition, placedRotation);
                        }
                        else
                        {
                            //Rpc to spawn 
                            Rpcs.SpawnOther(prefabName, Player.instance.playerHwid.Value, placedPosition, placedRotation, Player.instance.playerColor.Value, false, 100f);
                            Player.instance.productionTab.BuildingPlaced(0);
                        }
                        // Runs after either placement path, so each placement ends build mode and
                        // clears the ghost, the unit and prefabName.
                        CancelPlacement();
                    }
                    else if (Input.GetKeyDown(KeyCode.Mouse1))
                    {
                        CancelPlacement();
                    }
                    else if (!canPlace)
                    {
                        // Reached when the button is up and placing is not allowed, including a
                        // release over an invalid spot; the ghost then follows the cursor again
                        // instead of being placed.
                        rotate = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads the prefab from the "Other/" resources folder and stores its name for the spawn call;
    /// the call does nothing while build mode is already on.
    /// </summary>
    public void InitGhost(string prefabName)
    {
        if (!buildMode)
        {
            buildingGhost = Instantiate(Resources.Load("Other/" + prefabName)) as GameObject;
            this.prefabName = prefabName;
            foreach (SkinnedMeshRenderer renderer in buildingGhost.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // Reading renderer.material gives each renderer its own material instance, so
                // tinting the ghost in the player color leaves the shared asset untouched.
                renderer.material.SetColor("_Color", Player.instance.playerColor.Value);
            }
            // Only on the host are the ghost's colliders turned off and its NavMeshObstacles
            // removed, so the ghost neither collides nor carves the navigation mesh there.
            if (IsHost)
            {
                foreach (Collider col in buildingGhost.GetComponents<Collider>())
                {
                    col.enabled = false;
                }

                foreach (Collider col in buildingGhost.GetComponentsInChildren<Collider>())
                {
                    col.enabled = false;
                }

                foreach (NavMeshObstacle navmesh in buildingGhost.GetComponents<NavMeshObstacle>())
                {
                    Destroy(navmesh);
                }

                foreach (NavMeshObstacle navmesh in buildingGhost.GetComponentsInChildren<NavMeshObstacle>())
                {
                    Destroy(navmesh);
                }

            }
            buildMode = true;
        }
    }

    /// <summary>
    /// Same as InitGhost but loads from "Buildings/" and keeps the unit for DoAbility; prefabName
    /// is not set here.
    /// </summary>
    public void InitGhostFromUnit(string prefabName, Unit unit)
    {
        if (!buildMode)
        {
            buildingGhost = Instantiate(Resources.Load("Buildings/" + prefabName)) as GameObject;
            foreach (SkinnedMeshRenderer renderer in buildingGhost.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderer.material.SetColor("_Color", Player.instance.playerColor.Value);
            }
            if (IsHost)
            {
                foreach (Collider col in buildingGhost.GetComponents<Collider>())
                {
                    col.enabled = false;
                }

                foreach (Collider col in buildingGhost.GetComponentsInChildren<Collider>())
                {
                    col.enabled = false;
                }

                foreach (NavMeshObstacle navmesh in buildingGhost.GetComponents<NavMeshObstacle>())
                {
                    Destroy(navmesh);
                }

                foreach (NavMeshObstacle navmesh in buildingGhost.GetComponentsInChildren<NavMeshObstacle>())
                {
                    Destroy(navmesh);
                }
            }
            // A construction yard ghost has its piecesParent hidden.
            AlliesConstructionYard constructionYard = buildingGhost.GetComponent<AlliesConstructionYard>();
            if (constructionYard)
            {
                constructionYard.piecesParent.SetActive(false);
            }
            this.unit = unit;
            buildMode = true;
        }
    }

    /// <summary>
    /// Called after placement, on right click, or from outside; it resets every piece of build
    /// state so the next Init call is accepted.
    /// </summary>
    public void CancelPlacement()
    {
        foreach (Building building in PlayerSelectionController.instance.avaliableBuildings)
        {
            if (building != null)
            {
                if (building.GetComponent<BuildRadius>())
                {
                    building.GetComponent<BuildRadius>().displayCircle = false;
                }
            }
        }
        Destroy(buildingGhost);
        buildingGhost = null;
        rotate = false;
        buildMode = false;
        unit = null;
        prefabName = "";
    }
}
