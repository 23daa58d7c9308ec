using System.Collections.Generic;
using CLRSharp;

public class CallProxy
{
    public object instance;
    public ICLRType wantType;

    private List<ICLRType> iclrTyptes;

    private List<object> datas;

    private MethodParamList list;

    private IMethod method02;

    private object result;

    public object CallFunc(string funName, params ParamData[] paramDatas)
    {
        iclrTyptes = new List<ICLRType>();
        datas = new List<object>();
        // Null or empty paramDatas leaves this empty list, which selects the parameterless
        // overload.
        list = MethodParamList.constEmpty();
        if (paramDatas != null && paramDatas.Length > 0)
        {
            for (int i = 0; i < paramDatas.Length; i++)
            {
                iclrTyptes.Add(MonoManager.Ins.env.GetType(paramDatas[i].type));
                datas.Add(paramDatas[i].val);
            }

            // Types keep the order of paramDatas, so the overload is matched by position.
            list = MethodParamList.Make(iclrTyptes.ToArray());
        }

        method02 = wantType.GetMethod(funName, list);
        result = method02.Invoke(MonoManager.Ins.context, instance, datas.ToArray(), true);

        // VBox results are unwrapped so callers get the plain value.
        if (result != null && result.GetType() == typeof (VBox))
        {
            VBox vBoxData = (VBox) result;
            result = vBoxData.BoxDefine();

            return result;
        }

        return result;
    }
}
