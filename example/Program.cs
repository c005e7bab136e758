// The engine's part for the game's first scene, which is not in the source: it registers the
// loader prefabs as the asset database would, builds the first scene as the engine would load it,
// and steps frames until the game has loaded the next level.
using System;
using Braveland;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length > 0)
			Application.persistentDataPath = args[0];
		RegisterLoaderPrefabs();

		var coreObject = new GameObject("PPGraphicsCore");
		coreObject.SetActive(false);
		var core = coreObject.AddComponent<PPGraphicsCore>();
		core.configuration = new GraphicsConfiguration();
		coreObject.SetActive(true);
		new GameObject("InitGraphicsScreen").AddComponent<InitGraphicsScreen>();

		for (var frame = 0; frame < 60 && Application.loadedLevel == 0; frame++)
			Engine.Step(1f / 60f);

		Console.WriteLine("resolution " + Screen.width + "x" + Screen.height);
		Console.WriteLine("tags: " + string.Join(", ", core.platformTags));
		Console.WriteLine("loaded level " + Application.loadedLevel);
		return Application.loadedLevel == 1 ? 0 : 1;
	}

	/// <summary>
	/// The two loader prefabs, under the paths of the current product.
	/// </summary>
	public static void RegisterLoaderPrefabs()
	{
		Resources.Add(ProductsManager.CurrentProduct.LoaderPath, BuildLoader<Loader>());
		Resources.Add(ProductsManager.CurrentProduct.MainLoaderPath, BuildLoader<LoaderMain>());
	}

	private static GameObject BuildLoader<T>() where T : Loader
	{
		var root = new GameObject(typeof(T).Name);
		root.SetActive(false);
		var loader = root.AddComponent<T>();
		loader.opacityController = root.AddComponent<PPOpacityController>();
		loader.background = root.AddComponent<PPBackgroundArea>();
		loader.spriteBundle = root.AddComponent<PPSpriteBundle>();

		var camera = new GameObject("Camera");
		camera.transform.parent = root.transform;
		loader.camera = camera.AddComponent<Camera>();
		loader.camera.orthographicSize = 384f;

		var image = new GameObject("Image");
		image.transform.parent = root.transform;
		image.transform.localPosition = new Vector3(200f, -100f, 0f);
		loader.image = image.AddComponent<PPSprite>();
		loader.image.opacityController = loader.opacityController;
		loader.image.spriteBundle = loader.spriteBundle;
		return root;
	}
}
