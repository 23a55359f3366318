/*
 * Treats each subfolder of a web applications root as a package and each child folder whose name
 * parses as a Version as one of its versions. GetPackageById splits an id such as "my_app_1-0-2"
 * into name and version, finds that folder, reads its web.config app settings, and asks the
 * extensibility host whether the package should always run. InstallPackage copies one version
 * folder's whole tree into a destination. Every method recomputes the root through GetWebAppsPath,
 * so no state is kept between calls.
 */
using SolriVex.Admin.Common;
using SolriVex.Admin.Core.Extensibility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace SolriVex.Admin.Core
{
    public class PackagesManager
    {
        /// <summary>
        /// Returns a list of the currently available packages
        /// </summary>
        /// <returns></returns>
        public List<string> GetPackageNames()
        {
            string packagesPath = GetWebAppsPath();

            var result = new List<string>();
            // A missing root gives an empty list, never null.
            if (Directory.Exists(packagesPath))
            {
                result = Directory.GetDirectories(packagesPath)
                    .Select(p => Path.GetFileName(p))
                    .ToList();
            }

            return result;
        }

        public List<ApplicationPackageInfo> GetAllPackages()
        {
            var result = new List<ApplicationPackageInfo>();

            string packagesPath = GetWebAppsPath();

            if (Directory.Exists(packagesPath))
            {
                foreach (var packageDir in Directory.GetDirectories(packagesPath))
                {
                    var packageName = Path.GetFileName(packageDir);
                    // Adds one entry per parsed version, so a package folder with no version-named
                    // subfolders adds nothing.
                    foreach (var version in GetVersionsFromDirectory(packageDir))
                    {
                        result.Add(new ApplicationPackageInfo(packageName, version));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the package for our admin, based on the path
        /// c:\path\to\packages, c:\path\to\packages\name, packages\name,
        /// name, /name, and others, should return the same package information.
        /// </summary>
        /// <param name="packageName">Name of the package that may include the path as well.</param>
        /// <returns>The versions of the package</returns>
        public List<Version> GetVersionsByPackageName(string packageName)
        {
            // Only the backslash form of ".." is rejected here. A rooted packageName replaces the
            // root entirely in Path.Combine.
            if (packageName.Contains("..\\"))
            {
                throw new SecurityException("Searches for package versions cannot be run for a package name with '..\\' in the path.");
            }

            string packagesPath = GetWebAppsPath();
            return GetVersionsFromDirectory(Path.Combine(packagesPath, packageName));
        }

        public ApplicationPackageInfo GetPackageById(string id)
        {
            if (id.Contains("..\\"))
            {
                throw new SecurityException("Package id cannot contain '..\\'.");
            }

            // LastIndexOf keeps underscores inside the name: "my_app_1-0-2" gives name "my_app"
            // and version text "1.0.2".
            var index = id.LastIndexOf('_');
            if (index == -1) { return null; }

            var packageName = id
                .Substring(0, index);

            var versionText = id.Substring(index + 1).Replace('-', '.');
            // An id with no '_' or ending in '_' returns null, while a version that fails to parse
            // throws.
            if (string.IsNullOrEmpty(versionText)) { return null; }

            Version version;
            if (!Version.TryParse(versionText, out version))
            {
                throw new ApplicationException(string.Format("Invalid version sub-string in package id: {0}", id));
            }

            string webAppsPath = GetWebAppsPath();

            // The dotted text, not the parsed Version, names the folder, so "1-0-2" looks for a
            // folder named "1.0.2".
            string path = Path.Combine(webAppsPath, packageName, versionText);

            // GetFullPath resolves forms such as "../" that the backslash check above lets
            // through, so escaping the root is caught here.
            if (!IsWithinDirectory(path, webAppsPath))
            {
                throw new SecurityException("Package id must refer to a package inside the packages folder.");
            }

            if (!Directory.Exists(path))
            {
                return null;
            }

            var result = new ApplicationPackageInfo(packageName, version);

            var configMgr = new ConfigManager();
            result.AppConfigEntries = configMgr.GetAppConfigsFromConfigFile(Path.Combine(path, "web.config"));

            // GetHostForApp may load the package's extensibility dll into its own app domain, and
            // the using block unloads that domain through Dispose. If composition fails, the
            // exception leaves this method.
            using (var hostedExtensibility = AdminExtensibilityHost.GetHostForApp(path))
            {
                var alwaysRunning = hostedExtensibility.PackageDefaultAlwaysRunning;
                // A null value counts as not always running.
                result.AlwaysRunning = alwaysRunning.HasValue && alwaysRunning.Value;
            }

            return result;
        }

        public void InstallPackage(string packageName, string version, string destinationPath)
        {
            string webAppsPath = GetWebAppsPath();

            string packagePath = Path.Combine(webAppsPath, packageName, version);

            if (!IsWithinDirectory(packagePath, webAppsPath))
            {
                throw new SecurityException("Package name and version must refer to a package inside the packages folder.");
            }

            if (!Directory.Exists(packagePath))
            {
                throw new ApplicationException(string.Format("Cannot find package path: '{0}'", packagePath));
            }

            // The whole tree copy is passed as a single action, and the empty callback discards
            // its log messages.
            FileCopyWithRetries.Copy(
                () => CopyDirectoryContentsInternal(packagePath, destinationPath),
                logMessage => { /* do nothing potentially erroneous here */ });
        }

        private void CopyDirectoryContentsInternal(string packagePath, string destinationPath)
        {
            // copy over directory structure
            foreach (var directory in Directory.EnumerateDirectories(packagePath, "*", SearchOption.AllDirectories))
            {
                // Directories are created before files so that each File.Copy target folder
                // exists. For example, C:\P\app\1.0\bin maps to destinationPath\bin.
                Directory.CreateDirectory(directory.Replace(packagePath, destinationPath));
            }

            // copy over files
            foreach (var originalFileName in Directory.EnumerateFiles(packagePath, "*", SearchOption.AllDirectories))
            {
                // Overwrite is true, so existing files are replaced. Files already in the
                // destination that the package lacks are left in place.
                File.Copy(originalFileName, originalFileName.Replace(packagePath, destinationPath), true);
            }
        }

        public string GetWebAppsPath()
        {
            // When no x86 Program Files folder is found, the ProgramFiles(x86) variable is tried,
            // then "".
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // Where the platform knows no such folder (Mono on Linux gives ""), it comes from the environment.
            if (string.IsNullOrEmpty(programFiles))
                programFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? "";

            // With an empty programFiles, the result is the relative "SolriVex\WebApplications",
            // resolved against the current directory.
            return Path.Combine(programFiles, @"SolriVex\WebApplications");
        }

        private static bool IsWithinDirectory(string path, string baseDir)
        {
            // The appended separator stops a sibling such as "WebApplications2" from passing as
            // inside "WebApplications". It also means the root itself is not counted as inside.
            string fullBase = Path.GetFullPath(baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private List<Version> GetVersionsFromDirectory(string appDir)
        {
            var result = new List<Version>();

            if (Directory.Exists(appDir))
            {
                foreach (var versionDir in Directory.GetDirectories(appDir))
                {
                    Version version;
                    // Folder names that don't parse, such as "temp", are skipped.
                    if (Version.TryParse(Path.GetFileName(versionDir), out version))
                    {
                        result.Add(version);
                    }
                }
            }

            return result;
        }
    }
}
