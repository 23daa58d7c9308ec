/// <summary>
/// 更新文件信息
/// </summary>
public class UpdateFileInfo
{
    public string name;
    public string md5;
    /// <summary>
    /// Same name, md5 and size shape as CDNFileInfo; size is held as text.
    /// </summary>
    public string size;
}
