/*
 * Only the host handles the end of a deploy or undeploy animation. Played forward, the object
 * becomes a construction yard; played backwards, it becomes an MCV unit. Either way the new object
 * keeps this one's position, rotation, owner hwid and current health.
 */
using Unity.Netcode;

public class AlliesMCVTransform : OtherBuilding {
    private void Update() {
        if (IsHost) {
            // A strict comparison, so the swap waits until normalizedTime has passed the end of
            // the first play of the clip.
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1) {
                if (playDefault) {
                    Rpcs.SpawnBuilding(Pointers.alliesConstructionYard, assignedHwid.Value,
                        transform.position,
                        transform.rotation, health.Value, true);
                    Rpcs.DespawnObject(NetworkObjectId);
                } else {
                    // LocalClientId is the host's own ID here, because this branch only runs on
                    // the host.
                    Rpcs.SpawnUnit(Pointers.alliesMCV, assignedHwid.Value, transform.position,
                        transform.rotation,
                        health.Value, NetworkManager.Singleton.LocalClientId);
                    Rpcs.DespawnObject(NetworkObjectId);
                }
            }
        }
    }

    public override void PlayAnimation() {
        if (IsHost) {
            if (playDefault)
                animator.Play(defaultAnimation);
            else
                animator.Play(backwardsAnimation);
        }
    }
}
