/*
 * Builds the game's start scene through GameScene.Build and runs it in frames of 1/25 s. It checks
 * player-scoped saves, the music and sound pools, scene-object helpers, message tips, UI lookup
 * and tweens, list paging, the worker clock and client config data. Build stores the scene root in
 * the main field, which some tests search from. Statics such as GameSaverManager.playerId and
 * RankPager.Pages carry over between calls, so each test sets them before relying on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A hot-update list view, paged by ScrollviewContronl through MonoManager.</summary>
public class RankPager
{
    /// <summary>
    /// The paging component finds this class by the name "RankPager", gets the shared instance
    /// through GetInstance and calls NextPage. Pages counts those calls and is static, so the test
    /// zeroes it first.
    /// </summary>
    static readonly RankPager ins = new RankPager();
    public static int Pages;
    public static RankPager GetInstance() { return ins; }
    public void NextPage() { Pages++; }
}

public class SceneTests
{
    GameObject main;

    /// <summary>The start's scene after its first frame.</summary>
    MusicManager Build(bool fresh = true)
    {
        // With fresh false the current scene is kept, so preferences set just before building are
        // still present when MusicManager starts.
        if (fresh) Scene.New();
        main = GameScene.Build(new GameScene.Settings());
        // One frame lets every component's Start run before the test reads state.
        Scene.Frames(1);
        return main.GetComponent<MusicManager>();
    }

    /// <summary>
    /// The game runs at 25 frames a second, so seconds become the nearest whole frame count; 0.4 s
    /// is 10 frames.
    /// </summary>
    static void Seconds(float s) { Scene.Frames((int)Math.Round(s * 25)); }

    [Fact]
    public void SavedSettingsArePlayerScopedAndSurviveARestart()
    {
        Build();
        GameSaverManager.playerId = "12";
        // A scoped key gets playerId appended, so this writes "lv12".
        GameSaverManager.SetInt("lv", 3, true);
        GameSaverManager.SetFloat("vol", 0.5f);
        GameSaverManager.SetString("name", "tank", true);
        // Unscoped reads use the bare key "lv", which was never written, so the default 0 comes
        // back; the scoped string is likewise unseen without the flag.
        Assert.Equal(0, GameSaverManager.GetInt("lv"));
        Assert.Equal(3, GameSaverManager.GetInt("lv", true));
        Assert.Equal("d", GameSaverManager.GetString("name", "d"));
        GameSaverManager.playerId = "2";
        // With playerId "2", scoped "lv1" becomes "lv12" again, which shows the key is a plain
        // concatenation.
        Assert.Equal(3, GameSaverManager.GetInt("lv1", true));
        Assert.False(GameSaverManager.HasKey("lv", true));

        // Deleting the full raw key "name12" removes the scoped string written as "name".
        GameSaverManager.DeleteKey("name12");
        GameSaverManager.Save();
        // Reload rereads what Save persisted, so the asserts after it prove the values survived a
        // restart.
        PlayerPrefs.Reload();
        GameSaverManager.playerId = "12";
        Assert.Equal(3, GameSaverManager.GetInt("lv", true));
        Assert.Equal(0.5f, GameSaverManager.GetFloat("vol"));
        Assert.False(GameSaverManager.HasKey("name", true));
    }

    [Fact]
    public void MusicStartKeepsSavedSettingsAndWritesOnlyMissingDefaults()
    {
        Scene.New();
        GameSaverManager.SetInt(MusicManager.PREB_BGMUSICVOL, 80);
        GameSaverManager.SetInt(MusicManager.PREB_GAMEMUSICMUTE, 1);
        MusicManager music = Build(false);
        // The saved 80 becomes a source volume of 0.8, divided by 100.
        Assert.Equal(0.8f, music.bgaudio.volume);
        Assert.False(music.bgaudio.mute);
        Assert.True(music.effectMute);
        Assert.All(music.gameAudios, a => Assert.True(a.mute && a.volume == 0.5f));
        PlayerPrefs.Reload();
        // Missing keys get defaults written, 0 for background mute and 50 for game volume, while
        // the saved 80 and mute flag were left as they were. The 9 passed as default shows the 0
        // was really stored.
        Assert.Equal(0, GameSaverManager.GetInt(MusicManager.PREB_BGMUSICMUTE, 9));
        Assert.Equal(50, GameSaverManager.GetInt(MusicManager.PREB_GAMEMUSICVOL));
    }

    [Fact]
    public void PooledSoundsTakeFreeSourcesAndAreDroppedWhenFullOrMuted()
    {
        MusicManager music = Build();
        music.SetGameVolume(70);
        music.GameMusicPlay("dead");
        for (int i = 0; i < 2; i++) music.GameMusicPlay("hit");
        music.GameMusicPlay("explosion");
        // Slot 0 is kept apart from the pool. The other three take dead, hit and hit in order, and
        // the explosion is dropped because no slot is free.
        Assert.Equal(new[] { "dead", "hit", "hit" }, music.gameAudios.Skip(1).Select(a => a.clip.name));
        // Volume 70 becomes 0.7, and pooled sounds do not loop unless asked.
        Assert.All(music.gameAudios.Skip(1), a => Assert.True(a.isPlaying && a.volume == 0.7f && !a.loop));

        Seconds(0.3f);
        music.GameMusicPlay("explosion", true);
        // Once the first slot's clip has finished, a new sound reuses it, and the loop flag is
        // applied.
        Assert.Equal("explosion", music.gameAudios[1].clip.name);
        Assert.True(music.gameAudios[1].loop);
        music.GameMusicPlay("nothere");
        // An unknown name logs a message and plays nothing.
        Assert.Contains("找不到音效：nothere", Scene.Logs());

        music.SetGameMute(true);
        music.GameMusicPlay("hit");
        music.PlayFightAudioByName("hit");
        // While game sound is muted, requests are dropped rather than played silently, both for
        // the pool and for the player's fight source.
        Assert.False(music.gameAudios[2].isPlaying || music.mainPlayerFightAudio.isPlaying);

        music.SetBGVolume(30);
        music.BGMusicPlay("LevelUp");
        Assert.True(music.bgaudio.isPlaying && music.bgaudio.loop && music.bgaudio.volume == 0.3f);
        music.SetBGMute(true);
        music.BGMusicPlay("dead");
        // With background mute on, BGMusicPlay leaves the current clip in place.
        Assert.Equal("LevelUp", music.bgaudio.clip.name);
        music.SetBGMute(false);
        music.SetBgmMute(true);
        // SetBgmMute mutes the background source and pool slot 0 without setting the bgMute flag
        // that BGMusicPlay checks.
        Assert.True(music.bgaudio.mute && music.gameAudios[0].mute && !music.bgMute);
    }

    [Fact]
    public void PlayerSoundsRouteByTypeAndMusicToggles()
    {
        MusicManager music = Build();
        music.PlayeAudioByType(Sounds.SelfHit, true);
        music.PlayeAudioByType(Sounds.LevelUp, true);
        music.PlayeAudioByType(Sounds.SmallExplosion, false);
        Assert.Equal("hit", music.mainPlayerFightAudio.clip.name);
        Assert.Equal("LevelUp", music.mainPlayerEffectAudio.clip.name);
        // The bool picks the route: true sends sounds to the player's own fight or effect source,
        // false sends them to the pool, where SmallExplosion takes the first pooled slot.
        Assert.Equal("littlebomb", music.gameAudios[1].clip.name);

        music.PlayEffectAudioByName("AddHp", true);
        Seconds(0.4f);
        // A looping effect is still playing after 0.4 s.
        Assert.True(music.mainPlayerEffectAudio.isPlaying);
        music.SetGameMute(true);
        Assert.True(music.mainPlayerEffectAudio.mute && music.mainPlayerFightAudio.mute);
        music.SetGameMute(false);
        music.StopEffectAudio();
        // StopEffectAudio both stops the source and clears its loop flag.
        Assert.False(music.mainPlayerEffectAudio.isPlaying || music.mainPlayerEffectAudio.loop);

        music.gameAudios[0].clip = (AudioClip)Resources.Load("AudioClips/landmine");
        music.gameAudios[0].loop = true;
        music.BGMusicPlay("dead");
        music.ToggleBGMusic(Sounds.MainMenuBGM);
        music.GameMusicPlay("hit");
        music.ToggleBGMusic(Sounds.GameBGM);
        // Toggling to GameBGM stops the background source and restarts slot 0 with its own looping
        // clip. The pooled "hit" played in between never takes slot 0.
        Assert.True(!music.bgaudio.isPlaying && music.gameAudios[0].isPlaying && music.gameAudios[0].loop);
        Assert.Equal("landmine", music.gameAudios[0].clip.name);
        music.ToggleBGMusic(Sounds.MainMenuBGM);
        // Toggling back to the menu music reverses this.
        Assert.True(music.bgaudio.isPlaying && !music.gameAudios[0].isPlaying);
    }

    [Fact]
    public void SceneObjectsAreCreatedClonedFoundAndDestroyed()
    {
        Build();
        GameobjectManager objects = GameobjectManager.Ins;
        Transform root = objects.mapObjRoot.transform;
        root.localPosition = new Vector3(10, 0, 0);
        // A clone's name takes Unity's "(Clone)" suffix.
        Assert.Equal("Cube(Clone)", objects.InsObj("Cube").name);
        GameObject local = objects.CreateGameobject("Cube", new Vector3(1, 2, 3), Quaternion.identity, objects.mapObjRoot, true);
        GameObject world = objects.CreateGameobject("Cube", new Vector3(1, 2, 3), Quaternion.identity, objects.mapObjRoot);
        Assert.Equal(new Vector3(1, 2, 3), local.transform.localPosition);
        // Without the flag, the position is in world space. The parent sits at x 10, so world
        // (1,2,3) ends at local (-9,2,3); with the flag it stays local.
        Assert.Equal(new Vector3(-9, 2, 3), world.transform.localPosition);
        // A prefab name with no resource gives null instead of throwing.
        Assert.Null(objects.CreateGameobject("NoSuch"));
        GameObject clone = objects.CloneObj(local, Vector3.one, Vector3.one * 2, root, Quaternion.identity);
        Assert.Equal(Vector3.one * 2, clone.transform.localScale);
        Assert.Null(objects.CloneObj(null, Vector3.one, Vector3.one, root, Quaternion.identity));
        // The path is searched from main. The clone of a clone carries the suffix twice.
        Assert.Same(clone.transform, objects.FindObjInParent("MapRoot/Cube(Clone)(Clone)", main.transform));

        File.WriteAllBytes(Path.Combine(Application.dataPath, "Resources", "flag.png"), new Texture2D(3, 2).EncodeToPNG());
        // Textures load from the Resources folder by name, without the extension.
        Assert.Equal(3, objects.GetTexture("flag").width);

        objects.DestoryObj(local);
        objects.DestoryCom(main.GetComponent<VideoManager>());
        Input.PressKey(KeyCode.T);
        Scene.Frames(1);
        // Destroys take effect at the end of the frame, so both are checked after one frame runs.
        Assert.True(local == null && main.GetComponent<VideoManager>() == null);
        // The T key sets light shadow strength to 0 and Y sets it to 1, handled in the frame
        // update.
        Assert.Equal(0f, objects.light.shadowStrength);
        Input.PressKey(KeyCode.Y);
        Scene.Frames(1);
        Assert.Equal(1f, objects.light.shadowStrength);
    }

    [Fact]
    public void MessageTipIsReusedSizedToItsTextAndRemovedOnTime()
    {
        Build();
        GameobjectManager objects = GameobjectManager.Ins;
        GameObject uiRoot = GameUIManager.ins.uiRoot;
        objects.ShowMessageTip("abc", uiRoot, true);
        GameObject tip = objects.MessageTipObj;
        Assert.Same(uiRoot.transform, tip.transform.parent);
        Seconds(1f);
        objects.ShowMessageTip("坦克", null);
        // A second show reuses the open tip. Passing a null parent keeps it where it was.
        Assert.Same(tip, objects.MessageTipObj);
        Assert.Equal("坦克", tip.transform.Find("BgCenter/TextShow").GetComponent<UILabel>().text);
        // The background width is 150 plus the text width. Here two wide characters give 48, and
        // the three narrow characters below give 3*12.
        Assert.Equal(48 + 150, tip.transform.Find("BgCenter/Bg1").GetComponent<UISprite>().width);
        Seconds(1.4f);
        Assert.True(tip != null);
        Seconds(0.2f);
        // Showing again restarts the lifetime. The tip still exists 1.4 s after the second show
        // and is gone by 1.6 s, with the manager's reference cleared too.
        Assert.True(tip == null && objects.MessageTipObj == null);

        objects.ShowMessageTipByTime("abc", uiRoot, 0.4f);
        Assert.Equal(3 * 12 + 150, objects.MessageTipObj.transform.Find("BgCenter/Bg1").GetComponent<UISprite>().width);
        Seconds(0.32f);
        Assert.True(objects.MessageTipObj != null);
        Seconds(0.12f);
        // The tip with an explicit lifetime of 0.4 s exists at 0.32 s (8 frames) and is gone at
        // 0.44 s (11 frames).
        Assert.True(objects.MessageTipObj == null);
    }

    [Fact]
    public void UIIsFoundByNameAndTweensPlay()
    {
        Build();
        GameUIManager ui = GameUIManager.ins;
        Assert.Same(ui.mainMenu, ui.GetUIByName("MainMenu"));
        Assert.Null(ui.GetUIByName("Camera"));
        // A name that is not registered, such as "Camera", gives null and logs an error.
        Assert.Contains("ui名字错误", Scene.Logs());
        ui.HideStartPic();
        Assert.False(ui.goTe_Start.activeSelf);

        GameObject view = Child(ui.uiRoot, "View");
        UICompent compent = view.AddComponent<UICompent>();
        // Generic list fields are given new empty instances so that the test can add to them.
        foreach (var f in typeof(UICompent).GetFields().Where(f => f.FieldType.IsGenericType))
            f.SetValue(compent, Activator.CreateInstance(f.FieldType));
        compent.labels.Add(Child(view, "Title").AddComponent<UILabel>());
        compent.labels.Add(Child(view, "Count").AddComponent<UILabel>());
        compent.scales.Add(Child(view, "Pop").AddComponent<TweenScale>());
        Assert.Equal("Count", compent.GetUILabel("Count").name);

        TweenScale pop = compent.GetTweenScale("Pop");
        GameTools.ExcPlayeTweenScale(pop, Vector3.zero, Vector3.one * 2, 0.4f, 0.2f);
        Seconds(0.4f);
        // With a 0.2 s delay and 0.4 s duration, the scale at 0.4 s is halfway from 0 to 2, about
        // 1.
        Assert.InRange(pop.transform.localScale.x, 0.9f, 1.1f);
        Seconds(0.3f);
        // By 0.7 s the tween has ended exactly at its target.
        Assert.Equal(Vector3.one * 2, pop.transform.localScale);
        compent.Clear();
        Assert.Null(compent.GetUILabel("Title"));

        GameObject other = new GameObject("Other Root");
        // The root stays inactive while children are added, so the manager's setup runs on
        // SetActive(true) with all of them present.
        other.SetActive(false);
        GameObject first = Child(other, "Panel");
        Child(other, "Panel");
        Child(other, "SmallCamera");
        GameUIManager second = other.AddComponent<GameUIManager>();
        other.SetActive(true);
        Assert.Contains("UI 初始化失败 有重名：Panel", Scene.Logs());
        // A duplicate name logs an error, and the first child registered is kept.
        Assert.Same(first, second.GetUIByName("Panel"));
        // Like Camera before, a SmallCamera child is not registered.
        Assert.Null(second.GetUIByName("SmallCamera"));
    }

    [Fact]
    public void ScrollPagesOnlyWhenADragEndsAtTheListEnd()
    {
        Build();
        // The paging component resolves its target class through MonoManager, so the DLL must be
        // loaded first.
        MonoManager.Ins.InitDll(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "MainDll.dll")));
        GameObject list = Child(GameUIManager.ins.uiRoot, "RankList");
        // The list is built while inactive, so the components set themselves up only once the grid
        // and items exist.
        list.SetActive(false);
        list.AddComponent<UIPanel>();
        UIScrollView view = list.AddComponent<UIScrollView>();
        ScrollviewContronl paging = list.AddComponent<ScrollviewContronl>();
        paging.ClassName = "RankPager";
        paging.FunctionName = "NextPage";
        paging.grid = Child(list, "Grid");
        // One item per line stacks the three items in a single column.
        paging.grid.AddComponent<UIGrid>().maxPerLine = 1;
        Transform last = null;
        for (int i = 0; i < 3; i++) last = Child(paging.grid, "Item" + i).transform;
        list.SetActive(true);
        RankPager.Pages = 0;

        view.bounds = new Bounds(new Vector3(0, -100), new Vector3(300, 204));
        // Releasing the press is the drag end. With bounds 204 high this counts as not at the list
        // end, so no page is requested, but the grid is still laid out, with the last item at y
        // -400.
        view.Press(false);
        Assert.Equal(0, RankPager.Pages);
        Assert.Equal(new Vector3(0, -400, 0), last.localPosition);
        view.bounds = new Bounds(new Vector3(0, -100), new Vector3(300, 202));
        view.Press(false);
        // The same release with bounds 202 high counts as at the end and calls NextPage once.
        Assert.Equal(1, RankPager.Pages);

        paging.ClassName = "NoSuchView";
        last.localPosition = Vector3.zero;
        view.Press(false);
        Assert.Equal(1, RankPager.Pages);
        // An unknown class name logs a NullReferenceException instead of throwing into the test.
        Assert.True(Scene.Logged("NullReferenceException"));
        // Even when the page call fails, the grid is laid out again, putting the last item back at
        // -400.
        Assert.Equal(new Vector3(0, -400, 0), last.localPosition);
    }

    [Fact]
    public void WorkerClockRunsAndBaseSettingsApply()
    {
        Build();
        GameThread.Instance.LaunchThread();
        var watch = System.Diagnostics.Stopwatch.StartNew();
        float before = GameThread.Instance.CurTime;
        System.Threading.Thread.Sleep(500);
        // CurTime must have advanced at least 90% of the measured wall time, so the clock runs on
        // its own thread and not per frame.
        Assert.True(GameThread.Instance.CurTime - before >= 0.9f * watch.ElapsedMilliseconds / 1000);
        // The private thread is read by reflection. Being a background thread, it cannot keep the
        // process alive at exit.
        Assert.True(((System.Threading.Thread)typeof(GameThread).GetField("timeThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameThread.Instance)).IsBackground);

        GameBaseSetting setting = GameBaseSetting.Ins;
        Assert.Equal(1f / 25, setting.PerFrameTime);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(25, Application.targetFrameRate);
        setting.ScaledUpSetSmallMapParam(1.26f);
        // The map scale 1.26 gives a small-map show size of 13.
        Assert.Equal(13f, setting.smallMapShowSize);
    }

    [Fact]
    public void ClientConfigIsTakenOnceAndTheClockFollowsFrames()
    {
        Build();
        InitData data = InitData.Instance;
        data.SetClientConfigData("Tank", "a");
        data.SetClientConfigData("Map", "b");
        Assert.Equal("a", data.GetClientConfigData("Tank"));
        // Reading an entry also removes it, so a second read of the same key gives null.
        Assert.Null(data.GetClientConfigData("Tank"));
        data.SetClientConfigData("Tank", "c");
        // Here the count is 2, covering the new Tank entry and the unread Map entry. It drops to 0
        // once both are taken.
        Assert.Equal(2, data.GetClientFileCount("Tank"));
        Assert.Equal(2, data.GetClientDataContent().Count);
        data.GetClientConfigData("Tank");
        data.GetClientConfigData("Map");
        Assert.Equal(0, data.GetClientFileCount("Tank"));

        long now = 1700000000000;
        data.SetDateTime(now);
        DateTime start = data.GetNowDateTime();
        // The clock follows frames: 2 s here is 50 frames, added to the time set above.
        Seconds(2f);
        Assert.Equal(2, (data.GetNowDateTime() - start).TotalSeconds, 2);
        // The argument is 60 000 ms before the set time, and 2 s have passed, so the answer is 62
        // seconds.
        Assert.Equal(62, data.GetTimeBefore(now - 60000));
        // In this run the OS type reads 1, and the wrapped value matches it.
        Assert.Equal(1, data.GetCurOSType());
        Assert.Equal(1, data.GetCurOSTypeToParData().val);
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // Parenting only, with no position change, so new UI children start at their parent's
        // origin.
        child.transform.SetParent(parent.transform);
        return child;
    }
}
