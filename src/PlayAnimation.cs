/*
 * Plays the configured Animator state as soon as the object starts.
 */
using UnityEngine;

public class PlayAnimation : MonoBehaviour {
    [SerializeField] private string animation;

    private void Start() {
        GetComponent<Animator>().Play(animation);
    }
}
