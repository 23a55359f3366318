using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace SolriVex.Remoting
{
  //
  // Determines Log Directory
  //
  public class Log
  {
    //
    // Get Log Directory
    //
    public static String GetLogPath()
    {
      // start with current directory
      string LogPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      // Only backslash separators are split, so the part count reflects a Windows path; with none
      // found Parts is 1 and the IIS lookup below is skipped.
      char[] delimiter = { '\\' };
      string[] StringDir = LogPath.Split(delimiter); // remove Assembly name and get directory from Path 
      int Parts = StringDir.GetLength(0);

      // running under IIS?
      if (LogPath.ToLower().Contains("temporary asp.net files"))
      {
        // replace with IIS log path
        string ApplicationName = "";
        // Paths with six or fewer parts leave ApplicationName empty, so the assembly directory is
        // returned unchanged.
        if (Parts > 6)
        {
          var StrWebAppDir = HttpRuntime.AppDomainAppVirtualPath;
          // Dots become separators too, so a virtual path "/a.b" yields the parts "", "a", "b" and
          // maps to folder a\b.
          string[] ArrayWebAppDir = StrWebAppDir.Replace('.', '/').Split('/');

          int AppNameLength = ArrayWebAppDir.GetLength(0);
          switch (AppNameLength)
          {
            case 2: // Service alone (i.e. only /solrivex directory)
              ApplicationName = ArrayWebAppDir[1];
              break;
            case 3: // Service with name or one of the subdirectories (e.g. SolriVex/Collections or SolriVex/ApplicationService)
              ApplicationName = ArrayWebAppDir[1] + "\\" + ArrayWebAppDir[2];
              break;
            // Deeper virtual paths still get an IIS path, under a folder literally named MISSING.
            default:
              ApplicationName = "MISSING";
              break;
          }
        }

        if (ApplicationName.Length > 0)
        {
          string strProgressFiles = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
          string strProgFiles = System.Environment.GetEnvironmentVariable("ProgramFiles");
          string strPathIIS = "\\SolriVex\\ApplicationService\\" + ApplicationName + "\\IIS";

          // The 64-bit Program Files folder wins; the x86 one is used whenever the first does not
          // exist, without checking it.
          if (Directory.Exists(strProgFiles + strPathIIS) == true)
          {
            LogPath = strProgFiles + strPathIIS;
          }
          else
          {
            LogPath = strProgressFiles + strPathIIS;
          }

        }
      }
      return LogPath;
    }
  }
}
