/// <summary>
/// Plain data holders with no behavior, describing a download job and the file metadata used for
/// peer downloads.
/// </summary>
public class MyFileInfo {
	public string name;
	public string version;
	public string md5;
	public int size;
}

public class PeerItem {
	public DownloadType downloadType;
	public string url;//下载地址
	public string fileName;
	public string saveDir;
	public CommonCallBack callBack;
	public int size;//通过web url 下载的文件大小
	public MyFileInfo fileInfo;//通过p2p下载的文件大小
}
