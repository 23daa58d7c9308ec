/*
 * Wraps Unity's PlayerPrefs in static helpers that check, read, write and delete saved values. Any
 * key can be scoped to the current player by appending the shared playerId. Setters flush to disk
 * after every write. Getters fall back to zero, an empty string or a caller-given default when the
 * key is absent.
 */
using UnityEngine;

public class GameSaverManager
{
    /// <summary>
    /// Shared by every method. Set it before any call that passes the player flag, or those keys
    /// get a different or empty suffix. A null value appends nothing, so the key stays global.
    /// </summary>
    public static string playerId;
    public GameSaverManager()
    {

    }
    public static bool HasKey(string key, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            // Key and id are joined with no separator, so key "coins" with playerId "42" becomes
            // "coins42".
            key += playerId;
        }
        return PlayerPrefs.HasKey(key);
    }
    public static int GetInt(string key, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        return PlayerPrefs.GetInt(key, 0);
    }
    public static int GetInt(string key,int val, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        return PlayerPrefs.GetInt(key, val);
    }
    public static string GetString(string key, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        return PlayerPrefs.GetString(key, string.Empty);
    }
    public static string GetString(string key,string defaultVal, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        return PlayerPrefs.GetString(key, defaultVal);
    }
    public static float GetFloat(string key, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        return PlayerPrefs.GetFloat(key, 0);
    }
    public static float GetFloat(string key,float defultVal ,bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        return PlayerPrefs.GetFloat(key, defultVal);
    }
    public static void SetInt(string key,int val, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        PlayerPrefs.SetInt(key, val);
        // Each setter writes to disk immediately, so many writes in a row each pay for a flush.
        PlayerPrefs.Save();
    }
    public static void SetFloat(string key, float val, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        PlayerPrefs.SetFloat(key, val);
        PlayerPrefs.Save();
    }
    public static void SetString(string key, string val, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        PlayerPrefs.SetString(key, val);
        PlayerPrefs.Save();
    }
    public static void Save()
    {
        PlayerPrefs.Save();
    }
    public static void DeleteKey(string key, bool isContectPlayer = false)
    {
        if (isContectPlayer)
        {
            key += playerId;
        }
        // Absent keys are skipped, so deleting a missing key does nothing.
        if (PlayerPrefs.HasKey(key)) {
            PlayerPrefs.DeleteKey(key);
        }
    }
}
