/*
 * Holds Unity layer indices as compile-time constants, so code can compare a GameObject's layer
 * directly or build masks such as 1 << Layer_Bullet.
 */
using UnityEngine;

public class LayerManager
{

    /// <summary>
    /// Each value must stay within Unity's 0 to 31 layer range and match the name given to that
    /// index in the project's layer settings.
    /// </summary>
    public const int Layer_Tank = 8;
    public const int Layer_BianYuan = 9;
    public const int Layer_Item = 10;
    public const int Layer_Map = 11;
    public const int Layer_Bullet = 12;
    public const int Layer_VirPlayer = 13;
    public const int Layer_Player = 14;
    public const int Layer_Collider_Player = 15;
    public const int Layer_OtherPlayer = 16;
    public const int Layer_OtherBullet = 17;
    public const int Layer_UISmallMap = 18;
    public const int Layer_MainMap = 19;
    public const int Layer_Effect = 20;
    /// <summary>
    /// Indices 21 and 24 are skipped, so no constant here names them.
    /// </summary>
    public const int Layer_AI_1 = 22;
    public const int Layer_AI_Check = 23;
    public const int Layer_AI_HitTrigger = 25;
    public const int Layer_GuangDun = 26;

}
