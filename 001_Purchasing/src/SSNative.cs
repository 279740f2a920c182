/*
 * Imports one entry point from the native library by P/Invoke with the cdecl calling convention,
 * and Setup passes it as a delegate to SystemBridgeCS.sysb_regist_copys.
 */
using System.Runtime.InteropServices;

public static class SSNative {

    const string PlugName = "ssnative";
    const CallingConvention PlugCall = CallingConvention.Cdecl;

    [DllImport(PlugName, CallingConvention = PlugCall)]
    public static extern int ssnative_copys(int key, System.IntPtr buffer, int bufferSize);

    public static void Setup() {
        SystemBridgeCS.sysb_regist_copys(ssnative_copys);
    }
}
