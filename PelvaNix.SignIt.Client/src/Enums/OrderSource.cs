/*
 * Order origins numbered from 1, so zero is undefined; each carries a camel-case Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace PelvaNix.SignIt.Client.Enums
{
    public enum OrderSource
    {
        [Display(Name="leapRightClick")]
        LeapRightClick = 1,
        [Display(Name = "smokeballBoost")]
        SmokeballBoost = 2
    }
}
