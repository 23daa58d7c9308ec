/*
 * Converts between JSON text and objects of the script type system (CLRSharp_Instance and the
 * lists, arrays and string-keyed dictionaries built from them), in both directions. When
 * MonoManager.Ins.useSystemAssem is set, both directions hand the work to JsonUtil and the rest of
 * the code is skipped. Otherwise reading parses the text with MyJson into a node tree;
 * FromJsonToObjT picks a result shape from T and the root node kind, and fromJson builds each
 * script instance field by field, recursing into nested instances. Writing walks the object with
 * FromObjToJsonNodeObject and FromObjToJsonNodeArray, which call each other for nested values, and
 * returns the node tree's text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using CLRSharp;

/// <summary>
/// Holds no state; every member is static, and the only outside setting read is the MonoManager
/// flag.
/// </summary>
public class MyJsonConvert {
	
	/// <summary>
	/// realType is the script type of the individual instances, not of the container T; it is
	/// passed unchanged to fromJson for every element. The result is typed object, so callers cast
	/// it to T, and null comes back for shapes the dispatcher does not handle.
	/// </summary>
	public static object FromJsonToObjT <T>(object realType, string json) {
		if (MonoManager.Ins.useSystemAssem) {
			// On this path realType is not used.
			return JsonUtil.DeserializeObject<T>(json);
		}
		
		// The text is parsed once here, and only the node tree is walked from then on.
		IJsonNode root = MyJson.Parse(json);
		return FromJsonToObjT<T>(realType, root);
	}

	/// <summary>
	/// Dispatches on the node kind and then on exact equality with typeof(T), so only the listed
	/// closed generic types are recognised. A root that is neither an object nor an array, or an
	/// array with an unlisted T, falls through to null.
	/// </summary>
	static object FromJsonToObjT<T>(object realType, IJsonNode node) {
		jsontype type = node.type;
		if(type == jsontype.Object) {
			// Each property value becomes one instance of realType, so {"a":{...},"b":{...}} gives
			// two entries keyed "a" and "b".
			if(typeof(T) == typeof(Dictionary<string, CLRSharp_Instance>)) {
				Dictionary<string, CLRSharp_Instance> result = new Dictionary<string,CLRSharp_Instance>();
				foreach(var kv in node.asDict()) {
					CLRSharp_Instance inst = fromJson(realType, kv.Value) as CLRSharp_Instance;
					result.Add(kv.Key, inst);
				}
				return result;
			}
			else if(typeof(T) == typeof(Dictionary<string, List<CLRSharp_Instance>>)){
				Dictionary<string, List<CLRSharp_Instance>> result = new Dictionary<string, List<CLRSharp_Instance>>();
				foreach(var kv in node.asDict()) {
					// Every property value must be a JSON array; the `as` cast gives null for any
					// other node, and the loop below then fails.
					JsonNode_Array jarray = kv.Value as JsonNode_Array;
					List<CLRSharp_Instance> tempArray = new List<CLRSharp_Instance>();
					foreach(var n in jarray) {
						tempArray.Add(fromJson(realType, n) as CLRSharp_Instance);
					}
					result.Add(kv.Key, tempArray);
				}
				return result;
			}
			else if(typeof(T) == typeof(Dictionary<string, List<int>>)) {
				Dictionary<string, List<int>> result = new Dictionary<string, List<int>>();
				foreach(var kv in node.asDict()) {
					JsonNode_Array jarray = kv.Value as JsonNode_Array;
					List<int> intList = new List<int>();
					foreach(var n in jarray) {
						// Elements are read with AsInt, so each must be a number node.
						intList.Add(n.AsInt());
					}
					result.Add(kv.Key, intList);
				}
				return result;
			}
			else if(typeof(T) == typeof(CLRSharp_Instance)){
				// The whole object node is one instance of realType.
				return fromJson(realType, node);
			}
			else {
				// Any other T takes a round trip: the node is written back to text and
				// deserialized by JsonUtil, so such types do not need realType.
				return JsonUtil.DeserializeObject<T>(node.ToString());
			}
		}
		else if(type == jsontype.Array) {
			// In the nested-list branches below, the typed foreach casts every outer element to
			// JsonNode_Array, so a non-array element throws InvalidCastException.
			JsonNode_Array node_array = node as JsonNode_Array;
			if(typeof(T) == typeof(List<CLRSharp_Instance>)) {
				List<CLRSharp_Instance> result = new List<CLRSharp_Instance>();
				foreach(IJsonNode n in node_array) {
					CLRSharp_Instance inst = fromJson(realType, n) as CLRSharp_Instance;
					result.Add(inst);
				}
				return result;
			}
			else if(typeof(T) == typeof(List<List<CLRSharp_Instance>>)) {
				List<List<CLRSharp_Instance>> result = new List<List<CLRSharp_Instance>>();
				foreach(JsonNode_Array na in node_array) {
					List<CLRSharp_Instance> temp = new List<CLRSharp_Instance>();
					foreach(IJsonNode n in na) {
						CLRSharp_Instance inst = fromJson(realType, n) as CLRSharp_Instance;
						temp.Add(inst);
					}
					result.Add(temp);
				}
				return result;
			}
			else if(typeof(T) == typeof(List<List<string>>)) {
				List<List<string>> result = new List<List<string>>();
				foreach(JsonNode_Array na in node_array) {
					List<string> temp = new List<string>();
					foreach(IJsonNode n in na) {
						temp.Add(n.AsString());
					}
					result.Add(temp);
				}
				return result;
			}
			else if(typeof(T) == typeof(List<List<int>>)) {
				List<List<int>> result = new List<List<int>>();
				foreach(JsonNode_Array na in node_array) {
					List<int> temp = new List<int>();
					foreach(IJsonNode n in na) {
						temp.Add(n.AsInt());
					}
					result.Add(temp);
				}
				return result;
			}
		} 
		// Reached for scalar roots and for array roots whose T matches no branch.
		return null;
	}
	
	
	// 将Node还原成Object
	static object fromJson(object realType, IJsonNode tempData)
	{
		//把成员解析出来
		ICLRType tpSrc = realType as ICLRType;
		// Only script-defined types are built; for any other type the method returns null, and
		// that null is what a field of such a type receives.
		if (tpSrc is CLRSharp.Type_Common_CLRSharp) {
			// The parameterless constructor is invoked on the new instance before any JSON is
			// applied, so its initial values stay in place for every field the JSON leaves out.
			CLRSharp.CLRSharp_Instance obj = new CLRSharp_Instance(tpSrc as CLRSharp.ICLRType_Sharp);
			tpSrc.GetMethod(".ctor", MethodParamList.constEmpty()).Invoke(null, obj, new object[0]);
			
			// The loop runs over the type's declared fields, not over the JSON keys, so JSON
			// properties with no matching field are ignored.
			string[] names = tpSrc.GetFieldNames();

			foreach (string name in names) {
				IField field = tpSrc.GetField(name);
				if (field.isStatic)
					continue;
				// tempData must be an object node; `as` gives null otherwise and ContainsKey below
				// then fails.
				JsonNode_Object jsonData = tempData as JsonNode_Object;
				// A missing key or an explicit JSON null leaves the value the constructor set.
				if (!jsonData.ContainsKey (name))
					continue;
				if (jsonData[name].IsNull()) {
					continue;
				}
				if (field.FieldType == null)
					continue;
				// The field type is compared by exact equality against each listed type, and the
				// first match wins; any type not listed reaches the recursive fallback at the end.
				if (field.FieldType.TypeForSystem == typeof(System.Int32)) {
					obj.Fields [name] = jsonData[name].AsInt ();
				} else if (field.FieldType.TypeForSystem == typeof(System.Int64)) {
					obj.Fields [name] = jsonData[name].AsLong ();
				} else if (field.FieldType.TypeForSystem == typeof(System.Single)) {
					obj.Fields [name] = jsonData[name].AsFloat ();
				}else if (field.FieldType.TypeForSystem == typeof(System.Double)) {
					obj.Fields [name] = jsonData[name].AsDouble ();
				}else if (field.FieldType.TypeForSystem == typeof(System.String)) {
					obj.Fields [name] = jsonData[name].AsString ();
				}else if (field.FieldType.TypeForSystem == typeof(System.Boolean)) {
					obj.Fields [name] = jsonData[name].AsBool ();
				} else if (field.FieldType.TypeForSystem == typeof(List<System.String>)) {
					List<string> lstString = new List<string> ();
					// The list is stored before it is filled; because the field holds the same
					// list object, the items added below still end up in the field.
					obj.Fields [name] = lstString;
					// Each element is cast to JsonNode_ValueString, so a number inside a string
					// list throws rather than being converted.
					foreach (JsonNode_ValueString s in jsonData[name].AsList ())
						lstString.Add ((string)s);
				} else if (field.FieldType.TypeForSystem == typeof(List<int>)) {
					List<int> lstInts = new List<int> ();
					obj.Fields [name] = lstInts;
					// Elements must be number nodes; their conversion to int, float or double goes
					// through the node type's explicit conversions.
					foreach (JsonNode_ValueNumber s in jsonData[name].AsList ())
						lstInts.Add ((int)s);
				} else if (field.FieldType.TypeForSystem == typeof(List<float>)) {
					List<float> lstFloats = new List<float> ();
					obj.Fields [name] = lstFloats;
					foreach (JsonNode_ValueNumber s in jsonData[name].AsList ())
						lstFloats.Add ((float)s);
				} else if (field.FieldType.TypeForSystem == typeof(List<double>)) {
					List<double> lstDoubles = new List<double> ();
					obj.Fields [name] = lstDoubles;
					foreach (JsonNode_ValueNumber s in jsonData[name].AsList ())
						lstDoubles.Add ((double)s);
				} else if (field.FieldType.TypeForSystem == typeof(List<CLRSharp.CLRSharp_Instance>)) {
					JsonNode_Array jarray = jsonData[name] as JsonNode_Array;
					List<CLRSharp_Instance> lstVar = new List<CLRSharp_Instance> ();
					obj.Fields [name] = lstVar;
					// SubTypes[0] is the list's element type; for a List<Item> field it is Item,
					// and every element is built as an Item.
					ICLRType subType = field.FieldType.SubTypes [0];
					foreach (JsonNode_Object s in jarray.AsList())
						lstVar.Add (fromJson(subType, s) as CLRSharp.CLRSharp_Instance);
				} else if (field.FieldType.TypeForSystem == typeof(List<Dictionary<string,string>>)) {
					JsonNode_Array jarray = jsonData[name] as JsonNode_Array;
					List<Dictionary<string,string>> lstDicts = new List<Dictionary<string,string>>();
					obj.Fields [name] = lstDicts;
					// Every inner object becomes a string map, with each value read through
					// AsString.
					foreach (JsonNode_Object s in jarray.AsList()) {
						Dictionary<string,string> anotherDict = new Dictionary<string, string>();
						foreach(var ss in s.asDict()) {
							anotherDict.Add(ss.Key, ss.Value.AsString());
						}
						lstDicts.Add(anotherDict);
					}
				} else if (field.FieldType.TypeForSystem == typeof(System.String[])) {
					// The array branches collect items into a list and store ToArray only after
					// the loop, so the field receives a fixed-size array.
					List<string> lstString = new List<string> ();
					foreach (JsonNode_ValueString s in jsonData[name].AsList ())
						lstString.Add ((string)s);
					obj.Fields [name] = lstString.ToArray ();
				} else if (field.FieldType.TypeForSystem == typeof(int[])) {
					List<int> lstInts = new List<int> ();
					foreach (JsonNode_ValueNumber s in jsonData[name].AsList ())
						lstInts.Add ((int)s);
					obj.Fields [name] = lstInts.ToArray ();
				} else if (field.FieldType.TypeForSystem == typeof(float[])) {
					List<float> lstFloats = new List<float> ();
					foreach (JsonNode_ValueNumber s in jsonData[name].AsList ())
						lstFloats.Add ((float)s);
					obj.Fields [name] = lstFloats.ToArray ();
				} else if (field.FieldType.TypeForSystem == typeof(double[])) {
					List<double> lstDoubles = new List<double> ();
					foreach (JsonNode_ValueNumber s in jsonData[name].AsList ())
						lstDoubles.Add ((double)s);
					obj.Fields [name] = lstDoubles.ToArray ();
				} else if (field.FieldType.TypeForSystem == typeof(CLRSharp.CLRSharp_Instance[])) {
					JsonNode_Array jarray = jsonData[name] as JsonNode_Array;
					List<CLRSharp_Instance> lstVar = new List<CLRSharp_Instance> ();
					// As with the list case, SubTypes[0] gives the element type that each array
					// item is built as.
					ICLRType subType = field.FieldType.SubTypes [0];
					foreach (JsonNode_Object s in jarray.AsList())
						lstVar.Add (fromJson(subType,s) as CLRSharp.CLRSharp_Instance);
					obj.Fields [name] = lstVar.ToArray ();
				} else if (field.FieldType.TypeForSystem == typeof(List<List<string>>)) {
					// Each outer element must itself be an array; a non-array element gives null
					// from the cast and the inner loop then fails.
					JsonNode_Array jarray = jsonData[name] as JsonNode_Array;
					List<List<string>> lstVar = new List<List<string>> ();
					foreach (var s in jarray.AsList()) {
						List<string> subFields = new List<string>();
						foreach(var ss in (s as JsonNode_Array))
							subFields.Add(ss.AsString());
						lstVar.Add(subFields);
					}
					obj.Fields [name] = lstVar;
				} else if (field.FieldType.TypeForSystem == typeof(List<List<int>>)) {
					JsonNode_Array jarray = jsonData[name] as JsonNode_Array;
					List<List<int>> lstVar = new List<List<int>> ();
					foreach (var s in jarray.AsList()) {
						List<int> subFields = new List<int>();
						foreach(var ss in (s as JsonNode_Array))
							subFields.Add(ss.AsInt());
						lstVar.Add(subFields);
					}
					obj.Fields [name] = lstVar;
				} else if (field.FieldType.TypeForSystem == typeof(List<List<CLRSharp.CLRSharp_Instance>>)) {
					JsonNode_Array jarray = jsonData[name] as JsonNode_Array;
					List<List<CLRSharp_Instance>> lstVar = new List<List<CLRSharp_Instance>>();
					obj.Fields [name] = lstVar;
					foreach (var s in jarray.AsList()) {
						List<CLRSharp_Instance> subFields = new List<CLRSharp_Instance>();
						// The element type sits two levels down: SubTypes[0] is the inner List<X>
						// and its SubTypes[0] is X. It is looked up again for each outer element
						// but always gives the same type.
						ICLRType subType = field.FieldType.SubTypes[0].SubTypes[0];
						foreach(var ss in (s as JsonNode_Array))
							subFields.Add(fromJson(subType,ss) as CLRSharp.CLRSharp_Instance);
						lstVar.Add(subFields);
					}
				} else if (field.FieldType.TypeForSystem == typeof(List<Dictionary<string,Dictionary<string,CLRSharp.CLRSharp_Instance>>>)) {
					JsonNode_Array jarray = jsonData[name] as JsonNode_Array;
					List<Dictionary<string,Dictionary<string,CLRSharp_Instance>>> lstVar = new List<Dictionary<string,Dictionary<string,CLRSharp_Instance>>>();
					obj.Fields [name] = lstVar;
					foreach (var s in jarray.AsList()) {
						var dictObj = s as JsonNode_Object;
						Dictionary<string,Dictionary<string,CLRSharp_Instance>> subFields = new Dictionary<string, Dictionary<string, CLRSharp_Instance>>();
						foreach(var ss in dictObj.asDict()) {
							Dictionary<string, CLRSharp_Instance> innerDict = new Dictionary<string, CLRSharp_Instance>();
							foreach(var sitem in ss.Value.asDict()) {
								// The path walks List to its Dictionary element (SubTypes[0]),
								// then to that dictionary's value type (SubTypes[1], the inner
								// Dictionary), then to the inner value type (SubTypes[1] again);
								// for List<Dictionary<string,Dictionary<string,Item>>> it gives
								// Item.
								CLRSharp_Instance theObj = fromJson(field.FieldType.SubTypes[0].SubTypes[1].SubTypes[1], sitem.Value)
									as CLRSharp_Instance;
								innerDict.Add(sitem.Key, theObj);
							}
							subFields.Add(ss.Key, innerDict);
						}
						lstVar.Add(subFields);
					}
				} else if (field.FieldType.TypeForSystem == typeof(Dictionary<string, CLRSharp_Instance>)) {
					Dictionary<string, CLRSharp_Instance> tempDict = new Dictionary<string, CLRSharp_Instance>();
					foreach(var data in (jsonData[name] as JsonNode_Object).asDict()) {
						JsonNode_Object rawObj = data.Value as JsonNode_Object;
						string key = data.Key;
						// SubTypes[1] is the dictionary's value type, since SubTypes[0] is the
						// string key.
						CLRSharp_Instance value = fromJson(field.FieldType.SubTypes[1], rawObj) as CLRSharp_Instance;
						tempDict.Add(key, value);
					}
					obj.Fields[name] = tempDict;
				} else if (field.FieldType.TypeForSystem == typeof(Dictionary<string, List<CLRSharp.CLRSharp_Instance>>)) {
					Dictionary<string,List<CLRSharp_Instance>> tempDict = new Dictionary<string, List<CLRSharp_Instance>>();
					foreach(var data in (jsonData[name] as JsonNode_Object).asDict()) {
						JsonNode_Array jsonArray = data.Value as JsonNode_Array;
						List<CLRSharp_Instance> dictValue = new List<CLRSharp_Instance>();
						// SubTypes[1] is the value type List<X>, and its SubTypes[0] is X, the
						// type each array item is built as.
						ICLRType subType = field.FieldType.SubTypes[1].SubTypes[0];
						foreach(var subData in jsonArray.AsList()) {
							dictValue.Add(fromJson(subType, subData) as CLRSharp_Instance);
						}
						tempDict.Add(data.Key, dictValue);
					}
					obj.Fields[name] = tempDict;
				}  else if (field.FieldType.TypeForSystem == typeof(Dictionary<string, List<string>>)) {
					Dictionary<string, List<string>> tempDict = new Dictionary<string, List<string>>();
					foreach(var data in (jsonData[name] as JsonNode_Object).asDict()) {
						JsonNode_Array jsonArray = data.Value as JsonNode_Array;
						List<string> dictValue = new List<string>();
						foreach(var subData in jsonArray.AsList()) {
							dictValue.Add(subData.AsString());
						}
						tempDict.Add(data.Key, dictValue);
					}
					obj.Fields[name] = tempDict;
				} else if (field.FieldType.TypeForSystem == typeof(Dictionary<string, string>)) {
					Dictionary<string,string> tempDict = new Dictionary<string, string>();
					foreach(var data in (jsonData[name] as JsonNode_Object).asDict()) {
						// Values of any node kind are read with AsString.
						tempDict.Add(data.Key, data.Value.AsString());
					}
					obj.Fields[name] = tempDict;
				} else if(field.FieldType.TypeForSystem == typeof(CLRSharp.CLRSharp_Instance)) {
					// A nested instance is built from the field's own type, so nesting can go to
					// any depth.
					obj.Fields[name] = fromJson(field.FieldType, jsonData[name] as JsonNode_Object);
				} else {
					// Every other field type is also passed to fromJson, which returns null unless
					// that type is a script type.
					obj.Fields[name] = fromJson(field.FieldType, jsonData[name]);
				}
			}
			return obj;
		}
		else { //内建类型
			return null;
		}
	}

	

	/// <summary>
	/// Writes JSON text for an instance, for one of the listed list or array types, or for one of
	/// the listed dictionary types; the node writers below choose how each value is written.
	/// </summary>
	public static string FromObjToJson (object data) {
		if (MonoManager.Ins.useSystemAssem) {
			return JsonUtil.SerializeObject(data);
		}
		string result;
		// The route is picked by name. A runtime List type is written as a JSON array, and
		// everything else, maps of lists included, is written as an object.
		if(data.GetType().FullName.StartsWith("System.Collections.Generic.List")) {
			result = FromObjToJsonNodeArray(data).ToString();
		}
		else {
			result = FromObjToJsonNodeObject(data).ToString();
		}
		return result;
		
	}
	
	/// <summary>
	/// Values that are not script instances are only recognised as one of the listed dictionary
	/// types, checked by exact runtime type; anything else yields an empty object.
	/// </summary>
	static JsonNode_Object FromObjToJsonNodeObject(object data) {
		CLRSharp_Instance clrObj = data as CLRSharp_Instance;
		JsonNode_Object result = new JsonNode_Object ();
		if (clrObj == null) {
			if(data.GetType() == typeof(Dictionary<string,string>)) {
				Dictionary<string, string> tempDict = data as Dictionary<string, string>;
				foreach(var kv in tempDict) {
					// Values are written through SetDictValue, so each map comes out as one flat
					// JSON object.
					result.SetDictValue(kv.Key, kv.Value);
				}
				return result;
			}
			else if(data.GetType() == typeof(Dictionary<string, int>)) {
				Dictionary<string,int> tempDict = data as Dictionary<string, int>;
				foreach(var kv in tempDict) {
					result.SetDictValue(kv.Key, kv.Value);
				}
				return result;
			} else if(data.GetType() == typeof(Dictionary<string, double>)) {
				Dictionary<string, double> tempDict = data as Dictionary<string, double>;
				foreach(var kv in tempDict) {
					result.SetDictValue(kv.Key, kv.Value);
				}
				return result;
			}
			else if(data.GetType() == typeof(Dictionary<string, CLRSharp_Instance>)) {
				Dictionary<string, CLRSharp_Instance> tempDict = data as Dictionary<string, CLRSharp_Instance>;
				foreach(var kv in tempDict) {
					// Each value is written as its own nested object by recursing into this
					// method.
					JsonNode_Object itemNode = FromObjToJsonNodeObject (kv.Value);
					result.SetDictValue(kv.Key, itemNode);
				}
				return result;
			}
			else if(data.GetType() == typeof(Dictionary<string, Dictionary<string, CLRSharp_Instance>>)) {
				// Two-level maps give an object of objects, with each inner value written by
				// recursion.
				Dictionary<string, Dictionary<string, CLRSharp_Instance>> outerDict 
					= data as Dictionary<string, Dictionary<string, CLRSharp_Instance>>;
				foreach(var kv in outerDict) {
					Dictionary<string, CLRSharp_Instance> tempDict = kv.Value;
					JsonNode_Object itemDictNode = new JsonNode_Object();
					foreach(var innerKv in tempDict) {
						JsonNode_Object itemNode = FromObjToJsonNodeObject (innerKv.Value);
						itemDictNode.SetDictValue(innerKv.Key, itemNode);
					}
					result.SetDictValue(kv.Key, itemDictNode);
				}
				return result;
			}
			else if(data.GetType() == typeof(Dictionary<string, List<CLRSharp_Instance>>) || data.GetType() == typeof(Dictionary<string, List<string>>)
				|| data.GetType() == typeof(Dictionary<string, List<int>>)) {
				// Maps whose values are lists, as the reader reads them: each list goes through the array writer.
				foreach(System.Collections.DictionaryEntry kv in (System.Collections.IDictionary)data) {
					// The non-generic IDictionary view lets one loop serve all three map types;
					// the array writer then works out each value's list type for itself.
					result.SetDictValue((string)kv.Key, FromObjToJsonNodeArray(kv.Value));
				}
				return result;
			}
			else
				return result;
		} else {
			// For an instance, fields are listed from its script type, the same source the reader
			// uses.
			ICLRType clrType = clrObj.type;
			string[] names = clrType.GetFieldNames();
			foreach (string name in names) {
				// Fields that are missing or null are left out of the JSON, so reading the text
				// back leaves their constructor values.
				if(!clrObj.Fields.ContainsKey(name))
					continue;
				if(clrObj.Fields[name] == null)
					continue;
				IField field = clrType.GetField(name);
				if (field.FieldType.TypeForSystem == typeof(System.String)) {
					result[name] = new JsonNode_ValueString(clrObj.Fields[name].ToString());
				} else if (field.FieldType.TypeForSystem == typeof(System.Int32)) {
					// The unboxing casts require the stored value to be boxed as exactly the
					// field's type; for example, an int stored in an Int64 field throws
					// InvalidCastException.
					result[name] = new JsonNode_ValueNumber((int)clrObj.Fields[name]);
				} else if (field.FieldType.TypeForSystem == typeof(System.Int64)) {
					result[name] = new JsonNode_ValueNumber((long)clrObj.Fields[name]);
				} else if (field.FieldType.TypeForSystem == typeof(System.Boolean)) {
					// A bool is passed to the number node's constructor rather than to a separate
					// node type.
					result[name] = new JsonNode_ValueNumber((bool)clrObj.Fields[name]);
				} else if (field.FieldType.TypeForSystem == typeof(System.Single)) {
					result[name] = new JsonNode_ValueNumber((float)clrObj.Fields[name]);
				} else if (field.FieldType.TypeForSystem == typeof(System.Double)) {
					result[name] = new JsonNode_ValueNumber((double)clrObj.Fields[name]);
				} else if (field.FieldType.TypeForSystem == typeof(CLRSharp.CLRSharp_Instance)) {
					result[name] = FromObjToJsonNodeObject(clrObj.Fields[name]);
				} else if (field.FieldType.FullName.StartsWith("System.Collections.Generic.List") || field.FieldType.TypeForSystem.IsArray) {
					result[name] = FromObjToJsonNodeArray(clrObj.Fields[name]);
				} else if (field.FieldType.FullName.Contains("Dictionary")) {
					result[name] = FromObjToJsonNodeObject(clrObj.Fields[name]);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Dispatches on exact runtime type; an unlisted type, including an array whose element type is
	/// not converted below, yields an empty array.
	/// </summary>
	static JsonNode_Array FromObjToJsonNodeArray(object data) {
		JsonNode_Array result = new JsonNode_Array();
		// Arrays are written as lists of the same items, the form the reader's array branches read.
		if(data is string[]) data = new List<string>((string[])data);
		else if(data is int[]) data = new List<int>((int[])data);
		else if(data is float[]) data = new List<float>((float[])data);
		else if(data is double[]) data = new List<double>((double[])data);
		else if(data is CLRSharp_Instance[]) data = new List<CLRSharp_Instance>((CLRSharp_Instance[])data);
		// Scalar elements become value nodes, so a List<int> of 1, 2, 3 is written as [1,2,3].
		if(data.GetType() == typeof(List<string>)) {
			List<string> tempList = data as List<string>;
			foreach(var item in tempList) {
				result.Add(new JsonNode_ValueString(item));
			}
		}
		else if(data.GetType() == typeof(List<int>)) {
			List<int> tempList = data as List<int>;
			foreach(var item in tempList) {
				result.Add(new JsonNode_ValueNumber(item));
			}
		}
		else if(data.GetType() == typeof(List<float>)) {
			List<float> tempList = data as List<float>;
			foreach(var item in tempList) {
				result.Add(new JsonNode_ValueNumber(item));
			}
		}
		else if(data.GetType() == typeof(List<double>)) {
			List<double> tempList = data as List<double>;
			foreach(var item in tempList) {
				result.Add(new JsonNode_ValueNumber(item));
			}
		}
		else if(data.GetType() == typeof(List<CLRSharp_Instance>)) {
			List<CLRSharp_Instance> tempList = data as List<CLRSharp_Instance>;
			foreach(var item in tempList) {
				// Each instance element is written as an object through the object writer.
				JsonNode_Object subObj = FromObjToJsonNodeObject(item);
				result.AddArrayValue(subObj);
			}
		}
		else if(data.GetType() == typeof(List<List<string>>)) {
			List<List<string>> tempList = data as List<List<string>>;
			foreach(var item in tempList) {
				// Nested lists recurse, so each inner list becomes an inner JSON array.
				JsonNode_Array subArr = FromObjToJsonNodeArray(item);
				result.AddArrayValue(subArr);
			}
		}
		else if(data.GetType() == typeof(List<List<int>>)) {
			List<List<int>> tempList = data as List<List<int>>;
			foreach(var item in tempList) {
				JsonNode_Array subArr = FromObjToJsonNodeArray(item);
				result.AddArrayValue(subArr);
			}
		}
		else if(data.GetType() == typeof(List<List<CLRSharp_Instance>>)) {
			List<List<CLRSharp_Instance>> tempList = data as List<List<CLRSharp_Instance>>;
			foreach(var item in tempList) {
				JsonNode_Array subArr = FromObjToJsonNodeArray(item);
				result.AddArrayValue(subArr);
			}
		}
		else if(data.GetType() == typeof(List<Dictionary<string, string>>)) {
			List<Dictionary<string, string>> tempList = data as List<Dictionary<string, string>>;
			foreach(var item in tempList) {
				// Maps inside lists go back through the object writer, which handles only its
				// listed dictionary types.
				JsonNode_Object subObj = FromObjToJsonNodeObject(item);
				result.AddArrayValue(subObj);
			}
		}
		else if(data.GetType() == typeof(List<Dictionary<string, Dictionary<string, CLRSharp_Instance>>>)) {
			List<Dictionary<string, Dictionary<string, CLRSharp_Instance>>> tempList = data as List<Dictionary<string, Dictionary<string, CLRSharp_Instance>>>;
			foreach(var item in tempList) {
				JsonNode_Object subObj = FromObjToJsonNodeObject(item);
				result.AddArrayValue(subObj);
			}
		}
		else if(data.GetType() == typeof(List<Dictionary<string, CLRSharp_Instance>>)) {
			List<Dictionary<string,CLRSharp_Instance>> tempList = data as List<Dictionary<string, CLRSharp_Instance>>;
			foreach(var item in tempList) {
				JsonNode_Object subObj = FromObjToJsonNodeObject(item);
				result.AddArrayValue(subObj);
			}
		}
		// Returns the array even when it is empty, so a caller always receives a node.
		return result;
	}
}
