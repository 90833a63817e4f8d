/*
 * A lazily created single ini manager for the logon assistant, rebound to its ini file in the data
 * directory on every GetInstance call.
 */
using SyraRia.TBAUtilities;

namespace SyraRia.WLO
{
    /// <summary>
    /// Provides access to the ini file of the logon assistant.
    /// </summary>
    class CWLOConfigManager : CIniManager
    {
        static CWLOConfigManager m_objWLOConfiguration = null;

        /// <summary>
        /// Returns the single instance bound to the ini file in the data directory.
        /// </summary>
        /// <returns></returns>
        public static CWLOConfigManager GetInstance()
        {
            if (m_objWLOConfiguration == null)
            {
                m_objWLOConfiguration = new CWLOConfigManager();
            }
            // bind the Ini file in the data directory.
            string strIniFileName = "";
            // GetDataDirPath fills the string by reference, and the file name is appended without
            // adding a separator, so the directory it gives must already end with one.
            CDBUtilities.GetInstance().GetDataDirPath(ref strIniFileName);
            m_objWLOConfiguration.MakeIniFile(strIniFileName + "SyraRia.WLO.ini");

            return m_objWLOConfiguration;
        }
    }
}
