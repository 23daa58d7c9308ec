/// <summary>
/// A callback with no return value that receives a single string argument.
/// </summary>
public delegate void FinishHandlerForPars(string pars);
