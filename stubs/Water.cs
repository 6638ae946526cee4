// Stand-in for HDRP's water (UnityEngine.Rendering.HighDefinition): a WaterSurface is flat water at the height
// of its transform, and the height search answers with that height.
using UnityEngine;

namespace UnityEngine.Rendering.HighDefinition
{
    public class WaterSurface : MonoBehaviour
    {
        public bool FindWaterSurfaceHeight(WaterSearchParameters wsp, out WaterSearchResult wsr)
        {
            float height = transform.position.y;
            wsr = new WaterSearchResult { height = height, candidateLocation = new Vector3(wsp.targetPosition.x, height, wsp.targetPosition.z) };
            return true;
        }
    }

    public struct WaterSearchParameters
    {
        public Vector3 startPosition;
        public Vector3 targetPosition;
        public float error;
        public int maxIterations;
    }

    public struct WaterSearchResult
    {
        public float height;
        public Vector3 candidateLocation;
    }
}
