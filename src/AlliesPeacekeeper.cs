/*
 * Implements a unit that toggles between a weapon mode and a shield mode. The server-side toggle
 * swaps speed, move and idle animations, attack permission and damage reduction. Entering shield
 * mode plays a switch animation, and base animations stay suspended until Update sees that
 * animation finish. A client RPC then swaps the visible weapon and shield models and the ability
 * sprite, and rebuilds the HUD only for the client that asked. The attack damages units along a
 * ray toward the target with distance falloff, then casts back from each hit unit to damage more
 * units.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public class AlliesPeacekeeper : Unit
{
    [SerializeField] private Sprite weaponImage;
    [SerializeField] private Sprite shieldImage;

    [SerializeField] private GameObject weapon;
    [SerializeField] private GameObject shield;

    [Header("Allies Peacekeeper")]
    [SerializeField] private NetworkVariable<bool> shieldMode = new NetworkVariable<bool>();

    [Header("Allies Peacekeeper Settings")]
    [SerializeField] private float weaponRunSpeed;
    [SerializeField] private float shieldWalkSpeed;

    [Header("Allies Peacekeeper Animations")]
    [SerializeField] private string weaponRun;
    [SerializeField] private string shieldWalk;

    [SerializeField] private string shieldSwitch;

    [SerializeField] private string shieldIdle;
    [SerializeField] private string weaponIdle;

    /// <summary>
    /// Cleared at each mode switch and set by the host's Update once the switch animation has
    /// played through, which lets WaitForTransition resume base animations.
    /// </summary>
    private bool isAnimationFinished;

    public override void Update()
    {
        base.Update();

        if (IsHost)
        {
            if (isAnimationFinished == false)
            {
                // normalizedTime reaches 1.0 when the current state on layer 0 has played through
                // once.
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f && currentAnimation == shieldSwitch)
                {
                    isAnimationFinished = true;
                }
            }

            // At zero health the weapon model is shown and the shield hidden, whatever the current
            // mode.
            if (health.Value <= 0)
            {
                shield.SetActive(false);
                weapon.SetActive(true);
            }
        }
    }

    public override IEnumerator AttackTick()
    {
        if (useAnimations)
        {
            currentAnimation = attackAnimation;
        }

        // Runs only while a unit target is set and no building target is; the building loop below
        // needs the reverse, so at most one loop does work per call.
        while (attackingUnit != null && attackingBuilding == null)
        {
            PlaySoundServerRpc(0);
            Vector3 center = transform.position;
            // Rays start 2 units above the attacker and reach attackRadius + 10 toward the target.
            Vector3 origin = new Vector3(center.x, center.y + 2, center.z);

            // Perform AOE attack
            RaycastHit[] hits = Physics.RaycastAll(origin, attackingUnit.transform.position - origin, attackRadius + 10);
            foreach (var hit in hits)
            {
                float distance = Vector3.Distance(hit.transform.position, center);
                // Linear falloff: with attackRadius 10, a hit 4 units away gets factor 0.6, so a
                // baseDamage of 50 deals 30. At or beyond attackRadius the factor clamps to 0.
                float damageFactor = Mathf.Clamp01(1.0f - (distance / attackRadius));
                Unit unit = hit.transform.gameObject.GetComponentInParent<Unit>();

                if (unit != null)
                {
                    float damage = baseDamage * damageFactor;

                    if (unit.takeDamageReduction == true)
                    {
                        // Units with takeDamageReduction set, such as a Peacekeeper in shield
                        // mode, take damage divided by damageReduction.
                        damage /= damageReduction;
                    }

                    unit.health.Value -= damage;

                    Vector3 unitPos = unit.transform.position;
                    // The second ray starts 0.1 units beyond the hit unit on the side away from
                    // the attacker and points back toward the attacker. Other units along it take
                    // damage with the same falloff, while the hit unit itself and this attacker
                    // are skipped.
                    Vector3 offsetOrigin = unitPos + (unitPos - center).normalized * 0.1f;
                    Vector3 secondDirection = center - offsetOrigin;

                    RaycastHit[] interHits = Physics.RaycastAll(offsetOrigin, secondDirection, attackRadius + 10);
                    foreach (var hit2 in interHits)
                    {
                        if (!(hit2.collider.gameObject == unit.gameObject))
                        {
                            Unit unit2 = hit2.transform.gameObject.GetComponentInParent<Unit>();
                            if (unit2 != null && unit2 != this)
                            {
                                float distance2 = Vector3.Distance(hit2.transform.position, center);
                                float damageFactor2 = Mathf.Clamp01(1.0f - (distance2 / attackRadius));
                                damage = baseDamage * damageFactor2;

                                if (unit2.takeDamageReduction == true)
                                {
                                    damage /= damageReduction;
                                }

                                unit2.health.Value -= damage;
                            }
                        }
                    }
                }
            }

            yield return new WaitForSeconds(timeBetweenAttack);
            PlaySoundServerRpc(1);
        }

        while (attackingBuilding != null && attackingUnit == null)
        {
            PlaySoundServerRpc(0);
            // Buildings take a flat baseDamage each interval, with no falloff or reduction.
            attackingBuilding.health.Value -= baseDamage;
            yield return new WaitForSeconds(timeBetweenAttack);
            PlaySoundServerRpc(1);
        }
    }

    public override void UseAbility()
    {
        SwitchAbilityServerRpc(NetworkManager.Singleton.LocalClientId);
    }

    [ServerRpc(RequireOwnership = false)]
    void SwitchAbilityServerRpc(ulong clientid)
    {
        if (NetworkManager == null || NetworkManager.IsListening == false)
        {
            return;
        }

        // Reset before either branch, so the next completed switch animation is detected afresh.
        isAnimationFinished = false;

        if (shieldMode.Value == true)
        {
            shieldMode.Value = false;
            moveAnimation = weaponRun;
            idleAnimation = weaponIdle;
            agent.speed = weaponRunSpeed;
            takeDamageReduction = false;
            unitCanAttack = true;
        }
        else
        {
            // Entering shield mode disables attacks and stops and clears any running attack
            // coroutine, so it no longer deals damage.
            unitCanAttack = false;
            if (attackTick != null)
            {
                StopCoroutine(attackTick);
                attackTick = null;
            }
            takeDamageReduction = true;
            agent.speed = shieldWalkSpeed;
            moveAnimation = shieldWalk;
            idleAnimation = shieldIdle;
            shieldMode.Value = true;
            currentAnimation = shieldSwitch;
            animator.Play(currentAnimation);
            // WaitForTransition keeps base animation handling off until the switch animation ends.
            StartCoroutine(WaitForTransition());
        }

        SwitchAbilityClientRpc(clientid);
    }

    IEnumerator WaitForTransition()
    {
        useAnimations = false;
        yield return new WaitUntil(() => isAnimationFinished == true);
        useAnimations = true;
    }

    [ClientRpc]
    void SwitchAbilityClientRpc(ulong clientid)
    {
        if (NetworkManager == null || NetworkManager.IsListening == false)
        {
            return;
        }

        if (shieldMode.Value == true)
        {
            weapon.SetActive(false);
            shield.SetActive(true);
            // The ability button shows the sprite of the mode the unit would switch to next.
            abilityImage = weaponImage;
        }
        else
        {
            weapon.SetActive(true);
            shield.SetActive(false);
            abilityImage = shieldImage;
        }

        // Only the client that triggered the switch refreshes its selection HUD, which picks up
        // the new abilityImage.
        if (clientid == NetworkManager.Singleton.LocalClientId)
        {
            UI_PlayerHUD.instance.DeInitSelectedUI(true);
            UI_PlayerHUD.instance.InitSelectedUI(this, null, true);
        }
    }
}
