/*
 * Moves the local player's camera rig and finds the terrain point under the cursor. Update pans
 * when the mouse touches a screen edge, and the input controller calls MoveCamera and CameraHeight
 * each frame with action values. Every move clamps x and z to ±panLimit and height to
 * cameraHeightMin..cameraHeightMax. Each Update also raycasts the cursor against terrainMask into
 * terrainHitPoint, which building placement reads. Start claims the static instance, and on copies
 * that are not the local player it turns off their camera and audio listener.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class PlayerCamera : NetworkBehaviour
{
    public static PlayerCamera instance;
    [SerializeField]
    private float panSpeed = 20f;
    [SerializeField]
    private float panBorderThickness = 10f;
    [SerializeField]
    private Vector2 panLimit = new Vector2(9999, 9999);
    [SerializeField]
    private float scrollSpeed = 20f;
    [SerializeField]
    private float cameraHeightMax = 100f;
    [SerializeField]
    private float cameraHeightMin = 20f;

    [SerializeField]
    private bool allowMouseMovement;

    [SerializeField]
    private LayerMask terrainMask;

    /// <summary>
    /// Used for every cursor ray here and by the input and selection controllers through instance.
    /// </summary>
    public Camera playerCamera;
    public Vector3 terrainHitPoint;

    /// <summary>
    /// In a built player, edge panning starts on; in the editor it keeps its serialized value. Both
    /// branches of the loop end it, so the body runs once and then waits 0.1 s.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        if (!Application.isEditor)
        {
            allowMouseMovement = true;
        }
        
        bool loop = true;
        float current = 0f;
        int maxTime = 15;
        while (loop)
        {
            if (IsLocalPlayer && (NetworkManager.Singleton.IsConnectedClient || IsHost))
            {
                instance = this;
                Cursor.visible = true;
                loop = false;
            }
            else
            {
                if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsConnectedClient)
                {
                    // Also claims instance when there is no connected client, so the camera works
                    // outside a networked session.
                    instance = this;
                }
                else
                {
                    // Copies that belong to other players lose their camera and listener, so only
                    // one view renders and only one listener hears.
                    gameObject.GetComponentInChildren<Camera>().enabled = false;
                    gameObject.GetComponentInChildren<AudioListener>().enabled = false;
                }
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
            Raycast();
            if (allowMouseMovement)
            {
                Vector3 pos = transform.position;

                // With panBorderThickness 10 on a 1080-pixel screen, a cursor at y ≥ 1070 pans +z
                // by panSpeed*deltaTime, e.g. 20 * 0.016 = 0.32 units per frame.
                if (Input.mousePosition.y >= Screen.height - panBorderThickness)
                {
                    pos.z += panSpeed * Time.deltaTime;
                }
                if (Input.mousePosition.y <= panBorderThickness)
                {
                    pos.z -= panSpeed * Time.deltaTime;
                }
                if (Input.mousePosition.x <= panBorderThickness)
                {
                    pos.x -= panSpeed * Time.deltaTime;
                }
                if (Input.mousePosition.x >= Screen.width - panBorderThickness)
                {
                    pos.x += panSpeed * Time.deltaTime;
                }

                // The same clamp is used in MoveCamera, so both kinds of panning share the
                // ±panLimit box.
                pos.x = Mathf.Clamp(pos.x, -panLimit.x, panLimit.x);
                pos.z = Mathf.Clamp(pos.z, -panLimit.y, panLimit.y);

                transform.position = pos;
            }
        }
    }
    /// <summary>
    /// Moves the player camera forward, backward, left or right (based on inputted vector2)
    /// </summary>
    /// <param name="moveVector"></param>
    /// <param name="deltaTime"></param>
    public void MoveCamera(Vector2 moveVector, float deltaTime)
    {
        Vector3 pos = transform.position;

        // Only the sign of each component counts, so a partial analog input pans at the full
        // panSpeed.
        if (moveVector.y > 0) //Forward
        {
            pos.z += panSpeed * deltaTime;
        }
        if (moveVector.y < 0) //Backward
        {
            pos.z -= panSpeed * deltaTime;
        }
        if (moveVector.x < 0) //Left
        {
            pos.x -= panSpeed * deltaTime;
        }
        if (moveVector.x > 0) //Right
        {
            pos.x += panSpeed * deltaTime;
        }

        pos.x = Mathf.Clamp(pos.x, -panLimit.x, panLimit.x);
        pos.z = Mathf.Clamp(pos.z, -panLimit.y, panLimit.y);

        transform.position = pos;
    }

    /// <summary>
    /// Moves the player camera up or down (based on inputted vector2 - only y value is used, rest is ignored)
    /// </summary>
    /// <param name="moveVector"></param>
    /// <param name="deltaTime"></param>
    public void CameraHeight(Vector2 moveVector, float deltaTime)
    {
        Vector3 pos = transform.position;
        if (moveVector.y > 0)
        {
            // Speed is scaled by 100: with scrollSpeed 20 and deltaTime 0.016, one frame moves 32
            // units, well over half of the default 20..100 range.
            pos.y += scrollSpeed * 100 * deltaTime;
        }
        if (moveVector.y < 0)
        {
            pos.y -= scrollSpeed * 100 * deltaTime;
        }
        pos.y = Mathf.Clamp(pos.y, cameraHeightMin, cameraHeightMax);

        transform.position = pos;
    }

    private void Raycast()
    {
        RaycastHit hit;
        if (Physics.Raycast(playerCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, terrainMask))
        {
            // Read each frame by the building ghost, which follows this point.
            terrainHitPoint = hit.point;
        }
        else
        {
            // A miss sets the point to the world origin, so a ghost following it jumps there.
            terrainHitPoint = Vector3.zero;
        }
    }

    /// <summary>
    /// Flips edge panning on each performed event; the context is not read.
    /// </summary>
    public void ToggleMouseMovement(InputAction.CallbackContext context)
    {
        if (allowMouseMovement)
        {
            allowMouseMovement = false;
        }
        else
        {
            allowMouseMovement = true;
        }
    }
}
