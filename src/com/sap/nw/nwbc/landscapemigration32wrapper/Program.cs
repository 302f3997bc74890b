using System;
using System.Runtime.InteropServices;

namespace com.sap.nw.nwbc.landscapemigration32wrapper
{
    class Program
    {
        private const string MigrationToolDll = "landscape_migration.dll";
        /// <summary>
        /// The native export must match this signature. Without an UnmanagedFunctionPointer
        /// attribute the call uses the platform default convention (stdcall on x86), and bool is
        /// marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        delegate bool ExecuteLandscapeMigrationCheckDelegate();

        /// <summary>
        /// Entry Point: Loads the landscape_migration.dll and tries to execute the function 'Execute_Landscape_Migration_Check'
        /// </summary>
        /// <param name="args">Expecting an argument with the SAP GUI installation path</param>
        /// <returns>Exit code</returns>
        static int Main(string[] args)
        {
            // This stays 0 unless the check runs and returns true. A missing argument, a load
            // failure and an exception during the call all exit with 0.
            int landscapeMigrationToolReturnValue = 0;
            if (args.Length < 1)
            {
                Console.WriteLine("No SAP GUI installation directory found...cannot load landscape_migration.dll");
                // Exits with 0, the same code as a check that returns false.
                return 0;
            }

            string sapGuiPath = args[0]; // e.g.: c:/SAP/FrontEnd/SAPGUI
            string migrationToolPath = System.IO.Path.Combine(sapGuiPath, MigrationToolDll); // c:/SAP/FrontEnd/SAPGUI/landscape_migration.dll

            Console.WriteLine("Started LandscapeMigration32Wrapper.exe with following SAP GUI installation path: " + sapGuiPath);

            try
            {
                /* the system probes for the dlls-location by the following algorithm:
                 * 1. the directory from which the application loaded (e.g.: working directory)
                 * 2. system-directory (SHGetFolderPath-api with CSIDL_SYSTEM)
                 * 3. 16 bit system directory
                 * 4. windows-directory (SHGetFolderPath-api with CSIDL_WINDOWS)
                 * 5. ...all paths defined in the PATH-environment variable...
                 * https://docs.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setdlldirectoryw
                 */
                Win32.SetDllDirectory(sapGuiPath);

                Console.WriteLine("Try to load the landscape migration DLL from here: " + migrationToolPath);

                // C# doesn't provide an API for dynamic loading of a DLL, so we need to use old-school Win32 APIs
                IntPtr landscapeMigrationToolModule = Win32.LoadLibrary(migrationToolPath);

                if (landscapeMigrationToolModule == IntPtr.Zero)
                {
                    /* https://msdn.microsoft.com/de-de/library/ms681381(v=vs.85).aspx
                       If the function fails, the return value is NULL. To get extended error information, call GetLastError. */
                    int errorCode = Marshal.GetLastWin32Error();
                    // The outer catch reports this and exits with 0. The finally below is not
                    // reached, so nothing is freed.
                    throw new Exception("Failed to load library with errorCode: " + errorCode);
                }

                try
                {
                    Console.WriteLine("DLL successfully loaded");

                    Console.WriteLine("Try to execute landscape migration check");

                    // A missing export yields IntPtr.Zero, which makes
                    // GetDelegateForFunctionPointer throw; the catch below handles it.
                    IntPtr pAddressOfFunctionToCall = Win32.GetProcAddress(landscapeMigrationToolModule, "Execute_Landscape_Migration_Check");
                    // Dynamically call the function in the loaded DLL
                    var function = Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(ExecuteLandscapeMigrationCheckDelegate)) as ExecuteLandscapeMigrationCheckDelegate;

                    if (function == null)
                    {
                        throw new ArgumentNullException("function");
                    }
                    var result = function();
                    Console.WriteLine("Call to Execute_Landscape_Migration_Check returns with result = " + result);
                    // Maps true to exit code 1 and false to exit code 0.
                    landscapeMigrationToolReturnValue = result ? 1 : 0;
                }
                catch (Exception exception)
                {
                    // The exception is not rethrown, so the finally still unloads the module and
                    // the exit code keeps its last value.
                    Console.WriteLine("Exception occured while trying to execute the function: " + exception.Message);
                }
                finally
                {
                    // unload DLL module
                    if (landscapeMigrationToolModule != IntPtr.Zero && Win32.FreeLibrary(landscapeMigrationToolModule))
                    {
                        Console.WriteLine("DLL successfully unloaded");
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Failed to load  landscape_migration.dll");
                Console.WriteLine(exception.Message);
            }

            Console.WriteLine("LandscapeMigration32Wrapper.exe exits with return value: " + landscapeMigrationToolReturnValue);
            return landscapeMigrationToolReturnValue;
        }
    }

    public static class Win32
    {
        [DllImport("kernel32", BestFitMapping = false, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// SetLastError is needed for Main to read the load failure through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr LoadLibrary(string dllName);

        /// <summary>
        /// Export names are ANSI strings, and kernel32 has only an ANSI GetProcAddress.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }

}
