/*
 * Drives the website logon module the way a host does, through CWLOFactory, on a temporary data
 * folder and registry path set once in the static constructor. xUnit builds a new instance for
 * each test, so the instance constructor reseeds the datastore each time: three profiles on two
 * sites for the session user, with quick login set to alice on the mail site and web logon
 * switched on. The datastore is a process-wide singleton loaded once, so the seeding clears the
 * user's sites rather than relying on the XML file. Results are read back through
 * GetLogInPolicyForSites, a Hashtable of site name to an ArrayList of WebNamesAndStatus, and some
 * tests also read SyraRia.WDS.xml to check that changes were committed.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using SyraRia.WDS;
using SyraRia.WLO;
using Xunit;

namespace SyraRia.Tests
{
    /// <summary>
    /// The module as a host reaches it, through CWLOFactory, on a data folder of its own.
    /// </summary>
    public class WebsiteLogOnModuleTests
    {
        /// <summary>
        /// The Guid gives each run its own folder. The field initializer runs before the static
        /// constructor body, so the path is ready there.
        /// </summary>
        static readonly string m_strDataDir = Path.Combine(Path.GetTempPath(), "SyraRia.Tests." + Guid.NewGuid().ToString("N"));
        readonly string m_strUser = Environment.UserName;
        readonly string m_strDomain = Environment.UserDomainName;
        readonly IWebsiteLogOnModule2 m_objModule;

        static WebsiteLogOnModuleTests()
        {
            // GetDataDirPath reads this variable on every call, and the datastore loads from the
            // data folder on its first GetInstance, so it must be set before any test touches
            // either.
            Environment.SetEnvironmentVariable("SYRARIA_DATA_DIR", m_strDataDir);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(m_strDataDir, "registry"));
            Directory.CreateDirectory(m_strDataDir);
        }

        public WebsiteLogOnModuleTests()
        {
            m_objModule = new CWLOFactory().GetInstance();
            // Removes the PASSWORD_MANAGER=0 setting that the status test writes, so it does not
            // carry over into later tests.
            File.Delete(Path.Combine(m_strDataDir, "SyraRia.EDS.ini"));
            CWebsiteLogOnDatastore objDatastore = CWebsiteLogOnDatastore.GetInstance();
            // Datastore AddProfile does not commit, so the seed stays in memory until a module
            // call saves it.
            objDatastore.RemoveAllApplication(m_strUser, m_strDomain);
            AddProfile("mail.example.com", "alice");
            AddProfile("mail.example.com", "bob");
            AddProfile("shop.example.org", "carol");
            WDSWebsite objWebsite;
            objDatastore.GetWebsite(m_strUser, m_strDomain, "mail.example.com", out objWebsite);
            // GetWebsite returns the stored object, so this assignment changes the site in place.
            // The listing test expects alice, spelled in lowercase, to be the default, so that
            // match ignores case.
            objWebsite.QLAccountName = "Alice";
            m_objModule.SetWebLogOnStatus(1);
        }

        void AddProfile(string strWebsite, string strUserID)
        {
            WDSProfile objProfile = new WDSProfile();
            objProfile.UserID = strUserID;
            // The password is derived from the user ID so that checks can predict it, e.g. "alice"
            // gives "alice-pw".
            objProfile.Password = strUserID + "-pw";
            objProfile.FormId = "login";
            CWebsiteLogOnDatastore.GetInstance().AddProfile(m_strUser, m_strDomain, strWebsite, objProfile);
        }

        Hashtable Sites()
        {
            Hashtable htWebLogInPolicy;
            m_objModule.GetLogInPolicyForSites(out htWebLogInPolicy);
            return htWebLogInPolicy;
        }

        WebNamesAndStatus[] Profiles(string strWebsite)
        {
            return ((ArrayList)Sites()[strWebsite]).Cast<WebNamesAndStatus>().ToArray();
        }

        [Fact]
        public void StatusFollowsTheSwitchThePasswordManagerFeatureAndGenericMode()
        {
            m_objModule.SetWebLogOnStatus(0);
            Assert.Equal(0, m_objModule.GetWebLogOnStatus());
            m_objModule.SetWebLogOnStatus(1);
            Assert.Equal(1, m_objModule.GetWebLogOnStatus());

            File.WriteAllText(Path.Combine(m_strDataDir, "SyraRia.EDS.ini"), "[Features]\nPASSWORD_MANAGER=0\n");
            // With the feature turned off in SyraRia.EDS.ini, the status reads 0 although it was
            // switched on just above. Generic mode brings it back to 1, and after
            // GetRegistrationCode it is expected to read 0 again.
            Assert.Equal(0, m_objModule.GetWebLogOnStatus());
            m_objModule.SetGenericMode();
            Assert.Equal(1, m_objModule.GetWebLogOnStatus());
            Assert.Equal(0, m_objModule.GetRegistrationCode());
            Assert.Equal(0, m_objModule.GetWebLogOnStatus());
        }

        [Fact]
        public void ListsEachSiteWithItsProfilesAndTheQuickLoginDefault()
        {
            Assert.Equal(new[] { "mail.example.com", "shop.example.org" }, Sites().Keys.Cast<string>().OrderBy(s => s));
            WebNamesAndStatus[] objProfiles = Profiles("mail.example.com");
            Assert.Equal(new[] { "alice", "bob" }, objProfiles.Select(p => p.m_strUserID));
            Assert.Equal("alice-pw", objProfiles[0].m_strPassword);
            // The expected common name for "mail.example.com" is "EXAMPLE", the middle label in
            // capitals.
            Assert.Equal("EXAMPLE", objProfiles[0].m_strCommonName);
            Assert.True(objProfiles[0].b_IsDefaultInQL);
            Assert.False(objProfiles[1].b_IsDefaultInQL);
        }

        [Fact]
        public void DropsAnApplicationThatIsNoLongerThere()
        {
            // The path ends in .exe but no such file exists in the temporary folder. One listing
            // is expected to delete the entry from the datastore itself, and the next listing
            // shows only the two seeded sites.
            AddProfile(Path.Combine(m_strDataDir, "missing.exe"), "dave");
            Sites();
            string[] strWebsites;
            CWebsiteLogOnDatastore.GetInstance().GetWebsiteNames(m_strUser, m_strDomain, out strWebsites);
            Assert.DoesNotContain(strWebsites, s => s.EndsWith(".exe"));
            Assert.Equal(2, Sites().Count);
        }

        [Fact]
        public void RemovesASiteGivenWithItsSchemeAProfileAndAllSites()
        {
            // The scheme is stripped before the site is matched, and the check on SyraRia.WDS.xml
            // confirms the removal was committed.
            m_objModule.RemoveFingerPrintLogOn("http://shop.example.org");
            Assert.Equal(new[] { "mail.example.com" }, Sites().Keys.Cast<string>());
            Assert.DoesNotContain("shop.example.org", File.ReadAllText(Path.Combine(m_strDataDir, "SyraRia.WDS.xml")));

            m_objModule.RemoveProfile("mail.example.com", "bob");
            Assert.Equal(new[] { "alice" }, Profiles("mail.example.com").Select(p => p.m_strUserID));

            m_objModule.RemoveAllWebsite();
            Assert.Empty(Sites());
        }

        [Fact]
        public void SetsAutomaticLogonOnlyForASiteWithOneProfile()
        {
            // Only shop.example.org has a single profile, so only it gets status 1. Both of
            // mail.example.com's two profiles stay at 0.
            m_objModule.SetAutomaticLogon("https://shop.example.org");
            m_objModule.SetAutomaticLogon("mail.example.com");
            Assert.Equal(1, Profiles("shop.example.org")[0].m_intStatus);
            Assert.All(Profiles("mail.example.com"), p => Assert.Equal(0, p.m_intStatus));
        }

        [Fact]
        public void SavesEditedLogInPoliciesInPlaceOfTheOldProfiles()
        {
            WebNamesAndStatus objEdited = Profiles("shop.example.org")[0];
            objEdited.m_strPassword = "new-pw";
            objEdited.m_intStatus = 1;
            Hashtable htWebLogInPolicy = new Hashtable();
            // The edited entry is stored as a single WebNamesAndStatus, not the ArrayList that the
            // listing returns. It is expected to replace the site's profiles, leaving carol once,
            // with the new password, saved to the file.
            htWebLogInPolicy["shop.example.org"] = objEdited;
            m_objModule.SetLogInPolicyForSites(htWebLogInPolicy);

            WebNamesAndStatus[] objProfiles = Profiles("shop.example.org");
            Assert.Equal(new[] { "carol" }, objProfiles.Select(p => p.m_strUserID));
            Assert.Equal("new-pw", objProfiles[0].m_strPassword);
            Assert.Equal(1, objProfiles[0].m_intStatus);
            Assert.Contains("new-pw", File.ReadAllText(Path.Combine(m_strDataDir, "SyraRia.WDS.xml")));
        }

        [Fact]
        public void SavesTheUserFromTheGrid()
        {
            WDSUser objUser = new WDSUser();
            objUser.Name = m_strUser;
            objUser.Domain = m_strDomain;
            // A fresh user has no sites and IsWebLogOnActive 0, so replacing the stored user turns
            // web logon off and empties the list.
            m_objModule.SaveLogInfromDatagrid(objUser);
            Assert.Equal(0, m_objModule.GetWebLogOnStatus());
            Assert.Empty(Sites());
        }

        [Fact]
        public void SetsTheCultureOfTheLanguageIDInTheRegistry()
        {
            CultureInfo objUICulture = Thread.CurrentThread.CurrentUICulture;
            CultureInfo objCulture = Thread.CurrentThread.CurrentCulture;
            // The test expects LanguageID 1036 to give fr-FR for both the UI culture and the
            // formatting culture.
            Registry.LocalMachine.CreateSubKey(@"Software\SyraRia").SetValue("LanguageID", 1036);
            try
            {
                CWebsiteLogOnModule.SetUICulture();
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                // Both cultures are restored so later code on this thread does not run in French.
                Thread.CurrentThread.CurrentUICulture = objUICulture;
                Thread.CurrentThread.CurrentCulture = objCulture;
            }
        }

        [Fact]
        public void RaisesOnWDSUpdatedOnlyWhenTheDatastoreChanges()
        {
            int intUpdates = 0;
            CWebsiteLogOnModule.WDSUpdateDelegate objHandler = () => intUpdates++;
            ((CWebsiteLogOnModule)m_objModule).OnWDSUpdated += objHandler;
            try
            {
                m_objModule.RemoveProfile("mail.example.com", "bob");
                // Removing an existing profile raises the event once. Removing an unknown profile
                // changes nothing and raises nothing.
                Assert.Equal(1, intUpdates);
                m_objModule.RemoveProfile("mail.example.com", "nobody");
                Assert.Equal(1, intUpdates);
            }
            finally
            {
                ((CWebsiteLogOnModule)m_objModule).OnWDSUpdated -= objHandler;
            }
        }
    }
}
