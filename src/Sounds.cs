/// <summary>
/// 音效类型
/// </summary>
public enum Sounds
{
    /// <summary>
    /// None is 0, the enum default, so an unset Sounds value reads as None.
    /// </summary>
    None,
    MainMenuBGM,
    GameBGM,
    OthersHit,
    SelfHit,
    Dead,
    BigExplosion,
    SmallExplosion,
    AddHp,
    LevelUp,
    Landmine,
}
