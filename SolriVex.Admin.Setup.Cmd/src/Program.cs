/*
 * Parses command-line arguments to install, upgrade, remove or list admin web applications in IIS,
 * delegating the IIS work to IisManager. Main looks up the first argument in a table of operation
 * handlers and sets static option fields from the remaining arguments. Only then does it invoke
 * the handler, which reads those fields to decide the site scope, SSL setting and whether to force
 * upgrades. Any exception from a handler is printed and turns into exit code 1. Unless -nopause is
 * given, the program waits for a key press before exiting.
 */
using SolriVex.Admin.Common;
using SolriVex.Admin.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SolriVex.Admin.Setup.Cmd
{
    class Program
    {
        /// <summary>
        /// Maps each action switch to its handler, and every handler receives the full argument
        /// array. Keys must stay lowercase, because Main lowercases args[0] before the lookup.
        /// </summary>
        private static readonly Dictionary<string, Action<string[]>> _operations = new Dictionary<string, Action<string[]>>
        {
            { "-auto", Auto },
            { "-removeall", RemoveAll},
            { "-add", Add },
            { "-upgrade", Upgrade },
            { "-remove", Remove },
            { "-list", List }
        };

        /// <summary>
        /// Package name passed to IisManager on every add and upgrade.
        /// </summary>
        private const string SETUP_ZIP_FILE = "SyvoNoService.zip";

        /// <summary>
        /// Option flags filled in by Main before the handler runs. Handlers read them instead of
        /// parsing args again, so they are only valid after that setup step.
        /// </summary>
        private static bool _allSites = false;
        private static string _specificSite = null;
        private static bool _requireSsl = false;
        private static bool _forceArg = false;

        /// <summary>
        /// Returns 0 only when a handler ran to completion without throwing. Having no arguments or
        /// an unknown action returns 1. A handler that prints a message and returns early, such as
        /// a missing pathname, still yields 0.
        /// </summary>
        static int Main(string[] args)
        {
            bool successful = false;
            if (args.Length == 0)
            {
                PrintHeader();
                PrintUsage();
            }
            else if (!_operations.TryGetValue(args[0].ToLower(), out var operation))
            {
                PrintHeader();
                Console.WriteLine();
                Console.WriteLine("Invalid argument: {0}", args[0]);
                Console.WriteLine();
                PrintUsage();
            }
            else
            {
                // set some global state first
                if (args.Contains("-allsites"))
                    _allSites = true;

                if (args.Contains("-requiressl"))
                    _requireSsl = true;

                if (args.Contains("-force"))
                    _forceArg = true;

                // The value after each "-site" is taken, so the last occurrence wins. A "-site"
                // given as the final argument has no value and is ignored, leaving _specificSite
                // null.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-site" && i < args.Length - 1)
                    {
                        _specificSite = args[i + 1];
                    }
                }

                // Main operation here!
                try
                {
                    operation(args);

                    // operation was successful if we reach here without exceptions
                    successful = true;
                }
                catch (Exception ex)
                {
                    // print exceptions, and swallow
                    Console.WriteLine(ex.Message);
                }
            }

            // This check ignores case and runs on every path, including usage and invalid-argument
            // output.
            if (!args.Any(a => a.Equals("-nopause", StringComparison.OrdinalIgnoreCase)))
            {
                Console.WriteLine();
                Console.WriteLine("Press any key to continue");
                Console.ReadKey(true);
            }

            return successful ? 0 : 1;
        }

        /// <summary>
        /// Upgrades every admin application found in the current scope. Only when none are found
        /// does it add one under the fixed name SolriVexWebAdmin, on the -site value or on "Default
        /// Web Site".
        /// </summary>
        private static void Auto(string[] args)
        {
            var iisMgr = new IisManager();

            // Check if instance already exists for auto
            var apps = iisMgr.GetAdminApplications(_allSites, _specificSite);

            if (apps.Count > 0)
            {
                foreach (var app in apps)
                {
                    UpgradeApp(app, iisMgr);
                }
            }
            else
            {
                // Add admin
                var addedApp = iisMgr.AddAdminApplication(String.IsNullOrWhiteSpace(_specificSite) ? "Default Web Site" : _specificSite, "SolriVexWebAdmin", SETUP_ZIP_FILE, _requireSsl);
                Console.WriteLine("Added '{0}\\{1}'", addedApp.ServerSite, addedApp.Name);
            }
        }

        /// <summary>
        /// Removes each application returned for the current scope and reports each one. If the
        /// list is empty, nothing is printed.
        /// </summary>
        private static void RemoveAll(string[] args)
        {
            var iisMgr = new IisManager();
            var apps = iisMgr.GetAdminApplications(_allSites, _specificSite);
            foreach (var app in apps)
            {
                iisMgr.RemoveWebApplication(app.ServerSite, app.Name);
                Console.WriteLine("Removed '{0}\\{1}'", app.ServerSite, app.Name);
            }
        }


        /// <summary>
        /// args[1] is the application name. The site defaults to "Default Web Site" when -site is
        /// missing or blank, and the -requiressl flag is passed through.
        /// </summary>
        private static void Add(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Must specify pathname for 'add'");
                return;
            }

            var iisMgr = new IisManager();
            var addedApp = iisMgr.AddAdminApplication(
                String.IsNullOrWhiteSpace(_specificSite) ? "Default Web Site" : _specificSite,
                args[1], SETUP_ZIP_FILE, _requireSsl);

            Console.WriteLine("Added '{0}\\{1}'", addedApp.ServerSite, addedApp.Name);
        }


        /// <summary>
        /// Finds the first application in scope whose name equals args[1], ignoring case, then
        /// hands it to UpgradeApp so the version and -force rules apply.
        /// </summary>
        private static void Upgrade(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Must specify pathname for 'upgrade'");
                return;
            }

            var iisMgr = new IisManager();
            var app = iisMgr.GetAdminApplications(_allSites, _specificSite)
                .FirstOrDefault(a => a.Name.Equals(args[1], StringComparison.OrdinalIgnoreCase));

            if (app == null)
            {
                Console.WriteLine("Could not find application '{0}'", args[1]);
                return;
            }
            UpgradeApp(app, iisMgr);
        }

        /// <summary>
        /// Compares the app's recorded version with this assembly's version, trimmed to three
        /// parts. The upgrade runs only when the app is older, or when -force is set.
        /// </summary>
        private static void UpgradeApp(WebAppInfo app, IisManager iisMgr)
        {
            if (String.IsNullOrWhiteSpace(app.SolriVexAppVersion))
            {
                Console.WriteLine("Could not determine version for application '{0}'", app.Name);
                return;
            }

            var currentVersion = new Version(Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
            // Version's constructor throws on a string it cannot parse. That exception ends the
            // handler, and Main prints it and returns 1.
            var appVersion = new Version(app.SolriVexAppVersion);
            // With -force, both equal and newer versions fall through and are overwritten with the
            // packaged build.
            if (appVersion > currentVersion && !_forceArg)
            {
                Console.WriteLine("Application '{0}\\{1}' was not upgraded as it is already on new version '{2}'", app.ServerSite, app.Name, app.SolriVexAppVersion);
                return;
            }
            else if (appVersion == currentVersion && !_forceArg)
            {

                Console.WriteLine("Application '{0}\\{1}' was not upgraded as it is already on current version '{2}'", app.ServerSite, app.Name, app.SolriVexAppVersion);
                return;
            }

            iisMgr.UpgradeAdminApplication(app.ServerSite, app.Name, SETUP_ZIP_FILE);
            // The reported version is this tool's own three-part version, not one read back from
            // the upgraded application.
            Console.WriteLine("Upgraded application '{0}\\{1}' to version '{2}'", app.ServerSite, app.Name, currentVersion.ToString(3));
        }

        /// <summary>
        /// Removes only the first application in scope whose name matches args[1], ignoring case.
        /// </summary>
        private static void Remove(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Must specify pathname for 'remove'");
                return;
            }

            var iisMgr = new IisManager();
            var app = iisMgr.GetAdminApplications(_allSites, _specificSite)
                .FirstOrDefault(a => a.Name.Equals(args[1], StringComparison.OrdinalIgnoreCase));

            if (app == null)
            {
                Console.WriteLine("Could not find application '{0}'", args[1]);
                return;
            }

            iisMgr.RemoveWebApplication(app.ServerSite, app.Name);
            Console.WriteLine("Removed application '{0}\\{1}'", app.ServerSite, app.Name);
        }

        /// <summary>
        /// Prints one "site\name - vversion" line per application in scope. The version is printed
        /// as stored, even when it is empty.
        /// </summary>
        private static void List(string[] args)
        {
            var iisMgr = new IisManager();
            var apps = iisMgr.GetAdminApplications(_allSites, _specificSite);
            foreach (var app in apps)
            {
                Console.WriteLine("{0}\\{1} - v{2}", app.ServerSite, app.Name, app.SolriVexAppVersion);
            }
        }


        /// <summary>
        /// Prints a fixed banner followed by this assembly's version in three-part form, the same
        /// form UpgradeApp compares against.
        /// </summary>
        private static void PrintHeader()
        {
            Console.WriteLine(@"        _                    __  __           _            ");
            Console.WriteLine(@"       | |                  |  \/  |         | |           ");
            Console.WriteLine(@"       | |     __ ___      _| \  / | __ _ ___| |_ ___ _ __ ");
            Console.WriteLine(@"       | |    / _` \ \ /\ / / |\/| |/ _` / __| __/ _ \ '__|");
            Console.WriteLine(@"       | |___| (_| |\ V  V /| |  | | (_| \__ \ ||  __/ |   ");
            Console.WriteLine(@"       |______\__,_| \_/\_/ |_|  |_|\__,_|___/\__\___|_|   ");
            Console.WriteLine(@"                    *** Web Admin Setup ***              ");
            Console.WriteLine(@"                    ****** v{0} ***** ", Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
        }


        /// <summary>
        /// Help text for the actions in _operations and the option switches that Main reads. Keep
        /// it in step when switches are added or renamed.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine(@"                    ***** Usage Guide *****              ");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine(@"This setup tool installs Solrivex Web Admin to IIS.");
            Console.WriteLine(@"e.g. renrorio.exe -add MyAdmin -site ""Admin Site A""");
            Console.WriteLine();
            Console.WriteLine(@"********* Choose one of the following actions: *********");
            Console.WriteLine();
            Console.WriteLine(@"-auto");
            Console.WriteLine(@"Automatically add an insance of SolriVex Web Admin to the default path on the local IIS instance, or upgrade any existing instance(s) found.");
            Console.WriteLine();
            Console.WriteLine(@"-removeall");
            Console.WriteLine(@"Remove any instances of SolriVex Web Admin found in the local IIS instance.");
            Console.WriteLine();
            Console.WriteLine(@"-add <pathname>");
            Console.WriteLine(@"Add a new instance of SolriVex Web Admin to the specified path in the local IIS instance.");
            Console.WriteLine();
            Console.WriteLine(@"-upgrade <pathname>");
            Console.WriteLine(@"Upgrade an existing instance of SolriVex Web Admin at the specified path in the local IIS instance.");
            Console.WriteLine();
            Console.WriteLine(@"-remove <pathname>");
            Console.WriteLine(@"Remove an existing instance of SolriVex Web Admin from the specified path in the local IIS instance.");
            Console.WriteLine();
            Console.WriteLine(@"-list");
            Console.WriteLine(@"List installed instances of SolriVex Admin on the local IIS instance.");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine(@"********* Extra Options: *********");
            // Main actually scans the whole argument array for switches, so their order relative
            // to the action does not matter. Only the action's pathname must sit at args[1].
            Console.WriteLine("Specify options *after* action.");
            Console.WriteLine();
            Console.WriteLine(@"-site <WebSiteName>");
            Console.WriteLine(@"Specify the site to operate against. If not specified, defaults to 'Default Web Site'.");
            Console.WriteLine();
            Console.WriteLine(@"-allsites");
            Console.WriteLine(@"Specify the 'allsites' option to operate across all configured web sites on the local IIS instance. Not applicable to all actions.");
            Console.WriteLine();
            Console.WriteLine(@"-requiressl");
            Console.WriteLine(@"Specifies that the 'Require SSL' option should be enabled. Applicable only when adding a new SolriVex Web Admin service, and if the site has a Https binding configured.");
            Console.WriteLine();
            Console.WriteLine(@"-nopause");
            Console.WriteLine(@"Prevents application from finishing with 'Press any key to continue' prompt, useful in automation scenarios.");
        }
    }
}
