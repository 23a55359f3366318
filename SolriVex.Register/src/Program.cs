using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Timer = System.Timers.Timer;

namespace SolriVex.Register
{
    class Program
    {

        static int Main(string[] args)
        {
            try
            {
                // Expects a regasm argument string first and the manifest folder second; the
                // folder is only used when registering.
                if (args.Length == 2)
                {
                    var ownDir      = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    var windowsDir  = Environment.GetEnvironmentVariable("SystemRoot");
                    // Always the 32-bit Framework 4 regasm, whatever view the registry entries
                    // went to.
                    var regasmPath  = windowsDir + "\\Microsoft.NET\\Framework\\v4.0.30319\\regasm.exe";
                    
                    try {
                        // Any first argument containing "unregister" selects removal; the same
                        // argument is handed to regasm unchanged.
                        if (args[0].Contains("unregister")) {
                            OutlookRegistryData.UnRegisterAddInGlobal();
                        }
                        else {
                            OutlookRegistryData.RegisterAddInGlobal(args[1]);
                        }

                        ProcessStartInfo p = new ProcessStartInfo(regasmPath, args[0])
                        {
                            WorkingDirectory    = ownDir
                           ,UseShellExecute     = false
                        };
                        using (Process process = Process.Start(p))
                        {
                            process.WaitForExit();
                            // Exit codes 0 and 1 both count as success here; any other code
                            // returns -1.
                            if (process.ExitCode != 0 && process.ExitCode != 1)
                            {
                                Console.WriteLine();
                                Console.WriteLine("ExitCode: " + process.ExitCode.ToString());
                                PauseConsole();
                                return -1;
                            }
                            return 0;
                        }

                    }
                    catch (Exception e) {
                        Console.WriteLine();
                        Console.WriteLine("Failed to run " + regasmPath + " with arguments = " + args[0] + Environment.NewLine + e.Message);
                        PauseConsole();
                        return -1;
                    }
                }
                Console.WriteLine();
                Console.WriteLine("Incorrect number of Parameters. Two parameters are expected.");
                PauseConsole();
                return -1;
            }
            catch (Exception e) {
                Console.WriteLine();
                Console.WriteLine(e.Message);                
                PauseConsole();
                return -1;
            }
        }


        static void PauseConsole()
        {
            var seconds = 5;
            Console.Write("Exiting in 5");
            // Points at the "5" just written so each tick overwrites that one digit.
            int cursorPos = Console.CursorLeft - 1;
            Timer countdownTimer = new Timer(1000);
            countdownTimer.Elapsed += delegate 
            { 
                if (--seconds > 0)
                {
                    Console.CursorLeft = cursorPos;
                    Console.Write(seconds);
                }
                else
                    countdownTimer.Stop();
            };
            countdownTimer.Start();
            // Blocks for the full 5 seconds while the timer counts down on another thread; the
            // console then exits.
            new ManualResetEventSlim().Wait(5000);
        }

    }
}
