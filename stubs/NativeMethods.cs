// Stand-in for the native imports of the editor's C++/CLI module: the C runtime's _exit (Mono maps msvcrt.dll to libc)
// and the Windows shell's ShellExecuteW, which runs the command registered in HKEY_CLASSES_ROOT for a verb of the file's type.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

public static class NativeMethods
{
    [DllImport("msvcrt.dll")]
    public static extern void _exit(int status);

    public static unsafe int ShellExecuteW(int hwnd, char* operation, char* file, int parameters, int directory, int showCmd)
    {
        string verb = null;
        string fileName = null;
        string fileType = null;
        string command = null;
        RegistryKey key = null;
        ProcessStartInfo startInfo = null;
        verb = Marshal.PtrToStringAuto(new IntPtr(operation));
        fileName = Marshal.PtrToStringAuto(new IntPtr(file));
        key = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(fileName));
        if (key != null)
        {
            fileType = key.GetValue("") as string;
            key.Close();
        }
        if (!string.IsNullOrEmpty(fileType))
        {
            key = Registry.ClassesRoot.OpenSubKey(string.Concat(fileType, "\\shell\\", verb, "\\command"));
            if (key != null)
            {
                command = key.GetValue("") as string;
                key.Close();
            }
        }
        if (string.IsNullOrEmpty(command))
        {
            return 31;
        }
        startInfo = new ProcessStartInfo("/bin/sh", string.Concat("-c '", command.Replace("%1", fileName).Replace("'", "'\\''"), "'"));
        startInfo.UseShellExecute = false;
        Process.Start(startInfo);
        // Always 33 in this stub, whereas Windows returns some value above 32 on success.
        return 33;
    }
}
