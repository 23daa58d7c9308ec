namespace Assets.Scripts.GameLogic.LevelGame.CommonDataModel
{
    /// <summary>
    /// 系统类型 1 android 2 ios
    /// </summary>
    public enum OsType
    {
        UnKnow = 0,
        Android = 1,
        IOS = 2,
    }
}
