/*
 * Stand-in for SyraRia.EDS, the product's enrollment datastore, which is not part of this
 * repository. It reads SyraRia.EDS.ini in the data folder: [Features] holds PASSWORD_MANAGER=1|0,
 * and a section per user, named domain/user, holds EnrolledFingers=<count> and Theme=<name>.
 */
using SyraRia.TBAUtilities;

namespace SyraRia.EDS
{
    public enum Features
    {
        PASSWORD_MANAGER
    }

    public class CEnrollmentDatastore
    {
        private static CEnrollmentDatastore m_objInstance = null;

        public static CEnrollmentDatastore GetInstance()
        {
            if (m_objInstance == null)
            {
                m_objInstance = new CEnrollmentDatastore();
            }
            return m_objInstance;
        }

        public string GetTheme(string strUserName, string strDomain)
        {
            return ReadValue(strDomain + "/" + strUserName, "Theme");
        }

        /// <summary>
        /// Returns the number of the user's enrolled fingers.
        /// </summary>
        public int IsUserEnrolled(string strUserName, string strDomain)
        {
            int intCount;
            return int.TryParse(ReadValue(strDomain + "/" + strUserName, "EnrolledFingers"), out intCount) ? intCount : 0;
        }

        /// <summary>
        /// Returns 1 when the feature is listed, with bUsable telling whether it is on; else 0.
        /// </summary>
        public int GetFeaturesUsable(Features feature, out bool bUsable)
        {
            string strValue = "";
            bUsable = false;
            if (!Data().Read("Features", feature.ToString(), ref strValue))
            {
                return 0;
            }
            bUsable = strValue != "0";
            return 1;
        }

        private string ReadValue(string strSection, string strKey)
        {
            string strValue = "";
            Data().Read(strSection, strKey, ref strValue);
            return strValue;
        }

        private static CIniManager Data()
        {
            string strDataDir = "";
            CDBUtilities.GetInstance().GetDataDirPath(ref strDataDir);
            CIniManager objIni = new CIniManager();
            objIni.MakeIniFile(strDataDir + "SyraRia.EDS.ini");
            return objIni;
        }
    }
}
