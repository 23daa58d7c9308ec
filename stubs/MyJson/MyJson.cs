// Stand-in for MyJson, the JSON node library the hot-update interpreter's scripts use (MyJsonConvert): a parser
// (System.Text.Json reads the text) into IJsonNode trees, and a writer (ToString gives the node's JSON text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public enum jsontype
{
    Null,
    Object,
    Array,
    String,
    Number,
    Bool,
}

public interface IJsonNode
{
    jsontype type { get; }
    bool IsNull();
    int AsInt();
    long AsLong();
    float AsFloat();
    double AsDouble();
    bool AsBool();
    string AsString();
    IList<IJsonNode> AsList();
    IDictionary<string, IJsonNode> asDict();
    void Write(StringBuilder sb);
}

public static class MyJson
{
    static readonly JsonDocumentOptions Options = new JsonDocumentOptions
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip,
    };

    public static IJsonNode Parse(string json)
    {
        using (JsonDocument doc = JsonDocument.Parse(json, Options))
            return FromElement(doc.RootElement);
    }

    static IJsonNode FromElement(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var obj = new JsonNode_Object();
                foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = FromElement(p.Value);
                return obj;
            case JsonValueKind.Array:
                var arr = new JsonNode_Array();
                foreach (JsonElement item in e.EnumerateArray()) arr.Add(FromElement(item));
                return arr;
            case JsonValueKind.String: return new JsonNode_ValueString(e.GetString());
            case JsonValueKind.Number: return JsonNode_ValueNumber.FromText(e.GetRawText());
            case JsonValueKind.True: return new JsonNode_ValueNumber(true);
            case JsonValueKind.False: return new JsonNode_ValueNumber(false);
            default: return new JsonNode_Null();
        }
    }

    internal static void Quote(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}

/// <summary>What every node shares: conversions a node of another kind refuses, and ToString as JSON text.</summary>
public abstract class MyJsonNode : IJsonNode
{
    public abstract jsontype type { get; }
    public virtual bool IsNull() { return false; }
    public virtual int AsInt() { throw Refuse("int"); }
    public virtual long AsLong() { throw Refuse("long"); }
    public virtual float AsFloat() { throw Refuse("float"); }
    public virtual double AsDouble() { throw Refuse("double"); }
    public virtual bool AsBool() { throw Refuse("bool"); }
    public virtual string AsString() { throw Refuse("string"); }
    public virtual IList<IJsonNode> AsList() { throw Refuse("list"); }
    public virtual IDictionary<string, IJsonNode> asDict() { throw Refuse("dictionary"); }
    public abstract void Write(StringBuilder sb);

    protected InvalidCastException Refuse(string what)
    {
        return new InvalidCastException("a JSON " + type + " is not a " + what);
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }
}

public class JsonNode_Null : MyJsonNode
{
    public override jsontype type { get { return jsontype.Null; } }
    public override bool IsNull() { return true; }
    public override string AsString() { return null; }
    public override void Write(StringBuilder sb) { sb.Append("null"); }
}

public class JsonNode_ValueString : MyJsonNode
{
    public string value;

    public JsonNode_ValueString(string value) { this.value = value; }

    public override jsontype type { get { return jsontype.String; } }
    public override bool IsNull() { return value == null; }
    public override string AsString() { return value; }
    public override int AsInt() { return int.Parse(value, CultureInfo.InvariantCulture); }
    public override long AsLong() { return long.Parse(value, CultureInfo.InvariantCulture); }
    public override float AsFloat() { return float.Parse(value, CultureInfo.InvariantCulture); }
    public override double AsDouble() { return double.Parse(value, CultureInfo.InvariantCulture); }
    public override bool AsBool() { return bool.Parse(value); }

    public override void Write(StringBuilder sb)
    {
        if (value == null) sb.Append("null");
        else MyJson.Quote(sb, value);
    }

    public static explicit operator string(JsonNode_ValueString node) { return node.value; }
}

/// <summary>A number, kept as its JSON text so that longs and floats read back exactly; or a bool.</summary>
public class JsonNode_ValueNumber : MyJsonNode
{
    readonly string text;
    readonly bool isBool;

    JsonNode_ValueNumber(string text, bool isBool)
    {
        this.text = text;
        this.isBool = isBool;
    }

    public JsonNode_ValueNumber(int value) : this(value.ToString(CultureInfo.InvariantCulture), false) { }
    public JsonNode_ValueNumber(long value) : this(value.ToString(CultureInfo.InvariantCulture), false) { }
    public JsonNode_ValueNumber(float value) : this(value.ToString("R", CultureInfo.InvariantCulture), false) { }
    public JsonNode_ValueNumber(double value) : this(value.ToString("R", CultureInfo.InvariantCulture), false) { }
    public JsonNode_ValueNumber(bool value) : this(value ? "true" : "false", true) { }

    internal static JsonNode_ValueNumber FromText(string text) { return new JsonNode_ValueNumber(text, false); }

    public override jsontype type { get { return isBool ? jsontype.Bool : jsontype.Number; } }

    public override double AsDouble()
    {
        return isBool ? (AsBool() ? 1 : 0) : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public override long AsLong()
    {
        long l;
        return !isBool && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (long)AsDouble();
    }

    public override int AsInt() { return checked((int)AsLong()); }
    public override float AsFloat() { return isBool ? (float)AsDouble() : float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture); }
    public override bool AsBool() { return isBool ? text == "true" : AsDouble() != 0; }
    public override string AsString() { return text; }
    public override void Write(StringBuilder sb) { sb.Append(text); }

    public static explicit operator int(JsonNode_ValueNumber node) { return node.AsInt(); }
    public static explicit operator long(JsonNode_ValueNumber node) { return node.AsLong(); }
    public static explicit operator float(JsonNode_ValueNumber node) { return node.AsFloat(); }
    public static explicit operator double(JsonNode_ValueNumber node) { return node.AsDouble(); }
    public static explicit operator bool(JsonNode_ValueNumber node) { return node.AsBool(); }
}

public class JsonNode_Array : MyJsonNode, IEnumerable<IJsonNode>
{
    readonly List<IJsonNode> items = new List<IJsonNode>();

    public override jsontype type { get { return jsontype.Array; } }
    public int Count { get { return items.Count; } }
    public IJsonNode this[int index] { get { return items[index]; } set { items[index] = value; } }

    public void Add(IJsonNode node) { items.Add(node ?? new JsonNode_Null()); }
    public void AddArrayValue(IJsonNode node) { Add(node); }
    public override IList<IJsonNode> AsList() { return items; }

    public IEnumerator<IJsonNode> GetEnumerator() { return items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public override void Write(StringBuilder sb)
    {
        sb.Append('[');
        for (int i = 0; i < items.Count; i++)
        {
            if (i > 0) sb.Append(',');
            items[i].Write(sb);
        }
        sb.Append(']');
    }
}

/// <summary>An object; keys are written in the order they were first set.</summary>
public class JsonNode_Object : MyJsonNode
{
    readonly Dictionary<string, IJsonNode> dict = new Dictionary<string, IJsonNode>();

    public override jsontype type { get { return jsontype.Object; } }

    public IJsonNode this[string key]
    {
        get { return dict[key]; }
        set { dict[key] = value ?? new JsonNode_Null(); }
    }

    public bool ContainsKey(string key) { return dict.ContainsKey(key); }
    public override IDictionary<string, IJsonNode> asDict() { return dict; }

    public void SetDictValue(string key, string value) { this[key] = new JsonNode_ValueString(value); }
    public void SetDictValue(string key, int value) { this[key] = new JsonNode_ValueNumber(value); }
    public void SetDictValue(string key, double value) { this[key] = new JsonNode_ValueNumber(value); }
    public void SetDictValue(string key, bool value) { this[key] = new JsonNode_ValueNumber(value); }
    public void SetDictValue(string key, IJsonNode value) { this[key] = value; }

    public override void Write(StringBuilder sb)
    {
        sb.Append('{');
        bool first = true;
        foreach (KeyValuePair<string, IJsonNode> kv in dict)
        {
            if (!first) sb.Append(',');
            first = false;
            MyJson.Quote(sb, kv.Key);
            sb.Append(':');
            kv.Value.Write(sb);
        }
        sb.Append('}');
    }
}
