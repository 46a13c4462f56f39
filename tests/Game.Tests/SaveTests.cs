using System.IO;
using Mibelia;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
    [Fact]
    public void SaveControllerWritesTheGameSaveAndReadsItBack()
    {
        Boot();
        var saver = SaveController.instance;
        saver.gameSave.rank = 7;
        saver.gameSave.volumeAmount = 0.25f;
        saver.SaveToDisk();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "gamesave.xml")));

        saver.gameSave = new GameSave();
        saver.LoadFromDisk();
        Assert.Equal(7, saver.gameSave.rank);
        Assert.Equal(0.25f, saver.gameSave.volumeAmount);
    }
}
