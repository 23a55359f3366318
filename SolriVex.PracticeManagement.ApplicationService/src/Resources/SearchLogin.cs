/*
 * Serializable data holder that pairs a provider and its description with a user name and
 * password.
 */
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Resources
{
    [System.Serializable]
    public class SearchLogin
    {
        public string Provider { get; set; }
        public string User { get; set; }
        public string ProviderDescription { get; set; }
        public string Password { get; set; }
    }
}
