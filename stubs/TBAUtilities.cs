/*
 * Stand-in for SyraRia.TBAUtilities, a shared utility library of the product that is not part of
 * this repository. Only the members that the project calls are here: a plain ini file reader and
 * writer, the data and install folders, the session user, the first part of a website address,
 * a favicon download and the translated UI strings (read from SyraRia.Mui.ini beside this
 * assembly).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace SyraRia.TBAUtilities
{
    /// <summary>
    /// Reads and writes keys of a plain ini file ([section] lines, then key=value lines).
    /// Sections and keys are matched without regard to case.
    /// </summary>
    public class CIniManager
    {
        private string m_strIniFile = "";

        public void MakeIniFile(string strIniFile)
        {
            m_strIniFile = strIniFile;
        }

        public bool Read(string strSection, string strKey, ref string strValue)
        {
            if (!File.Exists(m_strIniFile))
            {
                return false;
            }
            List<string> lstLines = new List<string>(File.ReadAllLines(m_strIniFile));
            int iSectionEnd;
            int iLine = FindKey(lstLines, strSection, strKey, out iSectionEnd);
            if (iLine < 0)
            {
                return false;
            }
            strValue = lstLines[iLine].Substring(lstLines[iLine].IndexOf('=') + 1).Trim();
            return true;
        }

        public bool Write(string strSection, string strKey, string strValue)
        {
            try
            {
                List<string> lstLines = File.Exists(m_strIniFile) ? new List<string>(File.ReadAllLines(m_strIniFile)) : new List<string>();
                int iSectionEnd;
                int iLine = FindKey(lstLines, strSection, strKey, out iSectionEnd);
                string strLine = strKey + "=" + strValue;
                if (iLine >= 0)
                {
                    lstLines[iLine] = strLine;
                }
                else if (iSectionEnd >= 0)
                {
                    lstLines.Insert(iSectionEnd, strLine);
                }
                else
                {
                    lstLines.Add("[" + strSection + "]");
                    lstLines.Add(strLine);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_strIniFile)));
                File.WriteAllLines(m_strIniFile, lstLines.ToArray());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the line of the key within the section, or -1. iSectionEnd is the line after the
        /// last key line of the section, or -1 when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lstLines, string strSection, string strKey, out int iSectionEnd)
        {
            iSectionEnd = -1;
            bool bInSection = false;
            for (int i = 0; i < lstLines.Count; i++)
            {
                string strLine = lstLines[i].Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    bInSection = String.Equals(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                    {
                        iSectionEnd = i + 1;
                    }
                    continue;
                }
                if (bInSection && strLine.Length > 0)
                {
                    iSectionEnd = i + 1;
                    int iEquals = strLine.IndexOf('=');
                    if (iEquals > 0 && String.Equals(strLine.Substring(0, iEquals).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// The product's folders. The data folder is SYRARIA_DATA_DIR when that is set, else SyraRia in
    /// the common application data folder; the install folder is the folder of this assembly.
    /// Both end with a separator.
    /// </summary>
    public class CDBUtilities
    {
        private static CDBUtilities m_objInstance = null;

        public static CDBUtilities GetInstance()
        {
            if (m_objInstance == null)
            {
                m_objInstance = new CDBUtilities();
            }
            return m_objInstance;
        }

        public void GetDataDirPath(ref string strPath)
        {
            string strDir = Environment.GetEnvironmentVariable("SYRARIA_DATA_DIR");
            if (String.IsNullOrEmpty(strDir))
            {
                strDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyraRia");
            }
            strPath = WithSeparator(strDir);
        }

        public void GetInstallDirPath(ref string strPath)
        {
            strPath = WithSeparator(Path.GetDirectoryName(typeof(CDBUtilities).Assembly.Location));
        }

        private static string WithSeparator(string strDir)
        {
            return strDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? strDir : strDir + Path.DirectorySeparatorChar;
        }
    }

    public class CLoginUserUtilities
    {
        public void GetSessionUser(ref string strUserName, ref string strDomainName)
        {
            strUserName = Environment.UserName;
            strDomainName = Environment.UserDomainName;
        }

        /// <summary>
        /// The session user's tile: &lt;user name&gt;.png in the data folder, or "" when there is none.
        /// </summary>
        public string GetLoginUserTilePath()
        {
            string strDataDir = "";
            CDBUtilities.GetInstance().GetDataDirPath(ref strDataDir);
            string strTile = strDataDir + Environment.UserName + ".png";
            return File.Exists(strTile) ? strTile : "";
        }
    }

    public class CWebsiteUtilities
    {
        /// <summary>
        /// The host part of a website address: no scheme and no path. An application path is
        /// returned unchanged.
        /// </summary>
        public string GetFirstPartOfWebsite(string strWebsite)
        {
            if (strWebsite.ToLower().EndsWith(".exe"))
            {
                return strWebsite;
            }
            int iIndex = strWebsite.IndexOf("://");
            if (iIndex < 0)
            {
                iIndex = strWebsite.IndexOf(":\\\\");
            }
            if (iIndex > -1)
            {
                strWebsite = strWebsite.Substring(iIndex + 3);
            }
            iIndex = strWebsite.IndexOfAny(new char[] { '/', '\\' });
            return iIndex > -1 ? strWebsite.Substring(0, iIndex) : strWebsite;
        }
    }

    public class CDownloadIconUtilities
    {
        /// <summary>
        /// Fetches /favicon.ico of the site (http:// when no scheme is given).
        /// </summary>
        public bool DownloadWebIcon(string strWebsite, out byte[] byteImg)
        {
            byteImg = null;
            try
            {
                string strUrl = strWebsite.Contains("://") ? strWebsite : "http://" + strWebsite;
                using (WebClient objClient = new WebClient())
                {
                    byteImg = objClient.DownloadData(strUrl.TrimEnd('/') + "/favicon.ico");
                }
                return byteImg.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public enum MessageID
    {
        InitialEnrollmentOfferDialog_Message1 = 101,
        InitialEnrollmentOfferDialog_Message2 = 102,
        GETSTARTED = 103,
        EnrollOfferDialogRemindOption1 = 104,
        EnrollOfferDialogRemindOption2 = 105,
        EnrollOfferDialogRemindOption3 = 106,
        EnrollOfferDialogRemindOption4 = 107,
        Never = 108,
        TimeoutDialog_Cancel = 109,
        BiodstaticEnrollBtnOk = 110,
        MultipleProfilesHeader = 111
    }

    /// <summary>
    /// Translated strings, by number, from the section of the current UI culture in
    /// SyraRia.Mui.ini beside this assembly, else from its en-US section.
    /// </summary>
    public static class Mui
    {
        public static string GetString(int intID)
        {
            string strInstallDir = "";
            CDBUtilities.GetInstance().GetInstallDirPath(ref strInstallDir);
            CIniManager objStrings = new CIniManager();
            objStrings.MakeIniFile(strInstallDir + "SyraRia.Mui.ini");
            string strText = "";
            if (!objStrings.Read(CultureInfo.CurrentUICulture.Name, intID.ToString(), ref strText))
            {
                objStrings.Read("en-US", intID.ToString(), ref strText);
            }
            return strText;
        }

        public static void SetString(FrameworkElement objElement, MessageID id)
        {
            string strText = GetString((int)id);
            if (objElement is TextBlock)
            {
                ((TextBlock)objElement).Text = strText;
            }
            else if (objElement is ContentControl)
            {
                ((ContentControl)objElement).Content = strText;
            }
        }
    }
}
