/*
 * Breaks a model apart in six stages as health falls. Each stage hides randomly picked intact
 * pieces, shows their loose physics copies and flings them in random directions. A stage triggers
 * when either testHealth or building.health.Value reaches its threshold, and it fires only once.
 * The return after each stage limits Update to one stage per frame, so if health drops past
 * several thresholds at once, the stages catch up over the following frames, in order from 90 down
 * to 5.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageModelTest : MonoBehaviour
{

    /// <summary>
    /// Intact pieces. Index i here pairs with index i in meshObjects, so both lists need the same
    /// order, and meshObjects needs at least as many entries.
    /// </summary>
    [Header("Data")]
    public List<GameObject> originalMeshObjects = new List<GameObject>();
    /// <summary>
    /// Loose copies. Each needs a Rigidbody, since a stage reads it with GetComponent and switches
    /// off isKinematic.
    /// </summary>
    public List<GameObject> meshObjects = new List<GameObject>();

    [Header("References")]
    [SerializeField] private Building building;

    /// <summary>
    /// Drives the stages without lowering the building's health. It is OR'd with
    /// building.health.Value, so building must still be assigned, because its health is read in the
    /// same condition.
    /// </summary>
    [SerializeField, Range(0f, 100f)] private float testHealth = 100f;
    /// <summary>
    /// Upper bound of the random velocity change: insideUnitSphere has length at most 1, and
    /// VelocityChange ignores mass.
    /// </summary>
    [SerializeField] private float velocity = 10f;

    /// <summary>
    /// Health thresholds, checked from highest to lowest.
    /// </summary>
    private float damage1 = 90f;
    private float damage2 = 75f;
    private float damage3 = 50f;
    private float damage4 = 25f;
    private float damage5 = 10f;
    private float damage6 = 5f;

    /// <summary>
    /// Pieces removed per stage, 11 in total. Picks are random with repetition, so the same index
    /// can be chosen twice and fewer distinct pieces break off.
    /// </summary>
    private int removeAmount1 = 1;
    private int removeAmount2 = 2;
    private int removeAmount3 = 2;
    private int removeAmount4 = 2;
    private int removeAmount5 = 2;
    private int removeAmount6 = 2;

    /// <summary>
    /// Set once a stage has run, so that stage never fires again for this component.
    /// </summary>
    private bool damage1Done = false;
    private bool damage2Done = false;
    private bool damage3Done = false;
    private bool damage4Done = false;
    private bool damage5Done = false;
    private bool damage6Done = false;

    private int piecesCount;

    void Start()
    {
        // Captured once. Random indexes range from 0 to piecesCount-1, because the int overload of
        // Random.Range excludes its upper bound.
        piecesCount = originalMeshObjects.Count;
    }

    // Update is called once per frame
    void Update()
    {
        // Example: health goes from 100 to 60 in one frame. This frame stage 1 removes 1 piece and
        // returns, the next frame stage 2 removes 2, and stage 3 waits until health is 50 or
        // below.
        if(testHealth <= damage1 || building.health.Value <= damage1){
            if(!damage1Done){
                
                for (int i = 0; i < removeAmount1; i++){
                    int randomRemove = Random.Range(0, piecesCount);
                    originalMeshObjects[randomRemove].SetActive(false);
                    meshObjects[randomRemove].SetActive(true);
                    meshObjects[randomRemove].GetComponent<Rigidbody>().isKinematic = false;
                    meshObjects[randomRemove].GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * velocity, ForceMode.VelocityChange);
                }
                damage1Done = true;
                return;
            }
        }

        if(testHealth <= damage2 || building.health.Value <= damage2){
            if(!damage2Done){
                for (int i = 0; i < removeAmount2; i++){
                    int randomRemove = Random.Range(0, piecesCount);
                    originalMeshObjects[randomRemove].SetActive(false);
                    meshObjects[randomRemove].SetActive(true);
                    meshObjects[randomRemove].GetComponent<Rigidbody>().isKinematic = false;
                    meshObjects[randomRemove].GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * velocity, ForceMode.VelocityChange);
                }
                damage2Done = true;
                return;
            }
        }

        if(testHealth <= damage3 || building.health.Value <= damage3){
            if(!damage3Done){
                for (int i = 0; i < removeAmount3; i++){
                    int randomRemove = Random.Range(0, piecesCount);
                    originalMeshObjects[randomRemove].SetActive(false);
                    meshObjects[randomRemove].SetActive(true);
                    meshObjects[randomRemove].GetComponent<Rigidbody>().isKinematic = false;
                    meshObjects[randomRemove].GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * velocity, ForceMode.VelocityChange);
                }
                damage3Done = true;
                return;
            }
        }

        if(testHealth <= damage4 || building.health.Value <= damage4){
            if(!damage4Done){
                for (int i = 0; i < removeAmount4; i++){
                    int randomRemove = Random.Range(0, piecesCount);
                    originalMeshObjects[randomRemove].SetActive(false);
                    meshObjects[randomRemove].SetActive(true);
                    meshObjects[randomRemove].GetComponent<Rigidbody>().isKinematic = false;
                    meshObjects[randomRemove].GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * velocity, ForceMode.VelocityChange);
                }
                damage4Done = true;
                return;
            }
        }

        if(testHealth <= damage5 || building.health.Value <= damage5){
            if(!damage5Done){
                for (int i = 0; i < removeAmount5; i++){
                    int randomRemove = Random.Range(0, piecesCount);
                    originalMeshObjects[randomRemove].SetActive(false);
                    meshObjects[randomRemove].SetActive(true);
                    meshObjects[randomRemove].GetComponent<Rigidbody>().isKinematic = false;
                    meshObjects[randomRemove].GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * velocity, ForceMode.VelocityChange);
                }
                damage5Done = true;
                return;
            }
        }   

        if(testHealth <= damage6 || building.health.Value <= damage6){
            if(!damage6Done){
                for (int i = 0; i < removeAmount6; i++){
                    int randomRemove = Random.Range(0, piecesCount);
                    originalMeshObjects[randomRemove].SetActive(false);
                    meshObjects[randomRemove].SetActive(true);
                    meshObjects[randomRemove].GetComponent<Rigidbody>().isKinematic = false;
                    meshObjects[randomRemove].GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * velocity, ForceMode.VelocityChange);
                }
                damage6Done = true;
                return;
            }
        }   
    }
}
