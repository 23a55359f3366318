using System;
using System.Reflection.Emit;
using System.Runtime.Remoting;
using Mono.Unix;
using Mono.Unix.Native;
using SolriVex.Indexing;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.ServiceHosting;

namespace SolriVex.WindowsService
{
    /// <summary>
    /// The application service host: serves 022's managers (and 020's IndexingManager) over remoting as its
    /// configuration file, SolriVex.WindowsService.exe.config, names them, with the credentials sink checking each
    /// call's login token, and runs the indexing job on 029's ServiceHost, until Ctrl+C or SIGTERM. The database is
    /// the one of ApplicationService.config beside it.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            StartDynamicCodeHeap();
            // Mono's FormsAuthentication (the login tokens) needs the application's virtual path, which only
            // ASP.NET sets; the machine key comes from the configuration file.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            SecurityManager.InitializeRemotingSecurity();
            new IndexingManager().RestartIndexing();
            Console.WriteLine("SolriVex application service started; Ctrl+C or SIGTERM stops it.");

            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });

            ServiceHost.Instance.Dispose();
            Console.WriteLine("SolriVex application service stopped.");
            return 0;
        }

        /// <summary>
        /// Mono 6.8 keeps the code of dynamic methods in a heap of its own (dlmalloc), which maps a block above
        /// 256 KB by itself. The heap takes its lowest address from its first segment; a block mapped before that
        /// segment may lie below it, and freeing a block below the lowest address aborts the process. The indexing
        /// job's NEST client compiles such a method first (its serializer of QueryContainer), which Mono frees at
        /// exit: SIGABRT, exit code 134. A small dynamic method compiled first makes the heap's first segment.
        /// </summary>
        private static void StartDynamicCodeHeap()
        {
            var method = new DynamicMethod("Start", typeof(void), Type.EmptyTypes);
            method.GetILGenerator().Emit(OpCodes.Ret);
            method.Invoke(null, null);
        }
    }
}
