/*
 * Contract for setting an application's always-running mode and checking support for it.
 */
namespace SolriVex.Admin.Common
{
    public interface IAdminIisMgrV1
    {
        void SetAlwaysRunning(string site, string appName, bool alwaysRunning);
        void CheckIfAlwaysRunningIsSupported();
    }

}
