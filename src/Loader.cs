/*
 * Loading screen kept as a per-product prefab. The static methods create the loader or reuse an
 * existing one and give it a target level. Start keeps it alive across scene loads, fades it in,
 * and then loads the level. A finishLoading loader appears fully opaque at once, so a scene can
 * show the screen before hiding it. Hide waits until Start has finished, unloads assets, fades out
 * and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System;
using Braveland;
using Braveland.GameData;

public class Loader : MonoBehaviour
{
	public Loader()
	{
	}
	
	/// <summary>
	/// Sprite names; Awake picks one at random for the image.
	/// </summary>
	private static readonly string[] images = new string[]
	{
		"farmer", "magician", "robber", "ogrr", "swordman"
	};
	
	public PPOpacityController opacityController;
	public PPBackgroundArea background;
	public PPSprite image;
	public PPSpriteBundle spriteBundle;
	public Camera camera;
	private string levelToLoad;
	private bool finishLoading;
	private bool hiding;
	private bool started;
	
	/// <summary>
	/// The new loader fades in during its Start and then loads `levelName`.
	/// </summary>
	public static void LoadLevel(string levelName)
	{
		var asset = Resources.Load(ProductsManager.CurrentProduct.LoaderPath);
		var loaderObj = (GameObject)Instantiate(asset, Vector3.zero, Quaternion.identity);
		var loader = loaderObj.GetComponent<Loader>();
		loader.levelToLoad = levelName;
	}
	
	/// <summary>
	/// Same prefab flow but with the main loader prefab; returns the LoaderMain component on the
	/// created object.
	/// </summary>
	public static LoaderMain LoadMain(string levelName)
	{
		var asset = Resources.Load(ProductsManager.CurrentProduct.MainLoaderPath);
		var loaderObj = (GameObject)Instantiate(asset, Vector3.zero, Quaternion.identity);
		var loader = loaderObj.GetComponent<Loader>();
		loader.finishLoading = false;
		loader.levelToLoad = levelName;
		return loader.GetComponent<LoaderMain>();
	}
	
	/// <summary>
	/// Reuses any loader already in the scene; otherwise it creates one already opaque, with no
	/// level to load, ready for Hide.
	/// </summary>
	public static Loader FinishLoading()
	{
		Loader loader = (Loader)FindObjectOfType(typeof(Loader));
		if (loader == null)
		{
			var asset = Resources.Load(ProductsManager.CurrentProduct.LoaderPath);
			var loaderObj = (GameObject)Instantiate(asset, Vector3.zero, Quaternion.identity);
			loader = loaderObj.GetComponent<Loader>();
			loader.finishLoading = true;
		}
		return loader;
	}
	
	public static LoaderMain FinishLoadingMain()
	{
		LoaderMain loader = (LoaderMain)FindObjectOfType(typeof(LoaderMain));
		if (loader == null)
		{
			var asset = Resources.Load(ProductsManager.CurrentProduct.MainLoaderPath);
			var loaderObj = (GameObject)Instantiate(asset, Vector3.zero, Quaternion.identity);
			loader = loaderObj.GetComponent<LoaderMain>();
			loader.finishLoading = true;
		}
		return loader;
	}
	
	/// <summary>
	/// Runs DoHide by name; a second call while hiding returns at once.
	/// </summary>
	public YieldInstruction Hide()
	{
		return StartCoroutine("DoHide");
	}
	
	private void Awake()
	{
		// Half the screen height in pixels, halved again on retina: 1080 gives 540, or 270 on
		// retina.
		var newSize = 0.5f * Screen.height;
		if (PPGraphicsCore.current.isRetina)
			newSize *= 0.5f;
		if (image != null && !Mathf.Approximately(camera.orthographicSize, newSize))
		{
			// Computed before the camera size changes below; scaling the image and its position by
			// new/old size keeps it at the same place in view.
			var factor = newSize / camera.orthographicSize;
			var trans = image.transform;
			trans.localScale = new Vector3(factor, factor, 1f);
			var pos = trans.position;
			pos.x *= factor;
			pos.y *= factor;
			trans.position = pos;
		}
		
		ConfigureBackground(newSize);
		
		camera.orthographicSize = newSize;
		// Chosen only after the camera is set up, and only when an image is assigned.
		if (image != null)
			image.startSprite = images[UnityEngine.Random.Range(0, images.Length)];
	}
	
	protected virtual void ConfigureBackground(float newSize)
	{
		var aspect = 1f;
		// Camera aspect relative to a 1364:768 reference: a 4:3 view gives about 0.75, so the UV
		// rect spans the middle 75% horizontally, starting near 0.125.
		var camAspect = camera.aspect / (1364f / 768f);
		background.uvArea = new Rect(0.5f * (1f - camAspect), 0.5f * (1f - aspect), camAspect, aspect);
		background.size = new Vector2(2f * newSize * camera.aspect, 2f * newSize);
		
		// f is UV per world unit; widening the UV rect by f on each side and the size by 2 units
		// below adds one unit of margin without changing the mapping.
		var f = background.uvArea.width / background.size.x;
		background.uvArea.x -= f;
		background.uvArea.width += 2f * f;
		f = background.uvArea.height / background.size.y;
		background.uvArea.y -= f;
		background.uvArea.height += 2f * f;
		
		background.size.x += 2f;
		background.size.y += 2f;
	}
	
	private IEnumerator Start()
	{
		// Persists across the level load it triggers, until DoHide destroys it.
		DontDestroyOnLoad(gameObject);
		Screen.showCursor = false;
		
		// Already-opaque mode: skips the fade and, when a level is set, loads it after one frame.
		if (finishLoading)
		{
			background.opacity = 1.0f;
			opacityController.opacity = 1.0f;
			if (!String.IsNullOrEmpty(levelToLoad))
			{
				yield return null;
				ProductsManager.LoadLevel(levelToLoad);
			}
			started = true;
			yield break;
		}
		
		{
			// Yields a frame each time Utilities.WaitFps returns true, before the fade starts.
			int counter = 0;
			while (Utilities.WaitFps(ref counter))
			{
				yield return null;
			}
		}
		
		var time = 0.0f;
		opacityController.opacity = 0.0f;
		while (time < 0.3f)
		{
			// Background fades over 0.3 s and content from 0.05 s to 0.3 s: at 0.175 s the
			// background is at about 0.58 and the content at 0.5.
			background.opacity = time / 0.3f;
			if (time > 0.05f)
			{
				opacityController.opacity = (time - 0.05f) / 0.25f;
				if (time >= 0.3f)
					opacityController.opacity = 1f;
			}
			yield return null;
			time += Time.deltaTime;
		}
		// Forced to full opacity, since the last frame's time can end short of 0.3 s.
		background.opacity = 1f;
		opacityController.opacity = 1f;

		// The level loads only after the screen is fully opaque.
		if (!String.IsNullOrEmpty(levelToLoad))
			ProductsManager.LoadLevel(levelToLoad);
		else
			Debug.LogWarning("No level to load");
		
		started = true;
	}
	
	private IEnumerator DoHide()
	{
		if (hiding)
			yield break;
		
		hiding = true;
		
		// Keeps the fade-out from starting before Start has finished loading.
		while (!started)
			yield return null;
		
		Screen.showCursor = true;
		
		{
			int counter = 0;			
			// Releases the loader's own sprites first, so that UnloadUnusedAssets can free them
			// before the fade-out.
			if (spriteBundle != null)
				spriteBundle.RequireUnload();
			background.RequireUnload();
			yield return Resources.UnloadUnusedAssets();
			GC.Collect();
			yield return null;
			
			while (Utilities.WaitFps(ref counter))
			{
				yield return null;
			}
		}
		
		// Fades out over 0.4 s; the content fades over the first 0.3 s, then it is clamped to 0.
		var time = 0.4f;
		while (time > 0f)
		{
			background.opacity = time / 0.4f;
			if (time > 0.1f)
				opacityController.opacity = (time - 0.1f) / 0.3f;
			yield return null;
			time -= Time.deltaTime;
		}
		opacityController.opacity = 0f;
		background.opacity = 0f;
		
		// Destroying the object ends its DontDestroyOnLoad lifetime; a later call creates a new
		// loader.
		Destroy(gameObject);
	}
}
