/*
 * Checks where a building ghost can go while the player is in build mode. Each frame it tints the
 * ghost green or red and sets PlayerBuildingController.canPlace. A spot is valid when three things
 * hold. The terrain hits under the sample points must differ in height by less than 1.5. The ghost
 * must lie within the build radius of some production building, unless that check is bypassed. No
 * building-layer object outside the exclude list may be nearby. DestroyThis restores normal
 * materials and removes only this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlacementCheck : MonoBehaviour {
    [SerializeField] private LayerMask terrainLayer;
    [SerializeField] private LayerMask buildingLayer;
    [SerializeField] private bool bypassBuildRadius;
    [SerializeField] private List<Transform> points = new List<Transform>();
    
    [SerializeField] public List<GameObject> excludeFromCheck = new List<GameObject>();

    [SerializeField] private float placementRadius;
    private readonly Color32 canPlaceC = Pointers.green;
    private readonly Color32 cantPlaceC = Pointers.red;

    private PlayerBuildingController buildController;
    /// <summary>
    /// The largest allowed height spread, in world units, between the terrain hits under the sample
    /// points.
    /// </summary>
    private readonly float maxDifference = 1.5f;

    private BuildRadius buildRadius;

    private SkinnedMeshRenderer[] meshRenderers;

    private void Start() {
        buildController = PlayerBuildingController.instance;
        meshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        buildRadius = GetComponent<BuildRadius>();

        // Accessing .material creates a material instance per renderer, so these shader values
        // affect only this object.
        foreach (var r in meshRenderers) r.material.SetFloat("_Is_Building", 1f);

        foreach (var r in meshRenderers) r.material.SetFloat("_Building_Alpha", 0.25f);
    }

    private void Update() {
        if (buildController.buildMode) {
            // The && short-circuits, so the overlap query in CheckRadius runs only after the
            // ground and radius checks pass.
            if (GroundCheck() && BuildRadiusCheck() && CheckRadius()) {
                foreach (var r in meshRenderers)
                    r.material.SetColor("_Is_Building_Color", canPlaceC);
                buildController.canPlace = true;
            }
            else {
                foreach (var r in meshRenderers)
                    r.material.SetColor("_Is_Building_Color", cantPlaceC);
                buildController.canPlace = false;
            }
        }
    }

    private bool GroundCheck() {
        var highestPoint = float.MinValue;
        var lowestPoint = float.MaxValue;
        foreach (var p in points) {
            // Points with no terrain below are ignored. If no point hits, the extremes stay at
            // MinValue and MaxValue, their difference is negative, and the check passes.
            if (Physics.Raycast(p.position, Vector3.down, out var hit,
                    Mathf.Infinity, terrainLayer)) {
                highestPoint = Mathf.Max(highestPoint, hit.point.y);
                lowestPoint = Mathf.Min(lowestPoint, hit.point.y);
            }
        }

        // For example, hits at y 10.2 and 11.0 differ by 0.8 and pass, while hits at 10.0 and 11.6
        // differ by 1.6 and fail.
        return highestPoint - lowestPoint <
               maxDifference;
    }

    private bool BuildRadiusCheck() {
        foreach (var b in PlayerSelectionController.instance.avaliableBuildings) {
            if (b.buildingType == BuildingType.Production) {
                var radius = b.GetComponent<BuildRadius>();
                if (radius) {
                    var dist = Vector3.Distance(radius.renderer.transform.position,
                        buildController.buildingGhost.transform
                            .position);
                    // The effective radius scales with the renderer's x scale, so a radius of 5 at
                    // scale 2 reaches 10 units from the centre.
                    var radiusSize = radius.radius * radius.renderer.transform
                        .localScale.x;
                    if (radiusSize >= dist) return true;
                }
            }
        }

        // Reached when no production building covers the ghost, so the bypass flag decides alone.
        return bypassBuildRadius;
    }

    private bool CheckRadius() {
        var objects =
            Utilities.GetGameObjectsInRadius(transform.position, placementRadius,
                buildingLayer);

        // Listed objects are dropped from the results so they do not count as obstructions.
        foreach (var obj in excludeFromCheck) {
            if (objects.Contains(obj))
                objects.Remove(obj);
        }

        if (objects.Count > 0)
            return false;

        return true;
    }

    public void DestroyThis() {
        // The renderers are fetched again rather than taken from the cached array, so this also
        // works if Start never ran.
        meshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (var r in meshRenderers) r.material.SetFloat("_Is_Building", 0f);

        foreach (var r in meshRenderers) r.material.SetFloat("_Building_Alpha", 1f);
        // Destroys only this component; the GameObject and its renderers remain, now fully opaque.
        Destroy(this);
    }
}
