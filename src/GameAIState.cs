/// <summary>
/// AI的状态
/// </summary>
public enum GameAIState
{
    /// <summary>
    /// Values follow declaration order, so reordering or inserting members changes stored numbers.
    /// </summary>
    None,
    //搜敌
    Move_Search, /* 无目标时, 需要寻敌时 */
    Move_Miss,   /* 武器射程内没有目标, 正移动寻敌 */
    Move_Attack,  /* 武器射程内没有目标, 正移动寻敌 */
    Move_Near,   /* 武器射程内有目标, 但需要靠近到有利的攻击地形 */
    Move_Fighting,/* 已到达有利地形, 正在战斗中移动 */
    //攻击
    Attack, /* 攻击 */
    Check_Attack,/* 检查射程是否适合攻击 */
    Attack_Ready,/* 攻击蓄力中 */
    Move_Ready, /* 移动鸠集子弹中 */
    Wait, /* 等待中 */
}
