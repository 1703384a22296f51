using UnityEngine;
using System;
using System.IO;

// Keeps the player's SaveGame: loads it from the device, saves it there (and in the cloud of Play Game Services,
// when signed in) and resets it. A save from the cloud waits here until the player takes it or keeps his own.
public class ManagedSaveData : ComponentSingleton<ManagedSaveData>
{
    private const int CLOUD_SAVE_KEY = 0;

    private SaveGame save_data_;
    private SaveGame cloud_save_;

    public SaveGame SaveData
    {
        get { return save_data_; }
        set { save_data_ = value; }
    }

    private string savePath
    {
        get { return Application.persistentDataPath + "/savegame.dat"; }
    }

    public void Load()
    {
        save_data_ = new SaveGame();

        bool loaded = false;
        if (File.Exists(savePath))
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(savePath)))
            {
                loaded = save_data_.Load(reader);
            }
        }

        if (!loaded)
        {
            StaticDbg.__LOG("no savegame loaded, starting a new one");
            save_data_ = createSaveGame();
        }
    }

    public void Save()
    {
        if (save_data_ == null)
            return;

        MemoryStream stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            save_data_.Save(writer);
        }
        byte[] data = stream.ToArray();
        File.WriteAllBytes(savePath, data);

        if (SupportsCloudSave())
            PlayGameServices.setCloudDataForKey(CLOUD_SAVE_KEY, data);
    }

    public void ResetSaveData()
    {
        save_data_ = createSaveGame();
        Save();
    }

    // ---- cloud save ----

    // the cloud save is the player's cloud data at Play Game Services
    public bool SupportsCloudSave()
    {
        return PlayGameServices.isSignedIn();
    }

    public void LoadTempSaveFromCloud()
    {
        if (!SupportsCloudSave())
            return;

        GPGManager.reloadDataForKeySucceededEvent += cloudDataLoaded;
        GPGManager.reloadDataForKeyFailedEvent += cloudDataFailed;
        PlayGameServices.loadCloudDataForKey(CLOUD_SAVE_KEY);
    }

    // a cloud save that is not the one on the device waits for the player's decision
    private void cloudDataLoaded(string key)
    {
        cloudDataFailed(string.Empty);

        byte[] data = PlayGameServices.getCloudDataForKey(CLOUD_SAVE_KEY);
        if (data == null)
            return;

        SaveGame cloud_save = new SaveGame();
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
        {
            if (!cloud_save.Load(reader))
                return;
        }

        if (!save_data_.compareWithSave(cloud_save))
            cloud_save_ = cloud_save;
    }

    private void cloudDataFailed(string error)
    {
        GPGManager.reloadDataForKeySucceededEvent -= cloudDataLoaded;
        GPGManager.reloadDataForKeyFailedEvent -= cloudDataFailed;
    }

    public bool HasPendingCloudSave()
    {
        return cloud_save_ != null;
    }

    public DateTime GetCloudSaveDate()
    {
        if (cloud_save_ == null || cloud_save_.SaveTimeStamp == string.Empty)
            return DateTime.MinValue;

        return new DateTime(Convert.ToInt64(cloud_save_.SaveTimeStamp), DateTimeKind.Utc);
    }

    // use the cloud save instead of the local one
    public void SyncWithCloud()
    {
        if (cloud_save_ == null)
            return;

        save_data_ = cloud_save_;
        cloud_save_ = null;
    }

    // keep the local save
    public void DiscardCloudSave()
    {
        cloud_save_ = null;
    }

    // after the save changed, the user's status at the online service follows it
    public void ResetUserStatus()
    {
        SingletonManager.CommunityManager.UpdateUserStatus();
    }

    private SaveGame createSaveGame()
    {
        SaveGame save_game = new SaveGame();
        save_game.version_ = SaveGame.CURRENT_VERSION;
        return save_game;
    }
}
