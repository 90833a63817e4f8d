/*
 * Stand-in for SyraRia.WDS, the product's website logon datastore, which is not part of this
 * repository. It is loaded on first use from SyraRia.WDS.xml in the data folder, and Commit saves
 * it back there and raises OnWDSUpdated. The file:
 *   <Users>
 *     <User Name="..." Domain="..." IsWebLogOnActive="1">
 *       <Website Name="mail.example.com" QLAccountName="...">
 *         <Profile UserID="..." Password="..." FormId="..." IsLogInWithFP="0" FullAddress="..."/>
 * Users, domains and websites are matched without regard to case; a profile by its UserID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using SyraRia.TBAUtilities;

namespace SyraRia.WDS
{
    public class WDSProfile
    {
        public string UserID { get; set; } = "";

        public string Password { get; set; } = "";

        public string FormId { get; set; } = "";

        public int IsLogInWithFP { get; set; }

        public string FullAddress { get; set; } = "";

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class WDSWebsite
    {
        internal ArrayList m_arrProfiles = new ArrayList();

        public string Name { get; set; } = "";

        public string QLAccountName { get; set; } = "";

        public void AddProfile(WDSProfile objProfile)
        {
            m_arrProfiles.Add(objProfile);
        }

        public int GetProfiles(out ArrayList arrProfiles)
        {
            arrProfiles = new ArrayList(m_arrProfiles);
            return arrProfiles.Count;
        }
    }

    public class WDSUser
    {
        internal List<WDSWebsite> m_lstWebsites = new List<WDSWebsite>();

        public string Name { get; set; } = "";

        public string Domain { get; set; } = "";

        public int IsWebLogOnActive { get; set; }
    }

    public class CWebsiteLogOnDatastore
    {
        public delegate void WDSUpdateDelegate();

        public event WDSUpdateDelegate OnWDSUpdated;

        private static CWebsiteLogOnDatastore m_objInstance = null;
        private List<WDSUser> m_lstUsers = new List<WDSUser>();

        public static CWebsiteLogOnDatastore GetInstance()
        {
            if (m_objInstance == null)
            {
                m_objInstance = new CWebsiteLogOnDatastore();
                m_objInstance.Load();
            }
            return m_objInstance;
        }

        public int GetUser(string strUserName, string strDomain, out WDSUser objUser)
        {
            objUser = m_lstUsers.Find(u => Same(u.Name, strUserName) && Same(u.Domain, strDomain));
            return objUser != null ? 1 : 0;
        }

        public int GetWebsiteNames(string strUserName, string strDomain, out string[] strWebsites)
        {
            WDSUser objUser;
            strWebsites = new string[0];
            if (GetUser(strUserName, strDomain, out objUser) != 1)
            {
                return 0;
            }
            strWebsites = objUser.m_lstWebsites.ConvertAll(w => w.Name).ToArray();
            return 1;
        }

        public int GetWebsite(string strUserName, string strDomain, string strWebsite, out WDSWebsite objWebsite)
        {
            WDSUser objUser;
            objWebsite = null;
            if (GetUser(strUserName, strDomain, out objUser) == 1)
            {
                objWebsite = objUser.m_lstWebsites.Find(w => Same(w.Name, strWebsite));
            }
            return objWebsite != null ? 1 : 0;
        }

        /// <summary>
        /// Returns the number of the site's profiles.
        /// </summary>
        public int GetProfiles(string strUserName, string strDomain, string strWebsite, out ArrayList arrProfiles)
        {
            WDSWebsite objWebsite;
            arrProfiles = new ArrayList();
            return GetWebsite(strUserName, strDomain, strWebsite, out objWebsite) == 1 ? objWebsite.GetProfiles(out arrProfiles) : 0;
        }

        /// <summary>
        /// Adds the profile to the site, adding the user and the site first where they are new.
        /// </summary>
        public int AddProfile(string strUserName, string strDomain, string strWebsite, WDSProfile objProfile)
        {
            WDSUser objUser;
            WDSWebsite objWebsite;
            if (GetUser(strUserName, strDomain, out objUser) != 1)
            {
                objUser = new WDSUser();
                objUser.Name = strUserName;
                objUser.Domain = strDomain;
                m_lstUsers.Add(objUser);
            }
            if (GetWebsite(strUserName, strDomain, strWebsite, out objWebsite) != 1)
            {
                objWebsite = new WDSWebsite();
                objWebsite.Name = strWebsite;
                objUser.m_lstWebsites.Add(objWebsite);
            }
            objWebsite.AddProfile(objProfile);
            return 1;
        }

        public int RemoveApplication(string strUserName, string strDomain, string strWebsite)
        {
            WDSUser objUser;
            if (GetUser(strUserName, strDomain, out objUser) != 1)
            {
                return 0;
            }
            return objUser.m_lstWebsites.RemoveAll(w => Same(w.Name, strWebsite)) > 0 ? 1 : 0;
        }

        public int RemoveAllApplication(string strUserName, string strDomain)
        {
            WDSUser objUser;
            if (GetUser(strUserName, strDomain, out objUser) != 1)
            {
                return 0;
            }
            objUser.m_lstWebsites.Clear();
            return 1;
        }

        public int RemoveProfile(string strUserName, string strDomain, string strWebsite, string strProfile)
        {
            WDSWebsite objWebsite;
            if (GetWebsite(strUserName, strDomain, strWebsite, out objWebsite) == 1)
            {
                foreach (WDSProfile objProfile in objWebsite.m_arrProfiles)
                {
                    if (objProfile.UserID == strProfile)
                    {
                        objWebsite.m_arrProfiles.Remove(objProfile);
                        return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Puts the given user in place of the stored user of the same name and domain, and commits.
        /// </summary>
        public void UpdateUser(WDSUser objUser)
        {
            m_lstUsers.RemoveAll(u => Same(u.Name, objUser.Name) && Same(u.Domain, objUser.Domain));
            m_lstUsers.Add(objUser);
            Commit();
        }

        public void Commit()
        {
            XElement objRoot = new XElement("Users");
            foreach (WDSUser objUser in m_lstUsers)
            {
                XElement objUserElement = new XElement("User", new XAttribute("Name", objUser.Name),
                    new XAttribute("Domain", objUser.Domain), new XAttribute("IsWebLogOnActive", objUser.IsWebLogOnActive));
                foreach (WDSWebsite objWebsite in objUser.m_lstWebsites)
                {
                    XElement objSiteElement = new XElement("Website", new XAttribute("Name", objWebsite.Name),
                        new XAttribute("QLAccountName", objWebsite.QLAccountName ?? ""));
                    foreach (WDSProfile objProfile in objWebsite.m_arrProfiles)
                    {
                        objSiteElement.Add(new XElement("Profile", new XAttribute("UserID", objProfile.UserID),
                            new XAttribute("Password", objProfile.Password), new XAttribute("FormId", objProfile.FormId),
                            new XAttribute("IsLogInWithFP", objProfile.IsLogInWithFP), new XAttribute("FullAddress", objProfile.FullAddress)));
                    }
                    objUserElement.Add(objSiteElement);
                }
                objRoot.Add(objUserElement);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile()));
            objRoot.Save(DataFile());
            if (OnWDSUpdated != null)
            {
                OnWDSUpdated();
            }
        }

        private void Load()
        {
            if (!File.Exists(DataFile()))
            {
                return;
            }
            foreach (XElement objUserElement in XElement.Load(DataFile()).Elements("User"))
            {
                WDSUser objUser = new WDSUser();
                objUser.Name = (string)objUserElement.Attribute("Name") ?? "";
                objUser.Domain = (string)objUserElement.Attribute("Domain") ?? "";
                objUser.IsWebLogOnActive = (int?)objUserElement.Attribute("IsWebLogOnActive") ?? 0;
                foreach (XElement objSiteElement in objUserElement.Elements("Website"))
                {
                    WDSWebsite objWebsite = new WDSWebsite();
                    objWebsite.Name = (string)objSiteElement.Attribute("Name") ?? "";
                    objWebsite.QLAccountName = (string)objSiteElement.Attribute("QLAccountName") ?? "";
                    foreach (XElement objProfileElement in objSiteElement.Elements("Profile"))
                    {
                        WDSProfile objProfile = new WDSProfile();
                        objProfile.UserID = (string)objProfileElement.Attribute("UserID") ?? "";
                        objProfile.Password = (string)objProfileElement.Attribute("Password") ?? "";
                        objProfile.FormId = (string)objProfileElement.Attribute("FormId") ?? "";
                        objProfile.IsLogInWithFP = (int?)objProfileElement.Attribute("IsLogInWithFP") ?? 0;
                        objProfile.FullAddress = (string)objProfileElement.Attribute("FullAddress") ?? "";
                        objWebsite.AddProfile(objProfile);
                    }
                    objUser.m_lstWebsites.Add(objWebsite);
                }
                m_lstUsers.Add(objUser);
            }
        }

        private static string DataFile()
        {
            string strDataDir = "";
            CDBUtilities.GetInstance().GetDataDirPath(ref strDataDir);
            return strDataDir + "SyraRia.WDS.xml";
        }

        private static bool Same(string strFirst, string strSecond)
        {
            return String.Equals(strFirst, strSecond, StringComparison.OrdinalIgnoreCase);
        }
    }
}
