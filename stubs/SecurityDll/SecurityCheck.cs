// Stand-in for the security DLL: a small assembly the boot loads through MonoManager.InitDll.
public class SecurityCheck
{
    public static SecurityCheck GetInstance() { return new SecurityCheck(); }

    public bool Check() { return true; }
}
