/*
 * Saves a PNG screenshot into a screenshots folder under Application.dataPath when K is pressed or
 * TakeHiResShot is called; LateUpdate checks the request flag and clears it once per frame.
 */
using UnityEngine;

public class HighResScreenShots : MonoBehaviour
{
	bool takeHiResShot = false;

	public int resWidth = 2550;
	public int resHeight = 3300;

	private Camera _camera;

	public static string ScreenShotName(int width, int height) {
		return string.Format("{0}/screenshots/screen_{1}x{2}_{3}.png", 
		                     Application.dataPath, width, height, 
		                     System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}

	public void TakeHiResShot() {
		takeHiResShot = true;
	}

	void LateUpdate()
	{
		takeHiResShot |= Input.GetKeyDown("k");
		if (takeHiResShot)
		{
			// resWidth and resHeight only appear in the file name; the capture is taken at the
			// screen's size.
			string filename = ScreenShotName(resWidth, resHeight);

            ScreenCapture.CaptureScreenshot(filename);

			takeHiResShot = false;
		}
	}
}
