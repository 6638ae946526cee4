/*
 * Only the host drives this. When the construction animation has finished playing forward, the
 * object is replaced by the finished barracks at the same position and rotation, passing a fixed
 * 100.
 */
using Unity.Netcode;

public class AlliesBarracksBuild : OtherBuilding {
    private void Update() {
        if (IsHost) {
            // normalizedTime counts loops of the current state on layer 0, so a value of 1 means
            // one full play of the clip.
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                if (playDefault) {
                    Rpcs.SpawnBuilding(Pointers.alliesBarracks, assignedHwid.Value, transform.position,
                        transform.rotation,
                        100, true);
                    Rpcs.DespawnObject(NetworkObjectId);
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
