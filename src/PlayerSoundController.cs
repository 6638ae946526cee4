/*
 * Plays the local player's interface sounds on one AudioSource. Start claims the static instance
 * for the local player, and PlaySound picks one of five clips by index.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class PlayerSoundController : NetworkBehaviour
{
    public static PlayerSoundController instance;
    [Header("References")]
    [SerializeField]
    private AudioSource source;

    [Header("Allies Sounds")]
    [SerializeField]
    private AudioClip alliesBuilding;
    [SerializeField]
    private AudioClip alliesConstructionCompleted;
    [SerializeField]
    private AudioClip alliesCanceled;
    [SerializeField]
    private AudioClip alliesOnHold;
    [SerializeField]
    private AudioClip alliesTraining;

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

    /// <summary>
    /// Indexes 0 to 4 choose a clip; any other index keeps the current clip and plays it again.
    /// Because there is one source, each call restarts it and cuts off the sound already playing.
    /// </summary>
    public void PlaySound(int index)
    {
        switch (index)
        {
            case 0:
                source.clip = alliesBuilding;
                break;
            case 1:
                source.clip = alliesConstructionCompleted;
                break;
            case 2:
                source.clip = alliesCanceled;
                break;
            case 3:
                source.clip = alliesOnHold;
                break;
            case 4:
                source.clip = alliesTraining;
                break;
            default:
                break;
        }

        source.Play();
    }
}
