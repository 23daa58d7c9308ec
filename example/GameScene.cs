using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The first scene, as the Unity player would load it: the managers on one object, the audio sources, the shadow light and
/// the UI root, with their inspector values set before Awake. The start and the tests build it here.
/// </summary>
public static class GameScene
{
    public class Settings
    {
        /// <summary>The lobby's server list, to which AddressManager appends the language.</summary>
        public string FirstUrl = "http://127.0.0.1:18080/getserverdatas?language=";
        public bool IsLocalTest;
        public string Version = "1.0.0";
    }

    public static GameObject Build(Settings settings)
    {
        GameObject main = new GameObject("Main");
        main.SetActive(false);

        main.AddComponent<MonoManager>();
        InitData initData = main.AddComponent<InitData>();
        initData.IsLocalTest = settings.IsLocalTest;
        initData.languageType = LanguageType.SIMPLIFIED_CHINESE;
        AddressManager address = main.AddComponent<AddressManager>();
        address.firstUrl = settings.FirstUrl;
        address.DynamicUri = "dynamic/" + settings.Version;
        GameMainManager gameMain = main.AddComponent<GameMainManager>();
        gameMain.versionPlatform = VersionPlatform.DEV;
        gameMain.languageType = LanguageType.SIMPLIFIED_CHINESE;
        gameMain.version = settings.Version;
        main.AddComponent<ResourcesUpdateCheck>();
        main.AddComponent<LoginLogicManager>();
        GameBaseSetting baseSetting = main.AddComponent<GameBaseSetting>();
        baseSetting.fps = 25;
        baseSetting.smallMapShowSize = 10f;
        baseSetting.smallMapDistance = 16f;

        GameobjectManager objects = main.AddComponent<GameobjectManager>();
        GameObject light = new GameObject("Directional Light");
        light.transform.SetParent(main.transform);
        objects.light = light.AddComponent<Light>();
        objects.mapObjRoot = Child(main, "MapRoot");

        MusicManager music = main.AddComponent<MusicManager>();
        music.bgaudio = Child(main, "BgAudio").AddComponent<AudioSource>();
        music.mainPlayerEffectAudio = Child(main, "EffectAudio").AddComponent<AudioSource>();
        music.mainPlayerFightAudio = Child(main, "FightAudio").AddComponent<AudioSource>();
        music.gameAudios = new AudioSource[4];
        for (int i = 0; i < music.gameAudios.Length; i++)
            music.gameAudios[i] = Child(main, "GameAudio" + i).AddComponent<AudioSource>();

        main.AddComponent<VideoManager>();

        GameObject uiRoot = new GameObject("UI Root");
        uiRoot.SetActive(false);
        GameUIManager ui = uiRoot.AddComponent<GameUIManager>();
        ui.uiRoot = uiRoot;
        Child(uiRoot, "Camera").AddComponent<Camera>();
        ui.mainMenu = Child(uiRoot, "MainMenu");
        ui.goTe_Start = Child(uiRoot, "Te_Start");

        main.SetActive(true);
        uiRoot.SetActive(true);
        return main;
    }

    /// <summary>The player's build packs the two DLLs into Resources as text assets, where the local test reads them.</summary>
    public static void PackDllsIntoResources()
    {
        foreach (string dll in new[] { "MainDll.dll", "SecurityDll.dll" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, dll), Path.Combine(Application.dataPath, "Resources", dll + ".bytes"), true);
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
