/*
 * A Unity singleton component with three jobs: a string-keyed event bus of CommonCallBack lists, a
 * string-keyed table of network Response handlers, and loading script assemblies into a CLRSharp
 * environment so their code can be reached by class and method name. Awake must run first, because
 * the call helpers read env through Ins. InitDll must run before CallStaicFunc, NewObj or
 * GetSingleInstance, since it creates env and context on its first call. Assembly bytes come from
 * LoadDllBytes, which prefers a downloaded asset bundle and falls back to Resources.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using CLRSharp;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Mdb;
using Mono.Cecil.Pdb;
public class MonoManager : MonoBehaviour
{

	private static object initBaseObj = null;

	/// <summary>
	/// Set in Awake; the script call helpers read env through this field rather than through their
	/// own instance.
	/// </summary>
	public static MonoManager Ins;

	/// <summary>
	/// 下载资源需要
	/// </summary>
	/// <value>The name of the dll.</value>
	public string dllName
	{
		get
		{
			// Index 0 of dllNames, so reordering or shortening that array changes or breaks this
			// name.
			return dllNames[0];
		}
	}

	public string securityDllName
	{
		get
		{
			return dllNames[1];
		}
	}

	void Awake()
	{
		// If several instances exist, the last one to wake becomes Ins.
		Ins = this;
	}

	#region 通用事件系统

	/// <summary>
	/// 所有事件字典
	/// </summary>
	public Dictionary<string, List<CommonCallBack>> allEventDic
		= new Dictionary<string, List<CommonCallBack>>();

	/// <summary>
	/// 获取注册过的函数数量 用于调试函数是否成功注册
	/// </summary>
	/// <returns>The reg func count.</returns>
	/// <param name="funcName">Func name.</param>
	public int GetRegFuncCount(string funcName)
	{
		// Returns 0 for a key that was never registered or was removed after its list emptied.
		if (allEventDic.ContainsKey(funcName) && allEventDic[funcName] != null)
			return allEventDic[funcName].Count;
		return 0;
	}

	/// <summary>
	/// 执行回调 确保回调函数是由Call函数调用 保证线程安全
	/// </summary>
	/// <param name="objs"></param>
	public void CallMethod(params object[] objs)
	{
		// The event key is the last argument, so callers append it after the payload, and every
		// callback gets the whole array including the key: CallMethod(a, b, "Login") calls each
		// "Login" callback with [a, b, "Login"]. An empty array throws here.
		string key = objs [objs.Length - 1].ToString ();
		if (allEventDic.ContainsKey (key)) 
		{
			List<CommonCallBack> list = allEventDic [key];
			// Count is read on every pass, so a callback added to this key during the loop also
			// runs in the same call.
			for(int i = 0;i<list.Count;++i)
			{
				CommonCallBack call = list [i];
				if (call != null)
					call (objs);
			}
		} 
		else 
		{
		}

	}

	/// <summary>
	/// 功能函数参数个数必须一致,而且类型必须为object
	/// </summary>
	/// <param name="call">Call.</param>
	/// <param name="key">Key.</param>
	/// <param name="ifCanMulRegister">True:同一key可注册多个回调 false：该key已有回调时不再注册 </param>
	public void RegCallBack(CommonCallBack call, string key, bool ifCanMulRegister)
	{
		List<CommonCallBack> list = null;
		if (allEventDic.TryGetValue (key, out list)) 
		{
			// With ifCanMulRegister false, a registration on a key that already holds a callback
			// is silently dropped; with true, the same delegate can be added more than once.
			if (ifCanMulRegister || list.Count == 0) 
				list.Add (call);
			else 
			{
			}
		} 
		else 
		{
			// The first registration for a key always creates its list, whatever ifCanMulRegister
			// says.
			list = new List<CommonCallBack> ();
			list.Add (call);
			allEventDic.Add (key, list);
		}
	}

	/// <summary>
	/// 根据key 将该key下面的所有方法都取消
	/// </summary>
	/// <param name="key">Key.</param>
	public void CancelCallBack(string key)
	{
		List<CommonCallBack> list = null;
		if (allEventDic.TryGetValue (key, out list))
		{
			for(int i = list.Count-1;i>=0;--i)
			{
				list [i] = null;
			}
			list.Clear ();
		}
		// An emptied key is removed from the dictionary, so GetRegFuncCount returns 0 for it and
		// CallMethod does nothing for it.
		if (list != null && list.Count == 0)
			allEventDic.Remove(key);
	}

	/// <summary>
	/// 根据key 将该key下面的所有返回函数 且是call函数这个方法都取消
	/// </summary>
	/// <param name="key">Key.</param>
	public void CancelCallBack(CommonCallBack call,string key,bool isTotalCancel)
	{
		List<CommonCallBack> list = null;
		if (allEventDic.TryGetValue (key, out list))
		{
			if (isTotalCancel) 
			{
				for(int i = list.Count-1;i>=0;--i)
				{
					// In the total case the list is cleared right after, so every callback on the
					// key is dropped, not only those matching call.
					list [i] -= call;
				}
				list.Clear ();
			}
			else 
			{
				if (list.Contains (call)) 
				{
					// Only the first matching entry is handled, so a duplicate registered with
					// ifCanMulRegister stays until cancelled again.
					int index = list.IndexOf (call);
					list [index] -= call;
					list.Remove (list [index]);
				} 
			}
		}
		if (list != null && list.Count == 0)
			allEventDic.Remove(key);
	}

	/// <summary>
	/// 取消所有事件
	/// </summary>
	public void CancelAllCallBack()
	{
		// Drops every key at once without clearing the list objects themselves.
		allEventDic.Clear ();
	}

	#endregion

	#region 网络回调处理

	//网络返回 固定格式消息
	public delegate void ResponseHandler(Response res);

	//网络请求处理字典
	public Dictionary<string,ResponseHandler> allNetHandlerDic
	= new Dictionary<string, ResponseHandler>();

	public void RegNetHandler(string key,MonoManager.ResponseHandler handler)
	{
		// The stored delegate is a new lambda, so it never equals the handler passed in;
		// Dictionary.Add throws if the key is already registered.
		MonoManager.ResponseHandler re = (rsp)=>
		{
			handler (rsp);
		};
		allNetHandlerDic.Add (key, re);
	}

	public void RemNetHandler(string key,MonoManager.ResponseHandler handler)
	{
		// Removal goes by key alone; the indexer throws KeyNotFoundException for a key that was
		// never added.
		MonoManager.ResponseHandler re = allNetHandlerDic [key];
		if (re != null)
			allNetHandlerDic.Remove(key);
	}

	public void CalNetHandler(string key,Response res)
	{
		// An unregistered key throws here instead of being ignored.
		MonoManager.ResponseHandler re = allNetHandlerDic [key];
		if (re != null)
			re (res);
	}
	#endregion

	#region 常规dll处理

	/// <summary>
	/// dllName reads index 0 and securityDllName reads index 1.
	/// </summary>
	public string[] dllNames = new string[]{ "MainDll", "SecurityDll" };
	public ThreadContext context;
	/// <summary>
	/// env and context are created together on the first InitDll call and shared by every later
	/// load and invocation.
	/// </summary>
	public CLRSharp_Environment env;

	/// <summary>
	/// True loads assemblies through System.Reflection and adds them as search assemblies; false
	/// passes the stream to env.LoadModule.
	/// </summary>
	public bool useSystemAssem =true;

	public void InitDll(string dllName)
	{
		byte[] dllBytes = LoadDllBytes (dllName+".dll");
		byte[] pdbBytes = LoadDllBytes (dllName+".pdb");
		byte[] mdbBytes = LoadDllBytes (dllName+".mdb");
		// The .mdb bytes go on with DllDebugType.NONE, so no symbol reader is chosen; with
		// useSystemAssem they still reach Assembly.Load as symbol bytes.
		InitDll (dllBytes,mdbBytes,DllDebugType.NONE);
		Debug.Log ("Init MainDll Success!");

	}

	public void InitDll(byte[] dllBytes)
	{
		// Loads with no debug symbols.
		InitDll (dllBytes, null, DllDebugType.NONE);
	}

	/// <summary>
	/// 代码预绑定
	/// </summary>
	/// <param name="dllBytes">Dll bytes.</param>
	/// <param name="type">Type.</param>
	public void InitDll(byte[] dllBytes,byte[] debugBytes,DllDebugType type)
	{
		// One-time setup guarded by env being null: each delegate type gets a bind tool whose
		// generic arguments match its parameters, e.g. CommonCallBack with object[] and
		// ResponseHandler with Response.
		if (env == null) 
		{
			env = new CLRSharp_Environment (new Logger ());
			context = new ThreadContext (env);
			Delegate_Binder.RegBind (typeof(CommonCallBack), new Delegate_BindTool<object[]> ());
			Delegate_Binder.RegBind (typeof(ThreadHandler), new Delegate_BindTool ());
			Delegate_Binder.RegBind (typeof(NetworkHandler), new Delegate_BindTool ());
			//网络通讯回调绑定  此处与unity中ResponseHandler不一致 因为这个主要用于存储委托
			Delegate_Binder.RegBind (typeof(ResponseHandler), new Delegate_BindTool<Response> ());
			Delegate_Binder.RegBind (typeof(UIEventListener.BoolDelegate), new Delegate_BindTool<GameObject, bool> ());
			Delegate_Binder.RegBind (typeof(UIEventListener.VoidDelegate), new Delegate_BindTool<GameObject> ());
			Delegate_Binder.RegBind (typeof(UIEventListener.FloatDelegate), new Delegate_BindTool<GameObject, float> ());
			Delegate_Binder.RegBind (typeof(UIEventListener.VectorDelegate), new Delegate_BindTool<GameObject, Vector2> ());
			Delegate_Binder.RegBind (typeof(UIEventListener.ObjectDelegate), new Delegate_BindTool<GameObject, GameObject> ());
			Delegate_Binder.RegBind (typeof(UIEventListener.KeyCodeDelegate), new Delegate_BindTool<GameObject, KeyCode> ());
			Delegate_Binder.RegBind (typeof(UIEventListener.VectorDelegate), new Delegate_BindTool<GameObject, Vector2> ());


			//绑定unity函数 保证引用库中类型正确
			//如果我们用到了某类 而实际使用中没有用到 应当绑定 防止打包的时候该类型被剔除掉
			env.GetType (typeof(UnityEngine.LightmapData));
			env.GetType (typeof(ICSharpCode.SharpZipLib.Zip.ZipOutputStream));
			env.GetType (typeof(ICSharpCode.SharpZipLib.Zip.ZipEntry));
			env.GetType (typeof(System.DateTime));

		}


		MemoryStream ms = new MemoryStream (dllBytes);  
		ISymbolReaderProvider symbols = null;
		// Only MDB and PDB pick a symbol reader; NONE and any other value leave symbols null.
		switch(type)
		{ 
		case DllDebugType.MDB:
			{
				symbols = new MdbReaderProvider() ;        
			}
			break;
		case DllDebugType.PDB:
			{
				symbols = new PdbReaderProvider() ;
			}
			break;
		}
		byte[] symbolBytes = null;
		MemoryStream msDb=null;
		if(debugBytes!=null)
		{
			msDb = new MemoryStream (debugBytes);
			// symbolBytes is a copy of debugBytes; both stay null when no debug bytes are given.
			symbolBytes = msDb.ToArray ();
		}

		if (useSystemAssem) 
		{
			var assembly = System.Reflection.Assembly.Load (ms.ToArray (),symbolBytes);
			env.AddSerachAssembly (assembly);
		} else 
		{
			env.LoadModule(ms,msDb,symbols);
		}

	}

	public byte[] LoadDllBytes(string name)
	{
		TextAsset t = null;
		// A downloaded bundle is tried first: name "MainDll.dll" gives the platform name followed
		// by "_Assets.Resources.MainDll.dll.ab" under the download path.
		string path = GameTools.StreamingAssetsPathDownloadCreatPath + GameTools.GetPlatformName () + "_Assets.Resources." + name + ".ab";
		if (File.Exists (path)) {
			AssetBundle ab = AssetBundle.LoadFromFile (path);
			if (ab != null) {
				t = ab.mainAsset as TextAsset;
				// Unload(false) frees the bundle but keeps the TextAsset taken from it usable.
				ab.Unload (false);
			}
		}

		// Falls back to a Resources TextAsset of the same name; a null result makes the
		// MemoryStream constructor in InitDll throw.
		if (t == null) {
			t = Resources.Load (name) as TextAsset;
		}
		if (t != null) {
			return t.bytes;
		}
		return null;
	}



	#endregion

	#region 外部访问函数

	public object CallStaicFunc(string className,string funName, params ParamData[] paramDatas)
	{
		// Parameter types pick the overload and values keep the same order; with no ParamData the
		// parameterless overload is looked up.
		List<CLRSharp.ICLRType> paramTypeList =new List<ICLRType>();
		List<object> valList = new List<object> ();

		MethodParamList param = CLRSharp.MethodParamList.constEmpty();
		if (paramDatas != null && paramDatas.Length > 0) 
		{
			foreach (ParamData p in paramDatas) 
			{
				paramTypeList.Add (Ins.env.GetType (p.type));
				valList.Add (p.val);
			}
			param = CLRSharp.MethodParamList.Make (paramTypeList.ToArray ());
		}


		var type = Ins.env.GetType (className);

		IMethod m = type.GetMethod (funName, param);



		if (m == null) 
		{
			Debug.LogError (className + " : " + funName);
		}
		// A null instance makes this a static call, run on the shared context.
		return m.Invoke (context, null, valList.ToArray (), true);
	}

	public CallProxy NewObj(string className)
	{
		CLRSharp.ICLRType type = Ins.env.GetType (className);
		// Calls the parameterless constructor; the proxy pairs the new instance with its script
		// type.
		IMethod m = type.GetMethod (".ctor", CLRSharp.MethodParamList.constEmpty());
		object retObj= m.Invoke (context, null, null, true);
		return new CallProxy{ instance = retObj, wantType = type };
	}

	/// <summary>
	/// Lazily created cache holding one proxy per class name, filled by GetSingleInstance.
	/// </summary>
	Dictionary<string,CallProxy> callProxySingleInstanceDic;

	public CallProxy GetSingleInstance(string className)
	{
		if (callProxySingleInstanceDic == null)
			callProxySingleInstanceDic = new Dictionary<string, CallProxy> ();
		CallProxy call = null;

		if (callProxySingleInstanceDic.TryGetValue (className, out call))
			return call;
		
		call = new CallProxy ();

		// The instance comes from the class's static parameterless GetInstance, called only once
		// per class name; later calls return the cached proxy.
		call.instance = CallStaicFunc (className, "GetInstance");

		call.wantType =  Ins.env.GetType (className);

		callProxySingleInstanceDic.Add (className, call);
		return call;
	}

	public object CallFuncWithSingleInstance(string className,string funName, params ParamData[] paramDatas)
	{
		CallProxy call = GetSingleInstance(className);
		return call.CallFunc (funName, paramDatas);
	}


	public object CallFunc(string className,string funName, params ParamData[] paramDatas)
	{
		// Builds a fresh instance on every call, unlike CallFuncWithSingleInstance, which reuses
		// the cached one.
		CallProxy call = NewObj (className);

		return call.CallFunc (funName, paramDatas);
	}

	#endregion
}

/// <summary>
/// Discards every message the CLRSharp environment sends it.
/// </summary>
public class Logger : ICLRSharp_Logger
{
	public void Log(string str)
	{
	}

	public void Log_Error(string str)
	{
	}

	public void Log_Warning(string str)
	{
	}
}
