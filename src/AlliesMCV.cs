/*
 * Drives a deployable vehicle unit. Each frame the host sets its tread texture speed from its
 * navigation state. The deploy ability sends the unit to a chosen spot, and the server then slides
 * and turns it into the exact pose. Once the pose is reached, the deployed object is spawned there
 * and the vehicle is removed. The order of steps matters: DoAbilityTick waits on readyToDeploy,
 * which only the host's Update sets, and only after SetDeployServerRpc has stored the target pose
 * and raised settingDeploy.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class AlliesMCV : Unit
{
    [Header("References")]
    [SerializeField] private SkinnedMeshRenderer treadsRenderer;
    [SerializeField] private string transformPrefab;
    [SerializeField] private string buildingPrefab;

    /// <summary>
    /// settingDeploy starts the host's snapping in Update, and readyToDeploy is raised once the
    /// pose is reached, which releases the waiting coroutine.
    /// </summary>
    private NetworkVariable<bool> settingDeploy = new NetworkVariable<bool>(false);
    private NetworkVariable<bool> readyToDeploy = new NetworkVariable<bool>(false);

    private Vector3 deployPosition;
    private Quaternion deployRotation;

    /// <summary>
    /// Serves both as units per second and as degrees per second: at 60 frames per second each
    /// frame moves up to 5 units and turns up to 5 degrees.
    /// </summary>
    private float deploySpeed = 300f;

    public override void Update()
    {
        base.Update();

        if (IsHost)
        {
            SetUnitDataServerRpc();

            if (settingDeploy.Value == true)
            {
                // Warp places the agent directly instead of pathing, so this final approach does
                // not follow a navmesh route.
                agent.Warp(Vector3.MoveTowards(gameObject.transform.position, deployPosition, Time.deltaTime * deploySpeed));
                transform.rotation = Quaternion.RotateTowards(gameObject.transform.rotation, deployRotation, Time.deltaTime * deploySpeed);

                // MoveTowards and RotateTowards return the target itself once it is within one
                // step, so both checks are eventually met.
                if (transform.position == deployPosition && transform.rotation == deployRotation)
                {
                    readyToDeploy.Value = true;
                }
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void SetUnitDataServerRpc()
    {
        if (NetworkManager == null || NetworkManager.IsListening == false)
        {
            return;
        }

        // The agent counts as stopped within stoppingDistance, and the tread shader then gets
        // speed 0 instead of -1.
        if (agent.remainingDistance <= agent.stoppingDistance)
        {
            agent.isStopped = true;
        }
        else if (agent.remainingDistance > agent.stoppingDistance)
        {
            agent.isStopped = false;
        }

        if (agent.isStopped)
        {
            SetUnitDataClientRpc(0);
        }
        else
        {
            SetUnitDataClientRpc(-1);
        }
    }

    [ClientRpc]
    void SetUnitDataClientRpc(float speed)
    {
        if (NetworkManager == null || NetworkManager.IsListening == false)
        {
            return;
        }

        treadsRenderer.material.SetVector("_Speed", new Vector2(speed, 0));
    }

    public override void UseAbility()
    {
        PlayerBuildingController.instance.InitGhostFromUnit(buildingPrefab, this);
    }

    public override void DoAbility(Vector3 position, Quaternion rotation)
    {
        MoveUnitServerRpc(position, false);
        abilityTick = StartCoroutine(DoAbilityTick(position, rotation));
    }

    IEnumerator DoAbilityTick(Vector3 position, Quaternion rotation)
    {
        while (true)
        {
            // Polled every 0.1 seconds; within 2.5 units of the chosen point the unit hands the
            // exact placement over to the server.
            if (Vector3.Distance(transform.position, position) <= 2.5f)
            {
                SetDeployServerRpc(position, rotation);
                yield return new WaitUntil(() => readyToDeploy.Value == true);
                // The replacement gets the vehicle's owner id, the local player's color and the
                // vehicle's current health.
                Rpcs.SpawnOther(transformPrefab, assignedHwid.Value, position, rotation, Player.instance.playerColor.Value, false, health.Value);

                if (PlayerSelectionController.instance.selectedUnits.Contains(this))
                {
                    PlayerSelectionController.instance.selectedUnits.Remove(this);
                }

                PlayerSelectionController.instance.avaliableUnits.Remove(this);
                Rpcs.DespawnObject(NetworkObjectId);

                // The coroutine stops itself here, so the loop does not run again after the
                // despawn.
                StopCoroutine(abilityTick);
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void SetDeployServerRpc(Vector3 position, Quaternion rotation)
    {
        if (NetworkManager == null || NetworkManager.IsListening == false)
        {
            return;
        }

        deployPosition = position;
        deployRotation = rotation;
        settingDeploy.Value = true;
    }
}
