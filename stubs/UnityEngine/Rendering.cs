// Stand-in for the engine's rendering and animation components (UnityEngine): nothing is drawn,
// and an animation plays a blank clip, since clips are art.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public float aspect
		{
			get { return Screen.width / (float)Screen.height; }
		}

		/// <summary>
		/// For an orthographic camera looking along z.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var center = transform.position;
			return new Vector3(
				center.x + (position.x / Screen.width * 2f - 1f) * orthographicSize * aspect,
				center.y + (position.y / Screen.height * 2f - 1f) * orthographicSize,
				center.z + position.z);
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		private Material _material;

		/// <summary>
		/// The renderer's own material, made on first use.
		/// </summary>
		public Material material
		{
			get { return _material ?? (_material = new Material()); }
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetFloat(string propertyName, float value)
		{
			floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			return floats.TryGetValue(propertyName, out value) ? value : 0f;
		}
	}

	public sealed class Animation : Behaviour
	{
		/// <summary>
		/// The length of the blank clip, in seconds.
		/// </summary>
		public float length = 1f;
		private float _remaining;

		public bool isPlaying
		{
			get { return _remaining > 0f; }
		}

		public bool Play()
		{
			_remaining = length;
			return true;
		}

		public void Stop()
		{
			_remaining = 0f;
		}

		private void Update()
		{
			_remaining -= Time.deltaTime;
		}
	}

	public class ScriptableObject : Object
	{
	}
}
