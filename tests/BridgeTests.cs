/*
 * Compiles a small hot-update module from C# source with Roslyn at run time and loads it into a
 * fresh MonoManager. It is loaded either as a real assembly or as interpreted CLRSharp types,
 * chosen by useSystemAssem. Against it the tests check keyed callbacks and cancelling, net
 * handlers, calls by class and method name, and overload choice from the ParamData types. They
 * also check the shared single instance, and JSON conversion through JsonUtil and MyJsonConvert.
 * For JSON they parse into interpreted instances, read the Fields dictionary, and compare exact
 * serialized strings to show that field order and values survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CLRSharp;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using UnityEngine;
using Xunit;

/// <summary>The hot-update code's side of MonoManager, CallProxy and MyJsonConvert; the module it loads is compiled here.</summary>
public class BridgeTests
{
    /// <summary>
    /// Calc counts constructions in a static field, so Made shows how many instances the
    /// single-instance path built. Pick's overloads differ only in parameter types and order.
    /// Item's initializers give the defaults later asserts rely on, such as id 3 and name "x". Bag
    /// and All cover every field shape the converter handles, and All.count is static so it is
    /// never filled.
    /// </summary>
    const string HotSource = @"
using System.Collections.Generic;
namespace Hot
{
    public class Calc
    {
        static int made;
        static Calc inst;
        public int total;
        public Calc() { made++; }
        public static Calc GetInstance() { return inst ?? (inst = new Calc()); }
        public int Made() { return made; }
        public int Add(int n) { return total += n; }
        public static string Pick() { return ""none""; }
        public static string Pick(int a) { return ""int""; }
        public static string Pick(string a) { return ""string""; }
        public static string Pick(string a, int b) { return ""string,int""; }
        public static string Pick(int a, string b) { return ""int,string""; }
    }
    public class Item { public int id = 3; public string name = ""x""; public float f = 1.5f; public bool on = true; public double d; }
    public class Bag
    {
        public string name;
        public List<Item> items = new List<Item>();
        public Dictionary<string, Item> byName;
        public List<List<Item>> grid;
        public List<Dictionary<string, Dictionary<string, Item>>> deep;
        public List<List<int>> nums;
        public List<Dictionary<string, string>> rows;
        public Dictionary<string, string> kv;
    }
    public class All
    {
        public static int count = 4;
        public int i = 1; public long l = 2; public float f = 0.5f; public double d = 0.25; public string s = ""s""; public bool b = true;
        public List<string> ls; public List<int> li; public List<float> lf; public List<double> ld;
        public string[] sa; public int[] ia; public float[] fa; public double[] da; public Item[] arr;
        public List<List<string>> lls; public List<Dictionary<string, string>> rows; public Dictionary<string, List<Item>> groups;
        public Dictionary<string, List<string>> dls; public Item one;
    }
}";

    /// <summary>
    /// Lazy compiles once per test process. The references are the trusted platform assemblies in
    /// the folder of the assembly that defines object. The emit writes a portable PDB beside the
    /// dll, and a compile error fails the assert with the diagnostics listed.
    /// </summary>
    static readonly Lazy<(byte[] dll, byte[] pdb)> Hot = new Lazy<(byte[], byte[])>(() =>
    {
        string framework = Path.GetDirectoryName(typeof(object).Assembly.Location);
        var refs = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Where(p => Path.GetDirectoryName(p) == framework).Select(p => MetadataReference.CreateFromFile(p));
        var compilation = CSharpCompilation.Create("HotDll", new[] { CSharpSyntaxTree.ParseText(HotSource) }, refs,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        MemoryStream pe = new MemoryStream(), pdb = new MemoryStream();
        EmitResult result = compilation.Emit(pe, pdb, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return (pe.ToArray(), pdb.ToArray());
    });

    /// <summary>A new scene with a MonoManager; the hot module loaded as a system assembly, or through LoadModule.</summary>
    static MonoManager Mono(bool system, bool load = true)
    {
        // Each call starts a new scene. useSystemAssem is set before InitDll because InitDll reads
        // it to decide how the module is loaded. With load false, the test loads the module itself
        // or loads nothing.
        Scene.New();
        MonoManager mono = new GameObject("MonoManager").AddComponent<MonoManager>();
        mono.useSystemAssem = system;
        if (load) mono.InitDll(Hot.Value.dll, Hot.Value.pdb, DllDebugType.PDB);
        return mono;
    }

    /// <summary>
    /// ParamData takes the static type T, so P(1) is typed int and P("a") string; overload
    /// selection goes by these types.
    /// </summary>
    static ParamData P<T>(T val) { return new ParamData(typeof(T), val); }

    [Fact]
    public void EventsReachEveryCallbackWithAllArgumentsAndCancel()
    {
        MonoManager mono = Mono(true, false);
        var got = new List<object[]>();
        CommonCallBack a = objs => got.Add(objs), b = objs => got.Add(objs);
        mono.RegCallBack(a, "Login", true);
        mono.RegCallBack(b, "Login", true);
        Assert.Equal(2, mono.GetRegFuncCount("Login"));

        // CallMethod hands every registered callback all its arguments with the key last, so each
        // of the two callbacks receives {7, "ok", "Login"}. A key with no callbacks calls nothing,
        // and got stays at 2.
        mono.CallMethod(7, "ok", "Login");
        mono.CallMethod(1, "Unknown");
        Assert.Equal(2, got.Count);
        Assert.Equal(new object[] { 7, "ok", "Login" }, got[1]);

        mono.CancelCallBack("Login");
        Assert.Equal(0, mono.GetRegFuncCount("Login"));
        mono.RegCallBack(a, "Chat", true);
        // CancelAllCallBack empties every key, so the Chat callback is not reached and its count
        // is 0.
        mono.CancelAllCallBack();
        mono.CallMethod("Chat");
        Assert.Equal(2, got.Count);
        Assert.Equal(0, mono.GetRegFuncCount("Chat"));
    }

    [Fact]
    public void OnlyTheFirstCallbackIsKeptWithoutMulRegister()
    {
        MonoManager mono = Mono(true, false);
        var got = new List<string>();
        // With mulRegister false, a second callback under an existing key is dropped, and only
        // "first" runs.
        mono.RegCallBack(objs => got.Add("first"), "Key", false);
        mono.RegCallBack(objs => got.Add("second"), "Key", false);
        mono.CallMethod("Key");
        Assert.Equal(new[] { "first" }, got);
    }

    [Fact]
    public void CancelByCallbackRemovesOneOrAll()
    {
        MonoManager mono = Mono(true, false);
        var got = new List<string>();
        CommonCallBack a = objs => got.Add("a"), b = objs => got.Add("b");
        mono.RegCallBack(a, "Key", true);
        mono.RegCallBack(b, "Key", true);
        // With false, only the given callback is removed and b still runs. With true, every
        // callback of the key is removed and the key leaves allEventDic, even though b alone was
        // named.
        mono.CancelCallBack(a, "Key", false);
        mono.CallMethod("Key");
        Assert.Equal(new[] { "b" }, got);

        mono.RegCallBack(a, "Key", true);
        mono.CancelCallBack(b, "Key", true);
        Assert.Equal(0, mono.GetRegFuncCount("Key"));
        Assert.False(mono.allEventDic.ContainsKey("Key"));
    }

    [Fact]
    public void NetHandlerGetsTheResponseUntilRemoved()
    {
        MonoManager mono = Mono(true, false);
        Response got = null;
        MonoManager.ResponseHandler handler = res => got = res;
        mono.RegNetHandler("login", handler);
        Response sent = new Response { value = "{}", tag = 3 };
        mono.CalNetHandler("login", sent);
        Assert.Same(sent, got);
        // After RemNetHandler, the removed handler gets nothing while a newly registered one
        // receives the response.
        mono.RemNetHandler("login", handler);
        Response other = null;
        mono.RegNetHandler("login", res => other = res);
        got = null;
        mono.CalNetHandler("login", sent);
        Assert.Null(got);
        Assert.Same(sent, other);
    }

    [Fact]
    public void HotAssemblyLoadsFromBytesAndByNameAndIsCalledByName()
    {
        MonoManager mono = Mono(true, false);
        // Loads from raw dll bytes with no debug symbols. Calls made through NewObj, CallFunc and
        // the single instance each reach Add.
        mono.InitDll(Hot.Value.dll);
        Assert.Equal("none", mono.CallStaicFunc("Hot.Calc", "Pick"));
        CallProxy calc = mono.NewObj("Hot.Calc");
        Assert.Equal(5, calc.CallFunc("Add", P(5)));
        Assert.Equal(2, mono.CallFunc("Hot.Calc", "Add", P(2)));
        Assert.Equal(4, mono.CallFuncWithSingleInstance("Hot.Calc", "Add", P(4)));

        // By name: the Resources text asset with the .mdb beside it, then the AssetBundle in StreamingAssets.
        mono = Mono(true, false);
        // The pdb bytes are written under the .mdb name, which is the name InitDll looks for
        // beside the dll in Resources.
        File.WriteAllBytes(Path.Combine(Application.dataPath, "Resources", "HotDll.dll.bytes"), Hot.Value.dll);
        File.WriteAllBytes(Path.Combine(Application.dataPath, "Resources", "HotDll.mdb.bytes"), Hot.Value.pdb);
        mono.InitDll("HotDll");
        Assert.Equal("int", mono.CallStaicFunc("Hot.Calc", "Pick", P(1)));

        mono = Mono(true, false);
        // The bundle path joins the streaming download path, the platform name and the Resources
        // path of HotDll. Each load asserts a different Pick overload, so the three loads also
        // check three selections.
        string bundle = GameTools.StreamingAssetsPathDownloadCreatPath + GameTools.GetPlatformName() + "_Assets.Resources.HotDll.dll.ab";
        Directory.CreateDirectory(Path.GetDirectoryName(bundle));
        File.WriteAllBytes(bundle, Hot.Value.dll);
        mono.InitDll("HotDll");
        Assert.Equal("string", mono.CallStaicFunc("Hot.Calc", "Pick", P("s")));

        // Through LoadModule: interpreted types, a parameterless .ctor giving the field defaults.
        mono = Mono(false);
        // Through LoadModule, the object is a CLRSharp_Instance whose Fields hold the initializer
        // values, which shows the parameterless constructor ran.
        var item = (CLRSharp_Instance)mono.NewObj("Hot.Item").instance;
        Assert.Equal(3, item.Fields["id"]);
        Assert.Equal("x", item.Fields["name"]);
        Assert.True(mono.env.GetType("Hot.Bag") is ICLRType_Sharp);
    }

    [Fact]
    public void OverloadIsChosenByParamTypesInOrder()
    {
        MonoManager mono = Mono(true);
        Assert.Equal("none", mono.CallStaicFunc("Hot.Calc", "Pick"));
        Assert.Equal("int", mono.CallStaicFunc("Hot.Calc", "Pick", P(1)));
        Assert.Equal("string", mono.CallStaicFunc("Hot.Calc", "Pick", P("a")));
        // The last two calls share parameter types and differ only in their order, and each picks
        // the overload with matching order.
        Assert.Equal("string,int", mono.CallStaicFunc("Hot.Calc", "Pick", P("a"), P(1)));
        Assert.Equal("int,string", mono.CallStaicFunc("Hot.Calc", "Pick", P(1), P("a")));
    }

    [Fact]
    public void SingleInstanceIsMadeOnceAClass()
    {
        MonoManager mono = Mono(true);
        // Both calls return the same object, so Add(2) then Add(3) gives a total of 5. Made
        // returns 1, showing that only one Calc was constructed for the single instance.
        Assert.Same(mono.GetSingleInstance("Hot.Calc"), mono.GetSingleInstance("Hot.Calc"));
        mono.CallFuncWithSingleInstance("Hot.Calc", "Add", P(2));
        Assert.Equal(5, mono.CallFuncWithSingleInstance("Hot.Calc", "Add", P(3)));
        Assert.Equal(1, mono.CallFuncWithSingleInstance("Hot.Calc", "Made"));
    }

    [Fact]
    public void JsonUtilGoesBothWays()
    {
        // Keys map to fields by name, and the null err_msg is accepted.
        Head head = JsonUtil.DeserializeObject<Head>("{\"name\":\"login\",\"err_msg\":null,\"version\":\"1.2\"}");
        Assert.Equal("login", head.name);
        Assert.Equal("1.2", head.version);
        string json = JsonUtil.SerializeObject(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } });
        Assert.Equal(2, JsonUtil.DeserializeObject<Dictionary<string, int>>(json)["b"]);
    }

    [Fact]
    public void MyJsonConvertUsesJsonUtilOnSystemAssemblies()
    {
        Mono(true, false);
        Head head = (Head)MyJsonConvert.FromJsonToObjT<Head>(null, "{\"name\":\"n\",\"version\":\"v\"}");
        Assert.Equal("v", head.version);
        // Fields are written in declaration order, and the null err_msg is kept as null rather
        // than left out.
        Assert.Equal("{\"name\":\"n\",\"err_msg\":null,\"version\":\"v\"}", MyJsonConvert.FromObjToJson(head));
    }

    [Fact]
    public void MyJsonConvertFillsInterpretedInstancesOfEveryFieldKind()
    {
        MonoManager mono = Mono(false);
        // The JSON sets the static count, a null for i, and a long beyond int range. In groups, an
        // empty object {} stands beside a filled one. Fields such as d are absent.
        string json = @"{""count"":9,""i"":null,""l"":12345678901234,""f"":2.5,""s"":""t"",""b"":false,
            ""ls"":[""a""],""li"":[1,2],""lf"":[0.5],""ld"":[0.125],""sa"":[""x"",""y""],""ia"":[3],""fa"":[1.5],""da"":[2.5],
            ""arr"":[{""id"":8}],""lls"":[[""p"",""q""]],""rows"":[{""k"":""v""}],""groups"":{""g"":[{""id"":5},{}]},
            ""dls"":{""d"":[""e""]},""one"":{""name"":""o""}}";
        var all = (CLRSharp_Instance)MyJsonConvert.FromJsonToObjT<CLRSharp_Instance>(mono.env.GetType("Hot.All"), json);
        var f = all.Fields;
        // The static field is skipped even though the JSON names it.
        Assert.False(f.ContainsKey("count"));
        // A null in the JSON leaves i at its initializer 1, and d, absent from the JSON, keeps
        // 0.25.
        Assert.Equal(new object[] { 1, 12345678901234L, 2.5f, 0.25, "t", false }, new[] { f["i"], f["l"], f["f"], f["d"], f["s"], f["b"] });
        Assert.Equal(new[] { "a" }, f["ls"]);
        Assert.Equal(new[] { 1, 2 }, f["li"]);
        Assert.Equal(new[] { 0.5f }, f["lf"]);
        Assert.Equal(new[] { 0.125 }, f["ld"]);
        Assert.Equal(new[] { "x", "y" }, (string[])f["sa"]);
        Assert.Equal(new[] { 3 }, (int[])f["ia"]);
        Assert.Equal(new[] { 1.5f }, (float[])f["fa"]);
        Assert.Equal(new[] { 2.5 }, (double[])f["da"]);
        Assert.Equal(8, ((CLRSharp_Instance[])f["arr"])[0].Fields["id"]);
        Assert.Equal("q", ((List<List<string>>)f["lls"])[0][1]);
        Assert.Equal("v", ((List<Dictionary<string, string>>)f["rows"])[0]["k"]);
        var group = ((Dictionary<string, List<CLRSharp_Instance>>)f["groups"])["g"];
        // The empty object {} in the group gets Item's default id 3.
        Assert.Equal(new object[] { 5, 3 }, group.Select(g => g.Fields["id"]));
        Assert.Equal("e", ((Dictionary<string, List<string>>)f["dls"])["d"][0]);
        var one = (CLRSharp_Instance)f["one"];
        // The nested object is typed Hot.Item, takes its name from the JSON and keeps the default
        // id 3.
        Assert.Equal(new object[] { "Hot.Item", "o", 3 }, new[] { one.type.FullName, one.Fields["name"], one.Fields["id"] });

        string back = MyJsonConvert.FromObjToJson(all);
        // Output follows declaration order, so "one" writes id before name even though the JSON
        // gave only name. The long 12345678901234 is written back unchanged.
        foreach (string part in new[] { "\"l\":12345678901234,", "\"ia\":[3],", "\"arr\":[{\"id\":8,", "\"groups\":{\"g\":[{\"id\":5,", "\"dls\":{\"d\":[\"e\"]}", "\"one\":{\"id\":3,\"name\":\"o\"," })
            Assert.Contains(part, back);
        // Serializing, parsing and serializing again gives an identical string.
        Assert.Equal(back, MyJsonConvert.FromObjToJson(MyJsonConvert.FromJsonToObjT<CLRSharp_Instance>(mono.env.GetType("Hot.All"), back)));
    }

    [Fact]
    public void InterpretedObjectWithNestedListsAndDictionariesGoesToJsonAndBackUnchanged()
    {
        MonoManager mono = Mono(false);
        string item = "{\"id\":1,\"name\":\"a\",\"f\":0.1,\"on\":false,\"d\":2.5}";
        // The same item appears in a list, a dictionary, a nested list beside an empty inner list,
        // and a three-level list of dictionaries. Exact string equality shows that field order,
        // 0.1, false and the empty [] all survive.
        string json = "{\"name\":\"bag\",\"items\":[" + item + "],\"byName\":{\"a\":" + item + "},\"grid\":[[" + item + "],[]],"
            + "\"deep\":[{\"o\":{\"i\":" + item + "}}],\"nums\":[[1,2],[3]],\"rows\":[{\"k\":\"v\"}],\"kv\":{\"x\":\"y\"}}";
        ICLRType bag = mono.env.GetType("Hot.Bag");
        object obj = MyJsonConvert.FromJsonToObjT<CLRSharp_Instance>(bag, json);
        string back = MyJsonConvert.FromObjToJson(obj);
        Assert.Equal(json, back);
        Assert.Equal(json, MyJsonConvert.FromObjToJson(MyJsonConvert.FromJsonToObjT<CLRSharp_Instance>(bag, back)));

        // A top-level list converts too, when the element's interpreted type is passed in.
        var list = MyJsonConvert.FromJsonToObjT<List<CLRSharp_Instance>>(mono.env.GetType("Hot.Item"), "[" + item + "]");
        Assert.Equal("[" + item + "]", MyJsonConvert.FromObjToJson(list));
    }
}
