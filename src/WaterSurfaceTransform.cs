/*
 * Each frame, snaps this object's height to an HDRP water surface while keeping its x and z.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class WaterSurfaceTransform : MonoBehaviour
{
    public WaterSurface targetSurface;
	private WaterSearchParameters searchParameters;
	private WaterSearchResult searchResult;

    public int numIterations = 8;
    public float error = 0.01f;

    void Update()
    {
        if (targetSurface != null)
			{
				// Create parameters 
				searchParameters = new WaterSearchParameters();
                // Starting from the previous frame's candidate reuses the last solution. On the
                // first frame searchResult is default, so the search starts at the origin.
                searchParameters.startPosition = searchResult.candidateLocation;
				searchParameters.targetPosition = gameObject.transform.position;
                searchParameters.error = error;
                searchParameters.maxIterations = numIterations;

				// Execute the search
				if (targetSurface.FindWaterSurfaceHeight(searchParameters, out searchResult))
				{
					gameObject.transform.position = new Vector3(gameObject.transform.position.x, searchResult.height, gameObject.transform.position.z);
				}
			}
    }
}
