/*
 * Turns a floating bar to face the player camera each frame, then fills and tints it from the
 * health of an assigned unit or building.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_HealthBar : MonoBehaviour
{
	[SerializeField] private Unit unit;
	[SerializeField] private Building building;
	[SerializeField] private Image progressBar;
	[SerializeField] private ColorRange[] colorRanges;

	/// <summary>
	/// Kept between frames, so if neither a unit nor a building is assigned, the bar keeps its last
	/// fill.
	/// </summary>
	private float value;

    private void Update()
    {
		// Copies the camera's forward and up directions, so the bar stays parallel to the screen
		// rather than pointing at the camera.
		transform.LookAt(transform.position + (PlayerCamera.instance.playerCamera.transform.rotation * Vector3.forward), PlayerCamera.instance.playerCamera.transform.rotation * Vector3.up);

		// Health is divided by 100, so 100 health is a full bar and 50 health is half.
		if (unit)
			value = unit.health.Value / 100f;

		// Checked second, so a building overrides a unit when both are set.
		if (building)
			value = building.health.Value / 100f;

		progressBar.fillAmount = value;
		progressBar.color = GetColor();
    }

	private Color GetColor()
	{
		ColorRange[] ranges = colorRanges;
		// The first range containing the value wins, so where one range's max equals the next
		// range's min, the shared bound goes to the earlier entry.
		for (int i = 0; i < ranges.Length; i++)
		{
			if (value >= ranges[i].min && value <= ranges[i].max)
				return ranges[i].color;
		}
		// White is used when no range covers the value.
		return Color.white;
	}
}
