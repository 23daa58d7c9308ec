/*
 * Controls game audio, reached through Instance. It uses one background source, a pool of game
 * sources, and two player sources for fight and continuous effects. Mute flags and 0–100 volumes
 * are stored through GameSaverManager under the PREB_ keys. Start applies them, and on first run
 * it writes defaults of unmuted and volume 50. Clips are loaded from Resources under AudioClips/
 * by name, and each play method returns early when its mute flag is set. gameAudios[0] carries the
 * in-game music switched by ToggleBGMusic, and the sources from index 1 on form the effect pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour
{
    static MusicManager ins;
    public AudioSource bgaudio;
    public AudioSource mainPlayerEffectAudio;
    public AudioSource mainPlayerFightAudio;
    public AudioSource[] gameAudios;
    [HideInInspector]
    public bool bgMute;
    [HideInInspector]
    public bool effectMute;
    public float bgVol;
    public float effectVol;

    private Dictionary<string, AudioSource> datas;
    private int audioId = 0;

    List<AudioClip> gameBgClip;
    public static MusicManager Instance
    {
        get
        {
            return ins;
        }
    }
    /// <summary>
    /// These are the key names for saved settings. The mute keys store 1 for muted, and any other
    /// value means unmuted.
    /// </summary>
    public static string PREB_GAMEMUSICMUTE { get { return "PREB_GAMEMUSICMUTE"; } }
    public static string PREB_BGMUSICMUTE { get { return "PREB_BGMUSICMUTE"; } }
    public static string PREB_GAMEMUSICVOL { get { return "PREB_GAMEMUSICVOL"; } }
    public static string PREB_BGMUSICVOL { get { return "PREB_BGMUSICVOL"; } }
    /// <summary>
    /// Awake sets ins before any Start runs, so InitAudio's calls through Instance reach this
    /// object.
    /// </summary>
    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        //初始赋值
        InitAudio();
        datas = new Dictionary<string, AudioSource>();
        audioId = 0;
        gameBgClip = new List<AudioClip>();
        gameBgClip.Add((AudioClip)Resources.Load("Audio/City"));
        gameBgClip.Add((AudioClip)Resources.Load("Audio/Fieldmap"));

    }


    void InitAudio()
    {
        // Missing keys are written with defaults and saved, so the GetInt reads below always find
        // a value. On a first run, for example, the volume is 50 and is applied as 0.5.
        if (!GameSaverManager.HasKey(PREB_BGMUSICMUTE))
        {
            GameSaverManager.SetInt(PREB_BGMUSICMUTE, 0);
        }
        if (!GameSaverManager.HasKey(PREB_BGMUSICVOL))
        {
            GameSaverManager.SetInt(PREB_BGMUSICVOL, 50);
        }
        if (!GameSaverManager.HasKey(PREB_GAMEMUSICMUTE))
        {
            GameSaverManager.SetInt(PREB_GAMEMUSICMUTE, 0);
        }
        if (!GameSaverManager.HasKey(PREB_GAMEMUSICVOL))
        {
            GameSaverManager.SetInt(PREB_GAMEMUSICVOL, 50);
        }
        GameSaverManager.Save();
        // Only the exact stored value 1 mutes.
        if (GameSaverManager.GetInt(PREB_BGMUSICMUTE) == 1)
        {
            Instance.SetBGMute(true);
        }
        else
        {
            Instance.SetBGMute(false);
        }
        if (GameSaverManager.GetInt(PREB_GAMEMUSICMUTE) == 1)
        {
            Instance.SetGameMute(true);
        }
        else
        {
            ins.SetGameMute(false);
        }
        Instance.SetBGVolume(GameSaverManager.GetInt(PREB_BGMUSICVOL));
        Instance.SetGameVolume(GameSaverManager.GetInt(PREB_GAMEMUSICVOL));
    }
    /// <summary>
    /// 背景音量
    /// </summary>
    /// <param name="val"></param>
    public void SetBGVolume(int val)
    {
        // val is a 0–100 percentage, so 75 becomes 0.75. bgVol is kept so that BGMusicPlay can
        // apply it to each new clip.
        float volume = val / 100f;
        bgaudio.volume = volume;
        bgVol = volume;
    }
    //游戏音量
    public void SetGameVolume(int val)
    {
        // The volume applies to every game source, index 0 included. effectVol is stored so that
        // later effect playback uses it.
        float volume = val / 100f;
        for (int i = 0; i < gameAudios.Length; i++)
        {
            gameAudios[i].volume = volume;
        }
        effectVol = volume;
    }

    //背景静音
    public void SetBGMute(bool mute)
    {
        bgaudio.mute = mute;
        bgMute = mute;
    }
    /// <summary>
    /// Mutes the menu music on bgaudio and the in-game music on gameAudios[0] together. bgMute is
    /// left unchanged, so BGMusicPlay still starts clips.
    /// </summary>
    public void SetBgmMute(bool mute)
    {
        bgaudio.mute = mute;
        gameAudios[0].mute = mute;
    }

    //游戏静音
    public void SetGameMute(bool mute)
    {
        // The effect mute covers the whole pool and both player sources. effectMute also makes
        // GameMusicPlay, PlayFightAudioByName and PlayEffectAudioByName return before loading
        // anything.
        for (int i = 0; i < gameAudios.Length; i++)
        {
            gameAudios[i].mute = mute;
        }
        if (mainPlayerEffectAudio != null) mainPlayerEffectAudio.mute = mute;
        if (mainPlayerFightAudio != null) mainPlayerFightAudio.mute = mute;
        effectMute = mute;
    }

    //播放音乐,loop可选择一次播放还是永久播放，一般音效用一次播放，而背景音乐 使用永久播放
    public void GameMusicPlay(string name, bool loop = false)
    {
        if (effectMute) return;
        AudioClip clip = (AudioClip)Resources.Load("AudioClips/" + name);
        if (clip == null)
        {
            Debug.LogError("找不到音效：" + name);
            return;
        }
        // Takes the first effect source that is not playing; when all are busy the sound is skipped.
        AudioSource source = GetFreeEffSource();

        if (source != null)
        {
            // Each play sets clip, volume, loop and pitch, so no setting carries over from the
            // source's previous use.
            source.clip = clip;
            source.volume = effectVol;
            source.loop = loop;
            source.pitch = 1;
            source.Play();
        }
    }

    //背景音乐使用此方法播放
    public void BGMusicPlay(string name)
    {
        // Only bgMute is checked here. The new clip replaces whatever bgaudio was playing and
        // always loops.
        if (bgMute) return;
        AudioClip clip = (AudioClip)Resources.Load("AudioClips/" + name);
        if (clip == null)
        {
            Debug.LogError("找不到音效：" + name);
            return;
        }
        bgaudio.clip = clip;
        bgaudio.volume = bgVol;
        bgaudio.loop = true;
        bgaudio.pitch = 1;
        bgaudio.Play();
    }

    public void BGMusicStop()
    {
        bgaudio.Stop();
    }
    //获取gameAudioSource组中的可用的AudioSource（isPlaying==false）
    // gameAudios[0] holds the in-game music (see ToggleBGMusic), so effects start at index 1.
    public AudioSource GetFreeEffSource()
    {
        for (int i = 1; i < gameAudios.Length; i++)
        {
            if (gameAudios[i].isPlaying == false)
            {
                return gameAudios[i];
            }
        }

        return null;
    }


    /// <summary>
    /// 播放自身的自由开关音效
    /// </summary>
    /// <param name="audioName"></param>
    public void PlayFightAudioByName(string audioName)
    {
        if (effectMute) return;
        AudioClip clip = (AudioClip)Resources.Load("AudioClips/" + audioName);
        if (clip == null)
        {
            Debug.LogError("找不到音效：" + audioName);
            return;
        }
        // The fight source is a single channel, so a new clip cuts off the one playing. Its loop
        // setting is left as it was.
        if (mainPlayerFightAudio != null)
        {
            mainPlayerFightAudio.clip = clip;
            mainPlayerFightAudio.volume = effectVol;
            mainPlayerFightAudio.pitch = 1;
            mainPlayerFightAudio.Play();
        }
        else
        {
            Debug.LogError("source==null , " + this.name);
        }
    }
    //播放玩家的持续音效
    public void PlayEffectAudioByName(string audioName, bool isLoop)
    {
        if (effectMute) return;
        AudioClip clip = (AudioClip)Resources.Load("AudioClips/" + audioName);
        if (clip == null)
        {
            Debug.LogError("找不到音效：" + audioName);
            return;
        }
        if (mainPlayerEffectAudio != null)
        {
            mainPlayerEffectAudio.loop = isLoop;
            mainPlayerEffectAudio.clip = clip;
            mainPlayerEffectAudio.volume = effectVol;
            mainPlayerEffectAudio.pitch = 1;
            mainPlayerEffectAudio.Play();
        }
        else
        {
            Debug.LogError("source==null , " + this.name);
        }
    }

    /// <summary>
    /// 关闭玩家的持续音效
    /// </summary>
    public void StopEffectAudio()
    {
        if (mainPlayerEffectAudio != null)
        {
            mainPlayerEffectAudio.loop = false;
            mainPlayerEffectAudio.Stop();
        }
        else
        {
            Debug.LogError("source==null , " + this.name);
        }
    }

    #region 音乐播放

    /// <summary>
    /// 切换音乐
    /// </summary>
    /// <param name="targetBGM"></param>
    public void ToggleBGMusic(Sounds targetBGM)
    {
        Debug.LogError("切换音乐至:" + targetBGM.ToString());
        // Switches between the two music channels: menu music on bgaudio and game music on
        // gameAudios[0]. A channel that is already playing is not restarted and goes on from its
        // current position.
        if (targetBGM == Sounds.MainMenuBGM)
        {
            if (!bgaudio.isPlaying)
                bgaudio.Play();
            gameAudios[0].Stop();
        }
        else if (targetBGM == Sounds.GameBGM)
        {
            bgaudio.Stop();
            if (!gameAudios[0].isPlaying)
                gameAudios[0].Play();

        }
    }
    /// <summary>
    /// 根据目标ID选择选择对应的音频文件
    /// </summary>
    public void PlayeAudioByType(Sounds sType, bool isMustHear)
    {
        // With isMustHear, LevelUp and AddHp go to the continuous effect source without looping,
        // and every other type goes to the player's fight source. Otherwise the sound uses a free
        // pooled source and is dropped when all of them are busy.
        string audioName = GetAudioNameByType(sType);
        if (isMustHear)
        {
            if (sType == Sounds.SelfHit)
                PlayFightAudioByName(audioName);
            else if (sType == Sounds.LevelUp || sType == Sounds.AddHp)
                PlayEffectAudioByName(audioName, false);
            else
                PlayFightAudioByName(audioName);
        }
        else
        {
            GameMusicPlay(audioName, false);
        }
    }

    /// <summary>
    /// 根据音效类型获取名字
    /// </summary>
    /// <param name="st"></param>
    /// <returns></returns>
    string GetAudioNameByType(Sounds st)
    {
        string retString = string.Empty;
        // OthersHit and SelfHit share the hit clip. None and unlisted types leave retString empty.
        switch (st)
        {
            case Sounds.None:
                break;
            case Sounds.OthersHit:
            case Sounds.SelfHit:
                retString = "hit";
                break;
            case Sounds.Dead:
                retString = "dead";
                break;
            case Sounds.BigExplosion:
                retString = "explosion";
                break;
            case Sounds.SmallExplosion:
                retString = "littlebomb";
                break;
            case Sounds.AddHp:
                retString = "AddHp";
                break;
            case Sounds.LevelUp:
                retString = "LevelUp";
                break;
            case Sounds.Landmine:
                retString = "landmine";
                break;
            default:
                break;
        }
        return retString;
    }

    #endregion
}
