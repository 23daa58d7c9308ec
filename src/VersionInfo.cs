/*
 * Serializable manifest entry for one file: its name, byte size, MD5, version number and a state
 * code.
 */
using UnityEngine;

[System.Serializable]
public class VersionInfo
{
    public string fileName;//本版本文件名称
    public int size; //文件字节大小
    public string md5; //md5码值,防止被修改
    public int version;//文件版本号
    public int state = 0;//文件   0:新文件  1:覆盖     -1:删除
}
