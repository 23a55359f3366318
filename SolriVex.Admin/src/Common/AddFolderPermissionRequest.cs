/*
 * Carries an application name, app pool name and folder for a folder permission request.
 */
namespace SolriVex.Admin.Common
{
  public class AddFolderPermissionRequest
  {
    // ApplicationName
    public string AppName { get; set; }

    public string AppPoolName { get; set; }

    public string Folder { get; set; }
  }
}
