/*
 * Checks saving through the cloud folder. Store only marks a save as pending, and a later frame
 * writes it to "<slot>-Save2.dat". Save.Reload after Engine.Reset reads it back, and files not in
 * the expected form read as missing. The SaveManager picks the slot and can hold, drop or delay
 * writes. Local files are uploaded on a run with the client present, while SystemData writes at
 * once to a file without a slot.
 */
using System.IO;
using Braveland.GameData;
using LitJson;
using Steamworks;
using UnityEngine;
using Xunit;

public class SaveTests : TestBase
{
    /// <summary>
    /// Builds a path inside the cloud folder.
    /// </summary>
    private string Cloud(string name)
    {
        return Path.Combine(SteamHost.cloudFolder, name);
    }

    public SaveTests()
    {
        // This body runs after TestBase has already reloaded the save, so in the first run
        // Save.Current was loaded before the client started.
        _ = SteamManager.current;
    }

    /// <summary>
    /// Starts the client before the save system, as the game does.
    /// </summary>
    private static void NewRun()
    {
        Engine.Reset();
        _ = SteamManager.current;
        Save.Reload();
    }

    [Fact]
    public void StoredSaveIsWrittenOnceEncryptedAndReadInTheNextRun()
    {
        var save = Save.Current;
        save.Player.Level = 5;
        save.Variables.Data["gold"] = 10;
        // The world-map calls nest under "nodes" -> node -> "events", "enabled" and "scripts" in
        // the JSON checked below.
        save.WorldMap.NotifyEvent("village", "won", "boss");
        save.WorldMap.SetEnabled("village", false);
        save.WorldMap.SetScriptEnabled("village", "intro", true);
        save.Store();
        save.Store();
        // Two Store calls with no frame between them write nothing yet.
        Assert.False(File.Exists(Cloud("0-Save2.dat")));

        Step();
        // After one frame the folder holds exactly one file.
        Assert.Equal(new[] { Cloud("0-Save2.dat") }, Directory.GetFiles(SteamHost.cloudFolder));
        // The key "gold" does not appear in the written text.
        Assert.DoesNotContain("gold", File.ReadAllText(Cloud("0-Save2.dat")));

        NewRun();
        var loaded = Save.Current;
        // The new run loads a new Save object with the same values.
        Assert.NotSame(save, loaded);
        Assert.Equal(5, loaded.Player.Level);
        Assert.Equal("{\"gold\":10}", loaded.Variables.Data.ToJson());
        Assert.Equal("{\"nodes\":{\"village\":{\"events\":{\"won\":{\"notifications\":[\"boss\"]}},\"enabled\":false,\"scripts\":{\"intro\":{\"enabled\":true}}}}}",
            loaded.WorldMap.data.ToJson());
    }

    [Fact]
    public void SlotsPickTheFileAndWritesCanBeHeldOrDropped()
    {
        var manager = SaveManager.current;
        Save.Current.Player.Level = 3;
        Save.Current.Store();
        Step();

        // Slot 1 has no file yet, so its save starts at level 0.
        manager.currentSlot = 1;
        manager.ReloadSlotData();
        Assert.Equal(0, Save.Current.Player.Level);
        Assert.Equal(3, Save.PeekSaveAtSlot(0).Player.Level);
        // An empty slot peeks as null, not as a new save.
        Assert.Null(Save.PeekSaveAtSlot(2));

        Save.Current.Player.Level = 7;
        // With storing turned off the write stays pending.
        manager.storeEnabled = false;
        Save.Current.Store();
        Step();
        Assert.False(File.Exists(Cloud("1-Save2.dat")));
        // Turning storing back on writes the held save on the next frame.
        manager.storeEnabled = true;
        Step();
        Assert.True(File.Exists(Cloud("1-Save2.dat")));

        // ClearPending drops the level-8 write.
        Save.Current.Player.Level = 8;
        Save.Current.Store();
        manager.ClearPending();
        // The peeked save writes to its own slot 0, not the current slot 1: slot 1 then still
        // reads 7 and slot 0 reads 3.
        Save.PeekSaveAtSlot(0).Store();
        Step();
        manager.ReloadSlotData();
        Assert.Equal(7, Save.Current.Player.Level);
        manager.currentSlot = 0;
        manager.ReloadSlotData();
        Assert.Equal(3, Save.Current.Player.Level);
    }

    [Fact]
    public void LocalSaveIsUploadedOnceWithTheClientAndADeletedCloudFileStaysDeleted()
    {
        Save.Current.Player.Level = 4;
        Save.Current.Store();
        Step();
        // The save becomes a local file only, and the deleted PlayerPrefs leaves no record of
        // earlier uploads.
        File.Move(Cloud("0-Save2.dat"), Path.Combine(folder, "0-Save2.dat"));
        File.Delete(Path.Combine(folder, "PlayerPrefs.json"));

        // With the client off, the level-6 store does not reach the cloud folder.
        SteamHost.running = false;
        NewRun();
        Save.Current.Player.Level = 6;
        Save.Current.Store();
        Step();
        Assert.False(File.Exists(Cloud("0-Save2.dat")));

        SteamHost.running = true;
        NewRun();
        // Once the client runs again, the level-4 local file is the one that loads, it is
        // uploaded, and its name is recorded in SteamCloudFiles.
        Assert.Equal(4, Save.Current.Player.Level);
        Assert.True(File.Exists(Cloud("0-Save2.dat")));
        Assert.Equal("[\"0-Save2.dat\"]", PlayerPrefs.GetString("SteamCloudFiles"));

        // Once uploaded, a cloud file deleted later is not uploaded again from the local copy.
        File.Delete(Cloud("0-Save2.dat"));
        NewRun();
        Assert.Equal(0, Save.Current.Player.Level);
        Assert.False(File.Exists(Cloud("0-Save2.dat")));
    }

    [Fact]
    public void EmptySaveDeletesItsCloudFile()
    {
        Save.Current.Player.Level = 2;
        Save.Current.Store();
        Step();
        // Saving an empty Save over slot 0 removes its file from the cloud folder.
        SaveManager.current.Save(new Save(false, 0, 0));
        Step();
        Assert.False(File.Exists(Cloud("0-Save2.dat")));
    }

    [Fact]
    public void SystemDataIsWrittenAtOnceWithoutSlot()
    {
        SystemData.Current.IsUnlocked = true;
        SystemData.Current.IsTemporaryUnlocked = true;
        // Write needs no frame step to create System.dat.
        SystemData.Current.Write();
        Assert.True(File.Exists(Cloud("System.dat")));

        NewRun();
        var data = new SystemData();
        Assert.True(SaveManager.current.Load(data));
        Assert.True(data.IsUnlocked);
        // IsUnlocked is kept across runs but IsTemporaryUnlocked is not.
        Assert.False(data.IsTemporaryUnlocked);
    }

    [Fact]
    public void CorruptOrEmptyFileReadsAsMissing()
    {
        // Slot 0 holds readable JSON and slot 1 zero bytes; both read as missing.
        Directory.CreateDirectory(SteamHost.cloudFolder);
        File.WriteAllText(Cloud("0-Save2.dat"), "{\"player\":{\"level\":9}}");
        // Slot 1 peeks as null, and slot 0 loads as a fresh save with level 0 and no variables.
        File.WriteAllBytes(Cloud("1-Save2.dat"), new byte[0]);
        Assert.Equal(0, Save.Current.Player.Level);
        Assert.Empty(Save.Current.Variables.Data.ToJson().Trim('{', '}'));
        Assert.Null(Save.PeekSaveAtSlot(1));
    }
}
