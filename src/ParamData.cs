/*
 * Pairs a parameter's Type with its value, as CallProxy.CallFunc consumes them.
 */
using System;
using CLRSharp;

//将热更中参数的类型和参数值数据绑定为一个进行传递
public class ParamData
{
    public Type type;
    public object val;

    public ParamData(Type tp, object val)
    {
        this.type = tp;
        this.val = val;
    }
}
