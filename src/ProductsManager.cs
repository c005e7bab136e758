using UnityEngine;

public static class ProductsManager
{
	/// <summary>
	/// This build is product 2, whose data classes are Book3.GameData.
	/// </summary>
	public static int CurrentProductId
	{
		get { return 2; }
	}

	public static ProductInfo CurrentProduct
	{
		get { return _currentProduct; }
	}

	public static void LoadLevel(string levelName)
	{
		Application.LoadLevel(levelName);
	}

	private static readonly ProductInfo _currentProduct = new ProductInfo
	{
		LoaderPath = "Loader",
		MainLoaderPath = "LoaderMain"
	};
}

public class ProductInfo
{
	/// <summary>
	/// Resources paths of the loader prefabs.
	/// </summary>
	public string LoaderPath;
	public string MainLoaderPath;
}
