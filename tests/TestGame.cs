using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using ANovel;
using ANovel.EX;
using Xunit;

// The stand-in and the engine keep their state in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the host does, on a copy of the shipped game folder with the test's own
/// scenario (and any other files the test writes), and plays frames.
/// </summary>
public class TestGame
{
    public string folder;
    public string data;

    public ANovelController main { get { return ANovelController.main; } }

    public TestGame()
    {
        folder = Path.Combine(Path.GetTempPath(), "anovel-test-" + Guid.NewGuid().ToString("N"));
        data = Path.Combine(folder, "Assets/Resources/ANovel/data");
        Directory.CreateDirectory(data);
        foreach (string file in Directory.GetFiles(Path.Combine(repository(), "game/Assets/Resources/ANovel/data")))
        {
            File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        }
        Host.Reset();
        resetStatics();
        Application.dataPath = folder.Replace('\\', '/') + "/Assets";
        Application.streamingAssetsPath = Application.dataPath + "/StreamingAssets";
        Application.persistentDataPath = Path.Combine(folder, "save");
        Application.isEditor = false;
        Application.isMobilePlatform = false;
    }

    /// <summary>
    /// Writes the first scenario, starts the controller and runs until the scenario has started
    /// (the splash clicked through at its wait).
    /// </summary>
    public TestGame start(string scenario)
    {
        write("first.ks", scenario);
        new GameObject("ANovel").AddComponent<ANovelController>();
        for (int i = 0; i < 2000 && !ANSystemConfig.SplashEnd; i++)
        {
            if (i % 30 == 0)
            {
                Host.MouseDown(0);
            }
            Host.Frame();
        }
        Assert.True(ANSystemConfig.SplashEnd, "the splash did not end");
        run(2);
        return this;
    }

    public void write(string name, string text)
    {
        File.WriteAllText(Path.Combine(data, name), text);
    }

    public void run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Host.Frame();
        }
    }

    public void click(int frames = 1)
    {
        Host.MouseDown(0);
        run(frames);
    }

    public string picture { get { return Host.Picture(); } }

    /// <summary>
    /// The picture's line for the GameObject at path (e.g. "Layers/fore1"), or null.
    /// </summary>
    public string line(string path)
    {
        foreach (string l in picture.Split('\n'))
        {
            if (l.Trim().StartsWith(path + " "))
            {
                return l.Trim();
            }
        }
        return null;
    }

    static string repository()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "game/Assets")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
        }
        return dir;
    }

    static void resetStatics()
    {
        ANParser.data.Clear();
        ANDownloader.StreamingPathData = null;
        ANDownloader.StreamingDatas.Clear();
        ANDownloader.NoDecrypt = false;
        StreamingData.allSize = 0;
        ANSystemConfig.SplashEnd = false;
        ANSystemConfig.StreamingPath = string.Empty;
        ANSystemConfig.StreamingInitialize = false;
        ANSystemConfig.maxSize = 100;
        ANSystemConfig.EditerNoDecryptResource = true;
        ANSystemConfig.mute = false;
        ANSystemConfig.bgmVolume = 1;
        ANSystemConfig.seVolume = 1;
        ANResourceLoaderManager.clearResourceLoader();
        ANResourceLoaderManager.current = null;
        ANStorage.useResouse.Clear();
        ANUtility.variables.Clear();
        ANovelController.clickPanel = false;
        EXLayerManager.index = 0;
        typeof(EXLayerActionParser).GetField("actions_t", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((Dictionary<string, string>)typeof(ANAudio).GetField("options", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(ANDownloader).GetField("lastCheckIndex", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
    }
}
