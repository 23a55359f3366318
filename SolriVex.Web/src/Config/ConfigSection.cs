using System.Configuration;
using System.Web.Configuration;

namespace SolriVex.Web.Config
{
    /// <summary>
    /// The solriVex section of the site's web.config: &lt;solriVex&gt;&lt;settings&gt;&lt;add key=".." value=".."/&gt;...
    /// (the same keys AppConfigHelper reads).
    /// </summary>
    public class ConfigSection : ConfigurationSection
    {
        public static ConfigSection Current
        {
            get { return (ConfigSection)WebConfigurationManager.GetSection("solriVex"); }
        }

        [ConfigurationProperty("settings")]
        public KeyValueConfigurationCollection Settings
        {
            get { return (KeyValueConfigurationCollection)this["settings"]; }
        }
    }
}
