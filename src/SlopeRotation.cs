using UnityEngine;

/* This script rotates an object (assigned to transform point on the bottom of the object) according the ground surface angle */

public class SlopeRotation : MonoBehaviour
{
    [SerializeField]
    private LayerMask terrainMask;
    
    // Update is called once per frame
    void FixedUpdate()
    {   
        RaycastHit raycastHit;
        if(Physics.Raycast(transform.position, -transform.up, out raycastHit, 1f, terrainMask)) {  //make sure to adapt this line if you are using tags instead of layers or if your terrain has objects placed on it
            Vector3 normal = raycastHit.normal;
            Quaternion targetRotation = Quaternion.FromToRotation(transform.up, normal) * transform.rotation;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, 100f * Time.fixedDeltaTime);
        }
    }
}
