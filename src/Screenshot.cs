/*
 * Renders the camera into an off-screen width x height texture, copies the pixels into a
 * Texture2D, and writes them as PNG to Screenshots/Screenshot.png, overwriting the previous shot.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;

public class Screenshot : MonoBehaviour {
	[SerializeField]
	private Camera camera;

	[Header("References")]
	[SerializeField]
	private int width = 1920;
	[SerializeField]
	private int height = 1080;

#region public methods
	[ContextMenu("Take Screenshot")]
	public void TakeScreenshot() {
		var directory = Utilities.GetDataDirectory("/Screenshots");
		var filename = string.Format("{0}/Screenshot.png", directory);

		var rt = new RenderTexture(width, height, 24);
		camera.targetTexture = rt;
		Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
		camera.Render();
		// ReadPixels copies from the active render texture, so this must be set after rendering
		// and before the read.
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		camera.targetTexture = null;
		RenderTexture.active = null;
		Destroy(rt);
		byte[] bytes = screenShot.EncodeToPNG();
		Destroy(screenShot);
		File.WriteAllBytes(filename, bytes);
		Debug.Log(string.Format("Screenshot: {0}", filename));
	}
	#endregion
}
