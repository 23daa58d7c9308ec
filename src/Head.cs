public class Head
{

	//头名
	public string name;

	//错误信息
	public string err_msg;

	//中间件版本号
	public string version;

}
