/*
 * Names the two web services, DMS and Integration, with default values 0 and 1.
 */
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Helpers;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public enum WebService
    {
        DMS,
        Integration
    }
}
