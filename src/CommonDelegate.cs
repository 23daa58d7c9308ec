    /// <summary>
    /// A callback with no return value that accepts any number of arguments as an object array.
    /// </summary>
    public delegate void CommonCallBack(params object[] objs);
