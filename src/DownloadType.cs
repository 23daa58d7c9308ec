/// <summary>
/// Download categories numbered 0 to 4, where None (0) is the enum's default value.
/// </summary>
public enum DownloadType
{
    None = 0,
    MainDll = 1,
    BaseConfigZip = 2,
    GameWords = 3,
    Resources = 4,
}
