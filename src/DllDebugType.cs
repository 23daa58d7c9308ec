/// <summary>
/// NONE is 0, so an unset value loads no debug file.
/// </summary>
public enum DllDebugType
{
    NONE = 0,//不加载文件
    MDB = 1,//mono跨平台调试文件
    PDB = 2,//Microsoft后缀的调试文件
}
