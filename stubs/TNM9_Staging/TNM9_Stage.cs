// Stand-in for TNM9_Staging, the staging library of NorthCon21's maker, which no registry serves.
// NorthCon21 asks it only for the versions of its staging release, which fill the version 21 items
// 2117 (Schema ID Version Current), 2156 (AJCC API Version Current) and 2158 (AJCC Cancer
// Surveillance API Version Current). The release this stand-in stands for has these versions:

namespace TNM9_Staging
{
    /// <summary>
    /// The versions of the staging release.
    /// </summary>
    public class TNM9_Stage
    {
        public const string SEER_VERSION = "2.0";
        public const string AJCC_VERSION = "08.02.00";
        public const string TNM_VERSION = "08.02.00.2021";

        /// <summary>
        /// The version of the staging release and that of its AJCC Cancer Surveillance API.
        /// </summary>
        public void GetVersion(out string sVersion, out string sTNMVersion)
        {
            sVersion = SEER_VERSION;
            sTNMVersion = TNM_VERSION;
        }

        public string GetAJCCVersion()
        {
            return AJCC_VERSION;
        }

        public string GetSEERVersion()
        {
            return SEER_VERSION;
        }
    }
}
