using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Base Unit class, to create a new unit, copy this script and inherit from this
/// </summary>
public class Unit : NetworkBehaviour
{
    [Header("Data")]
    public bool isUnitSelected;
    public bool aMoveInProgress;
    public bool allowFriendlyFire;
    public LayerMask radiusMask;
    public Vector3 destination;
    public NetworkVariable<NetworkString> assignedHwid = new NetworkVariable<NetworkString>();
    public bool takeDamageReduction;
    public float damageReduction;

    [Header("Details")]
    public string unitName = "Unit";
    public NetworkVariable<float> health = new NetworkVariable<float>(100);
    public NetworkVariable<bool> unitIsDead = new NetworkVariable<bool>(false);
    public bool useAnimations = true;

    [Header("References")]
    public NavMeshAgent agent;
    public Animator animator;
    public AudioSource localSource;
    public AudioSource globalSource;
    public GameObject miniMapObject;
    public GameObject ghostPrefab;
    public GameObject healthUIObject;

    [Header("Animations")]
    public string currentAnimation;
    public string idleAnimation;
    public string moveAnimation;
    public string attackAnimation;
    public string deathAnimation;

    [SerializeField] private float outlineThickness = 0.1f;

    [Header("Sounds")]
    public AudioClip created;
    [SerializeField] private AudioClip selected;
    [SerializeField] private AudioClip weaponFire;
    [SerializeField] private AudioClip weaponReload;

    [Header("Unit Ability")]
    public bool showAbility;
    public Sprite abilityImage;

    [Header("Attacking")]
    public bool unitCanAttack;
    public bool isAttacking;
    public float baseDamage;
    public float attackRadius;
    public float timeBetweenAttack;
    public Unit attackingUnit;
    public Building attackingBuilding;
    public List<Unit> unitsInRange = new List<Unit>();
    public List<Building> buildingsInRange = new List<Building>();

    //co-routines
    [HideInInspector] public Coroutine abilityTick;
    [HideInInspector] public Coroutine attackTick;
    [HideInInspector] public Coroutine deathTick;
    float distance;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return new WaitUntil(() => Player.instance != null);
        yield return new WaitUntil(() => Player.instance.playerHwid.Value != "");
        yield return new WaitUntil(() => Player.instance.playerColor.Value != Color.clear);

        if (assignedHwid.Value == Player.instance.playerHwid.Value)
        {
            PlayerSelectionController.instance.avaliableUnits.Add(this);
            Rpcs.SetColor(NetworkObjectId, Player.instance.playerColor.Value);
        }

        SyncPositonServerRpc(transform.position);
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (IsHost)
        {
            //Check to see if the object is dead so we can destroy it
            if (health.Value <= 0 && deathTick == null)
            {
                UnitDeathServerRpc();
                if (attackTick != null)
                {
                    StopCoroutine(attackTick);
                }
                agent.isStopped = true;
                agent.enabled = false;
                currentAnimation = deathAnimation;
                animator.Play(deathAnimation);
                Destroy(agent);
                deathTick = StartCoroutine(UnitDeath());
                unitIsDead.Value = true;
            }

            //Skip object if its already dead
            else
            {
                //Update movement
                if (health.Value > 0)
                {
                    distance = Vector3.Distance(transform.position, agent.destination);
                    //Resume the movement if were not there yet
                    if (agent.isStopped && distance > 0.001f && !aMoveInProgress && !isAttacking)
                    {
                        MoveUnitServerRpc(destination, false);
                    }

                    //Stop the movement if were there already
                    if (agent.destination != Vector3.zero || agent.hasPath == true)
                    {
                        if (distance <= 0.001f)
                        {
                            agent.isStopped = true;
                            aMoveInProgress = false;
                        }
                    }

                    //Update the unit animation
                    if (useAnimations && !isAttacking && agent.isStopped)
                    {
                        currentAnimation = idleAnimation;
                    }

                    //if unit attacks, then process attacking code
                    if (unitCanAttack)
                    {
                        //Update units and building currently in range of this unit
                        unitsInRange.Clear();
                        buildingsInRange.Clear();
                        foreach (var col in Utilities.GetGameObjectsInRadius(transform.position, attackRadius, radiusMask))
                        {
                            Unit unit = col.GetComponentInParent<Unit>();
                            Building building = col.GetComponent<Building>();

                            //If this collider has the Unit script and its name isnt this unit, add it to the list if not already in the list
                            if (unit != null && !unit.unitIsDead.Value && !unitsInRange.Contains(unit) && unit != this)
                            { unitsInRange.Add(unit); }

                            //If this collider has the Building script, add it to the list if not already in the list
                            if (building != null && !building.buildingIsDead.Value && !buildingsInRange.Contains(building))
                            { buildingsInRange.Add(building); }
                        }

                        //if we have a target and are currently attack it, do attack tick //everytick we will rotate the unit to always face the unit
                        if (isAttacking)
                        {
                            if (attackingBuilding != null)
                            {
                                //move to the target building
                                distance = Vector3.Distance(transform.position, attackingBuilding.transform.position);

                                //If the unit is not already running the attack and the target is not dead and in range, then stop moving and begin the attack
                                if (attackTick == null && !attackingBuilding.buildingIsDead.Value && distance <= attackRadius)
                                {
                                    agent.isStopped = true;
                                    isAttacking = true;
                                    attackTick = StartCoroutine(AttackTick());
                                }

                                //If we're not attacking, but the building isnt dead, and we're not in range, enable the movement and send a RPC to update up our destination
                                else if (attackTick == null && !attackingBuilding.buildingIsDead.Value && distance > attackRadius)
                                {
                                    agent.isStopped = false;
                                    MoveUnitServerRpc(attackingBuilding.transform.position, isAttacking: true);
                                }

                                //If were running the attack, and the target isnt dead and we're not in range, then stop the attack run and update the movement
                                else if (attackTick != null && !attackingBuilding.buildingIsDead.Value && distance > attackRadius)
                                {
                                    agent.isStopped = false;
                                    StopCoroutine(attackTick);
                                    attackTick = null;
                                    MoveUnitServerRpc(attackingBuilding.transform.position, isAttacking: true);
                                }

                                //if were attacking, and the target isnt dead and we're in range, rotate the unit
                                else if (attackTick != null && !attackingBuilding.buildingIsDead.Value && distance <= attackRadius)
                                {
                                    transform.LookAt(attackingBuilding.transform);
                                }

                                //if somewhere somehow our target died, stop the attack tick and stop attacking
                                else if (attackTick != null && (attackingBuilding.buildingIsDead.Value || attackingBuilding == null))
                                {
                                    agent.isStopped = true;
                                    StopCoroutine(attackTick);
                                    attackTick = null;
                                    isAttacking = false;
                                }
                            }

                            else if (attackingUnit != null)
                            {
                                //move to the target unit
                                distance = Vector3.Distance(transform.position, attackingUnit.transform.position);

                                //If the unit is not already running the attack and the target is not dead and in range, then stop moving and begin the attack
                                if (attackTick == null && !attackingUnit.unitIsDead.Value && distance <= attackRadius)
                                {
                                    agent.isStopped = true;
                                    isAttacking = true;
                                    attackTick = StartCoroutine(AttackTick());
                                }

                                //If we're not attacking, but the unit isnt dead, and we're not in range, enable the movement and send a RPC to update up our destination
                                else if (attackTick == null && !attackingUnit.unitIsDead.Value && distance > attackRadius)
                                {
                                    agent.isStopped = false;
                                    MoveUnitServerRpc(attackingUnit.transform.position, isAttacking: true);
                                }

                                //If were running the attack, and the target isnt dead and we're not in range, then stop the attack run and update the movement
                                else if (attackTick != null && !attackingUnit.unitIsDead.Value && distance > attackRadius)
                                {
                                    agent.isStopped = false;
                                    StopCoroutine(attackTick);
                                    attackTick = null;
                                    MoveUnitServerRpc(attackingUnit.transform.position, isAttacking: true);
                                }

                                //if were attacking, and the target isnt dead and we're in range, rotate the unit
                                else if (attackTick != null && !attackingUnit.unitIsDead.Value && distance <= attackRadius)
                                {
                                    transform.LookAt(attackingUnit.transform);
                                }

                                //if somewhere somehow our target died, stop the attack tick and stop attacking
                                else if (attackTick != null && (attackingUnit.unitIsDead.Value || attackingUnit == null))
                                {
                                    agent.isStopped = true;
                                    StopCoroutine(attackTick);
                                    attackTick = null;
                                    isAttacking = false;
                                }
                            }
                        }

                        //check for targets to attack to initialize a attack tick
                        else if (unitsInRange.Count > 0 && attackingBuilding == null)
                        {
                            Unit unit = unitsInRange.Find(u => allowFriendlyFire || u.assignedHwid.Value != assignedHwid.Value) ?? unitsInRange[0];

                            //update and attack to attack the first avaliable target in the list
                            if (agent.isStopped)
                            {
                                if (!unit.unitIsDead.Value)
                                {
                                    if (allowFriendlyFire)
                                    { attackingUnit = unit; isAttacking = true; }
                                    else if (!allowFriendlyFire && unit.assignedHwid.Value != assignedHwid.Value)
                                    { attackingUnit = unit; isAttacking = true; }
                                }
                            }

                            else if (!agent.isStopped && aMoveInProgress == true)
                            {
                                if (!unit.unitIsDead.Value)
                                {
                                    if (allowFriendlyFire)
                                    { attackingUnit = unit; isAttacking = true; }
                                    else if (!allowFriendlyFire && unit.assignedHwid.Value != assignedHwid.Value)
                                    { attackingUnit = unit; isAttacking = true; }
                                }
                            }
                        }
                    }
                }

                if (useAnimations)
                {
                    animator.Play(currentAnimation);
                }
            }
        }
    }

    //Used to process the attacking of the unit, should inherit from this script and overwrite
    public virtual IEnumerator AttackTick()
    {
        yield return null;
    }

    IEnumerator UnitDeath()
    {
        yield return new WaitForSeconds(10);
        Rpcs.DespawnObject(NetworkObjectId);
    }

    //Used to handle the selecting of the unit on the source client
    public virtual void SelectUnit(PlayerSelectionController instance)
    {
        if (assignedHwid.Value == Player.instance.playerHwid.Value)
        {
            instance.selectedUnits.Add(this);
            isUnitSelected = true;
            UI_PlayerHUD.instance.InitSelectedUI(this, null, showAbility);
            SetOutline(1);

            if (healthUIObject != null)
            { healthUIObject.SetActive(true); }
        }
    }

    //Used to handle deselecting of the unit on the source client
    public virtual void DeselectUnit(PlayerSelectionController instance)
    {
        if (assignedHwid.Value == Player.instance.playerHwid.Value)
        {
            instance.selectedUnits.Remove(this);
            isUnitSelected = false;
            UI_PlayerHUD.instance.DeInitSelectedUI(true);
            SetOutline(0);

            if (healthUIObject != null)
            { healthUIObject.SetActive(false); }
        }
    }

    //Used to process the use of the Units Ability
    public virtual void UseAbility()
    { }

    public virtual void DoAbility(Vector3 position, Quaternion rotation)
    { }

    //Interpret outline package to highlight units
    public void SetOutline(int state)
    {
        foreach (var skin in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            foreach(var mat in skin.materials)
            {
                if (mat.name == "Outline Material (Instance)")
                {
                    mat.SetFloat("_SetOutline", state);
                    mat.SetFloat("_OutlineThickness", outlineThickness);
                    mat.SetColor("_OutlineColor", Player.instance.playerColor.Value);
                    break;
                }
            }
        }
    }

    #region Sounds

    [ServerRpc(RequireOwnership = false)]
    public void PlaySoundServerRpc(int index)
    {
        if (IsHost || IsServer)
        { PlaySoundClientRpc(index); }
    }

    #endregion

    #region Server RPCs

    [ServerRpc(RequireOwnership = false)]
    public void MoveUnitServerRpc(Vector3 position, bool isAttacking)
    {
        if (IsHost || IsServer)
        {
            currentAnimation = moveAnimation;
            destination = position;
            agent.SetDestination(position);
            agent.isStopped = false;
            this.isAttacking = isAttacking;

            if (isAttacking == false)
            {
                attackingUnit = null;
                attackingBuilding = null;
            }

            if (abilityTick != null)
            {
                StopCoroutine(abilityTick);
                abilityTick = null;
            }

            if (attackTick != null)
            {
                StopCoroutine(attackTick);
                attackTick = null;
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void AttackServerRpc(ulong networkid)
    {
        if (IsHost || IsServer)
        {
            NetworkObject netobj = NetworkManager.Singleton.SpawnManager.SpawnedObjects[networkid];
            Building building = netobj.GetComponent<Building>();
            Unit unit = netobj.GetComponent<Unit>();

            if (building != null && building != attackingBuilding)
            {
                attackingUnit = null;
                attackingBuilding = building;
                isAttacking = true;
                return;
            }

            if (unit != null && unit != attackingUnit)
            {
                attackingBuilding = null;
                attackingUnit = unit;
                isAttacking = true;
                return;
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void SyncPositonServerRpc(Vector3 position)
    {
        if (IsHost || IsServer)
        {
            agent.Warp(position);
            SyncPositionClientRpc(position);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetAMoveServerRpc(bool state)
    {
        if (IsHost || IsServer)
        {
            aMoveInProgress = state;
        }
    }

    [ClientRpc]
    void SyncPositionClientRpc(Vector3 position)
    {
        if (IsClient || IsHost)
        {
            agent.Warp(position);
        }
    }

    #endregion

    [ClientRpc]
    void PlaySoundClientRpc(int index)
    {
        if (IsClient || IsHost)
        {
            switch (index)
            {
                case 0:
                    globalSource.clip = weaponFire;
                    break;

                case 1:
                    globalSource.clip = weaponReload;
                    break;
            }
            globalSource.Play();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void UnitDeathServerRpc()
    {
        if (IsHost || IsServer)
        { UnitDeathClientRpc(); }
    }

    [ClientRpc]
    public void UnitDeathClientRpc()
    {
        if (IsClient || IsHost)
        {
            if (healthUIObject != null)
            { healthUIObject.SetActive(false); }

            PlayerSelectionController selection = PlayerSelectionController.instance;
            if (selection.selectedUnits.Contains(this))
            { selection.selectedUnits.Remove(this); }
        }
    }

    //Testing toggling friendly fire
    [ContextMenu("Toggle Friendly Fire")]
    public void ToggleFriendFire()
    { ToggleFFServerRpc(); }

    [ServerRpc(RequireOwnership = false)]
    void ToggleFFServerRpc()
    {
        if (IsServer || IsHost)
        {
            if (allowFriendlyFire)
            { allowFriendlyFire = false; }
            else { allowFriendlyFire = true;}
        }
    }
}
