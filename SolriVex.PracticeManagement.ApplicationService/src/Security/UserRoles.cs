/*
 * Roles with single-letter codes: Client is C, Staff is P, and Service is S.
 */
using SolriVex.Common;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
    public enum UserRoles
    {
        [Code("C")]
        Client,
        [Code("P")]
        Staff,
        [Code("S")]
        Service
    }
}
