/*
 * Persists IPersistentData records through a SaveStorage backend that stores encrypted JSON in
 * Steam remote storage. Save only queues a record, and LateUpdate writes each queued record once
 * at the end of the frame under a key built from its DataId and, for slotted data, currentSlot.
 * Load and ReloadSlotData read back through the same key scheme, and SteamStorage appends ".dat"
 * to every name. SteamStorage also reads a local fallback directory for files not yet in the
 * cloud, and remembers in PlayerPrefs which names it has seen in the cloud, so deleted cloud files
 * are not restored from the fallback.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using JsonValue = LitJson.JValue;

namespace Braveland.GameData
{
	
	// SaveManager
	
	public class SaveManager : GlobalSingletonBehaviour<SaveManager>
	{
		
		// Public
		
		public int currentSlot { get; set; }
		
		/// <summary>
		/// While false, queued records are kept, not discarded, and are written on the first
		/// LateUpdate after it is set back to true.
		/// </summary>
		public bool storeEnabled
		{
			get { return !_saveDisabled; }
			set { _saveDisabled = !value; }
		}
		
		public SaveManager()
		{
			
		}

		/// <summary>
		/// Slot first, then name: slot 1 and "Save2" give "1-Save2", stored by SteamStorage as
		/// "1-Save2.dat".
		/// </summary>
		public static string MakeSlotName(string name, int slot)
		{
			return slot.ToString() + "-" + name;
		}
		
		protected override void DoAwake()
		{
			// The storage exists only after Awake, so reads and writes before then have no
			// backend.
			_storage = new SteamStorage(PPTech.PlatformUtilities.saveDataDirectory);
			_storage.Initialize();
		}

		protected override void DoDestroy()
		{
			_storage.Dispose();
		}

		public void AddSlot(IPersistentData slot)
		{
			if (slot == null)
				return;
			// Only slotted records are accepted, so every entry in _loadedSlots can be re-read by
			// slot name in ReloadSlotData.
			if (!slot.HasSlot)
				throw new InvalidOperationException("Provided data is not slotted");
			
			_loadedSlots.Add(slot);
		}

		public void Save(IPersistentData data)
		{
			// Local copies are never written, and a record already queued this frame is not queued
			// twice, so repeated Store calls produce one write.
			if (data == null || data.IsLocal || _pendingSave.Contains(data))
				return;
			
			_pendingSave.Add(data);
		}
		
		public bool Load(IPersistentData data)
		{
			if (data == null || data.IsLocal)
				return false;
			
			// The key uses currentSlot at the time of the call, so a load after a slot change
			// reads the new slot.
			var key = data.HasSlot ? MakeSlotName(data.DataId, currentSlot) : data.DataId;
			var value = _storage.Read(key);
			// FromElementary receives the value even when nothing was stored, in which case it
			// gets null; the return value tells callers whether data existed.
			data.FromElementary(value);
			return value != null;
		}
		
		// Lateupdate
		
		public void ClearPending()
		{
			_pendingSave.Clear();
		}
		
		private void LateUpdate()
		{
			// LateUpdate runs after all Update calls, so every Save made during the frame is
			// flushed together.
			if (_saveDisabled || _pendingSave.Count == 0)
				return;
			
			// Serialises each record now, not when it was queued, so changes made after Store in
			// the same frame are included.
			for (int i = 0; i < _pendingSave.Count; ++i)
			{
				var data = _pendingSave[i];
				var key = data.HasSlot ? MakeSlotName(data.DataId, currentSlot) : data.DataId;
				_storage.Write(key, data.ToElementary());
			}
			
			_pendingSave.Clear();
		}

		/// <summary>
		/// Writes immediately, ignoring both the pending queue and storeEnabled.
		/// </summary>
		public void Save(string name, JsonValue data)
		{
			_storage.Write(name, data);
		}

		public JsonValue Load(string name)
		{
			return _storage.Read(name);
		}
		
		/// <summary>
		/// Re-reads every registered slotted record from currentSlot; a slot with no file passes
		/// null to FromElementary.
		/// </summary>
		public void ReloadSlotData()
		{
			foreach (var data in _loadedSlots)
			{
				data.FromElementary(_storage.Read(MakeSlotName(data.DataId, currentSlot)));
			}
		}
		
		// Private
		
		private bool _saveDisabled;
		private SaveStorage _storage;
		/// <summary>
		/// Ordered list so writes happen in queue order; duplicates are kept out by the Contains
		/// check in Save.
		/// </summary>
		private List<IPersistentData> _pendingSave = new List<IPersistentData>(2);
		/// <summary>
		/// Registered slotted records; a set, so adding the same record twice keeps one entry.
		/// </summary>
		private HashSet<IPersistentData> _loadedSlots = new HashSet<IPersistentData>();
	}
	
	// SaveStorage
	
	public abstract class SaveStorage : IDisposable
	{
		/// <summary>
		/// Returns null for a missing or unreadable record; a null `data` in Write means delete.
		/// </summary>
		public abstract JsonValue Read(string name);
		public abstract void Write(string name, JsonValue data);

		public virtual void Initialize()
		{
		}
		
		public virtual void Dispose()
		{
		}
	}
	
	// SteamStorage
	
	public class SteamStorage : SaveStorage
	{
		private const string SaveFileExtension = ".dat";
		
		public SteamStorage(string fallbackDirectory)
		{
			// One DES instance is shared by BytesToJson and JsonToBytes for the object's lifetime,
			// until Dispose releases it.
			des = System.Security.Cryptography.DES.Create();
			des.Key = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
			des.IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			
			// Normalises to forward slashes with one trailing slash so file names can be appended
			// directly; an empty directory stays empty.
			this.fallbackDirectory = fallbackDirectory.Trim().Replace('\\', '/');
			if (this.fallbackDirectory.Length > 0 && this.fallbackDirectory[this.fallbackDirectory.Length - 1] != '/')
				this.fallbackDirectory += '/';
		}

		public override void Initialize()
		{
			// Restores the list of names known to exist in the cloud; a missing or unparseable
			// value leaves an empty list.
			var files = PlayerPrefs.GetString("SteamCloudFiles");
			if (!String.IsNullOrEmpty(files))
			{
				try
				{
					cloudFiles = JsonValue.ReadJson(new LitJson.JsonReader(files)) as LitJson.JArray;
				}
				catch
				{
				}
			}
			if (cloudFiles == null)
				cloudFiles = new LitJson.JArray();
		}
		
		/// <summary>
		/// Steps: use the cloud file if present; otherwise, if the name was already seen in the
		/// cloud, treat it as deleted; otherwise migrate from the fallback directory.
		/// </summary>
		public override JsonValue Read(string name)
		{
			var fileName = name + SaveFileExtension;
			
			if (!Steamworks.SteamRemoteStorage.FileExists(fileName))
			{
				// A known name missing from the cloud means it was deleted there, so the fallback
				// copy is not restored.
				if (CheckCloudFile(fileName))
					return null;
				
				var fallback = FallbackRead(fileName);
				// The name is recorded if the fallback has no file, or if the fallback bytes were
				// uploaded; a failed upload leaves it unrecorded so the next Read tries the
				// fallback again.
				if (fallback == null || Steamworks.SteamRemoteStorage.FileWrite(fileName, fallback, fallback.Length))
					UpdateCloudFile(fileName);
				return fallback != null ? BytesToJson(fallback) : null;
			}
			
			UpdateCloudFile(fileName);
			
			var size = Steamworks.SteamRemoteStorage.GetFileSize(fileName);
			var bytes = new byte[size];
			var sizeRead = Steamworks.SteamRemoteStorage.FileRead(fileName, bytes, size);
			// A zero-byte read returns null, while a partial read throws with expected and actual
			// sizes.
			if (sizeRead != size)
			{
				if (sizeRead == 0)
				{
					return null;
				}
				throw new Exception(String.Format("Unable to read cloud save {0}: {1} expected, {2} read",
				                                  fileName, size, sizeRead));
			}
			return BytesToJson(bytes);
		}
		
		public override void Write(string name, JsonValue data)
		{
			var fileName = name + SaveFileExtension;
			
			// A null value deletes the cloud file; the name is recorded when no file exists or the
			// delete succeeds.
			if (data == null)
			{
				if (!Steamworks.SteamRemoteStorage.FileExists(fileName) || 
				    Steamworks.SteamRemoteStorage.FileDelete(fileName))
				{
					UpdateCloudFile(fileName);
				}
				return;
			}
			
			var bytes = JsonToBytes(data);
			// Round-trips the encrypted bytes and skips the write if they do not decrypt back to
			// JSON, which also covers a null from JsonToBytes.
			if (BytesToJson(bytes) == null)
				return;
			
			if (Steamworks.SteamRemoteStorage.FileWrite(fileName, bytes, bytes.Length))
				UpdateCloudFile(fileName);
		}
		
		/// <summary>
		/// After this des is null, so further encrypt or decrypt calls fail inside the try blocks
		/// and return null.
		/// </summary>
		public override void Dispose()
		{
			if (des != null)
			{
				des.Dispose();
				des = null;
			}
		}

		// Private

		private JsonValue BytesToJson(byte[] bytes)
		{
			// Any failure, whether bad padding, truncated data or invalid JSON, is swallowed and
			// returned as null.
			if (bytes == null || bytes.Length == 0)
				return null;
			try
			{
				using (var ms = new System.IO.MemoryStream(bytes))
					using (var transform = des.CreateDecryptor())
						using (var cs = new System.Security.Cryptography.CryptoStream(ms, transform, System.Security.Cryptography.CryptoStreamMode.Read))
							using (var sr = new System.IO.StreamReader(cs))
				{
					return JsonValue.ReadJson(new LitJson.JsonReader(sr));
				}
			}
			catch
			{
				return null;
			}
		}

		private byte[] JsonToBytes(JsonValue value)
		{
			if (value == null)
				return null;
			try
			{
				using (var ms = new System.IO.MemoryStream(0x10000))
				{
					using (var transform = des.CreateEncryptor())
						using (var cs = new System.Security.Cryptography.CryptoStream(ms, transform, System.Security.Cryptography.CryptoStreamMode.Write))
							using (var sw = new System.IO.StreamWriter(cs, System.Text.Encoding.UTF8))
					{
						var writer = new LitJson.JsonWriter(sw);
						// Validation is turned off, so the value is written as it is without
						// JsonWriter's structure checks.
						writer.Validate = false;
						LitJson.JValue.WriteJson(value, writer);
					}
					// Called after the crypto stream's using block closes, so the final padded
					// block is already flushed; ToArray still works on the closed MemoryStream.
					return ms.ToArray();
				}
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// Returns the raw encrypted bytes, or null when the file is absent.
		/// </summary>
		private byte[] FallbackRead(string fileName)
		{
			var path = fallbackDirectory + fileName;
			if (!System.IO.File.Exists(path))
				return null;
			return System.IO.File.ReadAllBytes(path);
		}

		/// <summary>
		/// Case-insensitive scan, so "1-Save.dat" and "1-SAVE.DAT" count as the same name.
		/// </summary>
		private bool CheckCloudFile(string filename)
		{
			for (int i = cloudFiles.Count - 1; i >= 0; i--)
			{
				if (String.Equals(cloudFiles[i].String(), filename, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the name only if absent, then saves the whole list to PlayerPrefs at once.
		/// </summary>
		private void UpdateCloudFile(string filename)
		{
			for (int i = cloudFiles.Count - 1; i >= 0; i--)
			{
				if (String.Equals(cloudFiles[i].String(), filename, StringComparison.OrdinalIgnoreCase))
					return;
			}
			cloudFiles.Add(filename);
			PlayerPrefs.SetString("SteamCloudFiles", cloudFiles.ToJson());
			PlayerPrefs.Save();
		}

		private System.Security.Cryptography.DES des;
		private string fallbackDirectory;
		private LitJson.JArray cloudFiles;
	}
}
