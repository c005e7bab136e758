/*
 * Startup step that applies the screen resolution, then moves to the next scene in build order.
 */
using UnityEngine;
using System.Collections;

public class InitGraphicsScreen : MonoBehaviour
{
	public InitGraphicsScreen()
	{
	}
	
	private IEnumerator Start()
	{
		// The frame yields before and after the resolution change let it take effect before the
		// next scene loads.
		yield return null;
		
		ChangeResolutionScreen.ConfigureResolution();		
		
		yield return null;
		
		Application.LoadLevel(Application.loadedLevel + 1);
	}
}
