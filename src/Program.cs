namespace OnboardMemoryManager
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using Helpers;
    using Properties;
    using System.Threading;
    using System.IO;

    internal class Program
    {
        /// <summary>
        /// Two guards keep one instance: a process scan that focuses an existing window, then a
        /// named mutex.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Check to see if another process already has the app open. If so, bring it to the
            // front, and close this instance out. 
            var thisAssembly = Assembly.GetExecutingAssembly();
            var currentProcess = Process.GetCurrentProcess();
            var productName = currentProcess.MainModule.FileVersionInfo.ProductName;
            var assemblyName = thisAssembly.GetName().Name;

            foreach(var process in Process.GetProcesses())
            {
                // Only processes with a main window, other than this one, are compared by product
                // name.
                if(process.MainWindowHandle != IntPtr.Zero && process.Id != currentProcess.Id)
                {
                    try
                    {
                        if (process.MainModule.FileVersionInfo.ProductName == productName && WindowHelpers.BringMainWindowToFront(process))                       
                            return;
                        
                    }
                    catch(System.ComponentModel.Win32Exception ex)
                    {
                        // Win32Exception is raised when another process's modules cannot be read,
                        // and such processes are skipped.
                        continue;
                    }
                }
            }

            // The "Global\" prefix makes the mutex visible across all sessions on the machine.
            var mutexName = "Global\\" + assemblyName;
            using (var mutex = new Mutex(true, mutexName, out var isNew))
            {
                // An instance that does not get the mutex exits without showing anything. "clean"
                // is only acted on by the instance that owns it.
                if(isNew == true)
                {
                    // The cache directory is in the user's temp folder, named after the assembly.
                    var assemblyCacheDir = Path.Combine(Path.GetTempPath(), assemblyName);

                    if (args.Contains("clean"))
                    {
                        waitForCloseAndCleanUp(assemblyCacheDir);
                        return;
                    }

                    // App.Main runs the WPF message loop and returns only when the app closes, and
                    // the loader is disposed after that.
                    using (new AssemblyLoader(assemblyCacheDir))
#pragma warning disable CA2000 // This is not the intended way to access App.Main()
                        App.Main();
#pragma warning restore CA2000

                    // A directory that survives disposal is handed to a new copy of this
                    // executable started with "clean". The mutex is let go first, so that the
                    // copy gets it and acts on "clean".
                    if (Directory.Exists(assemblyCacheDir))
                    {
                        mutex.Dispose();
                        Process.Start(thisAssembly.Location, "clean");
                    }
                }
            }
        }

        /// <summary>
        /// Due to how windows allows .dll files to stay locked after they are opened,
        /// the app will leave a cache directory of dlls open when it tries to delete them 
        /// upon successful closing. This is a one off process that closes the parent process
        /// and deletes the previous cache directory, ensuring no resources all locked.
        /// </summary>
        /// <param name="assemblyCacheDir">The parent directory to remove if it exists.</param>
        private static void waitForCloseAndCleanUp(string assemblyCacheDir)
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var timeSpentWaiting = 0;

            // Processes are matched by name, which equals the assembly name only while the
            // executable keeps that file name. This process is in the list, hence the "> 1" test.
            var closingProcesses = Process.GetProcesses().Where((p) => { return p.ProcessName == assemblyName; }).ToArray();

            // Wait for the other processes to exit, but only wait 5 seconds as a timeout.
            while (closingProcesses.Length > 1)
            {
                // Polls every 100 ms and breaks on the step that would pass 5000, so it sleeps at
                // most 50 times, about 5 s.
                timeSpentWaiting += 100;
                if(timeSpentWaiting > 5000) 
                {
                    break;
                }
                Thread.Sleep(100);
                closingProcesses = Process.GetProcesses().Where((p) => { return p.ProcessName == assemblyName; }).ToArray();
            }

            var thisProcessId = Process.GetCurrentProcess().Id;
            foreach(var process in closingProcesses)
            {
                if(process.Id != thisProcessId)
                {
                    try
                    {
                        // Anything still running after the wait is killed. Failures, such as a
                        // process that has already exited, are skipped.
                        process.Kill();
                    }
                    catch(Exception ex)
                    {
                        continue;
                    }
                }
            }

            if (Directory.Exists(assemblyCacheDir))
            {
                try
                {
                    // The delete is recursive. On failure, whatever was removed stays removed and
                    // the rest is left in place.
                    Directory.Delete(assemblyCacheDir, true);
                }
                catch (Exception e)
                {
                    // Just delete what we can.
                }
            }
        }
    }
}
