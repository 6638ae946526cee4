/*
 * Draws a flat circle of the given radius in the XZ plane with a LineRenderer once in Start, then
 * shows or hides it every frame according to displayCircle.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class BuildRadius : MonoBehaviour
{
  public LineRenderer renderer;
  public bool displayCircle = false;

  [SerializeField]
  private Material material;

  [Range(.1f, 2500f)]
  public float radius = 1.0f;

  [SerializeField]
  [Range(32, 256)] 
  private int numSegments = 128;

  private void Start()
  {
    DoRenderer();
    renderer.material = material;
  }

  private void Update()
  {
    if (displayCircle)
    {
      renderer.enabled = true;
    } else
    {
      renderer.enabled = false;
    }
  }

  private void DoRenderer()
  {
    renderer.positionCount = numSegments + 1;
    renderer.loop = true;

    // Angle step between points: with the default 128 segments theta is about 0.049 rad, and the
    // extra point at index 128 lands back at 2π, closing the ring.
    float theta = (2 * Mathf.PI) / numSegments;
    float angleRad = 0f;

    for (int i = 0; i < (numSegments + 1); i++)
    {
      float x = Mathf.Sin(angleRad) * radius;
      float z = Mathf.Cos(angleRad) * radius;

      renderer.SetPosition(i, new Vector3(x, 0, z));
      angleRad += theta;
    }
  }
}
