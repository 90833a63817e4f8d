/*
 * Supplies data for the logon-editing screen: a heading with the website name, whether the profile
 * list should be shown, and copies of the saved profiles. Each query reads the domain, user and
 * logon URL from the update-logon transaction singleton and passes them to the website logon
 * datastore, so results follow that transaction's current site. ShowHidePassword only carries two
 * visibility values, starting with the masked password shown and the plain text hidden.
 */
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SyraRia.SharedResources;
using SyraRia.TBAUtilities;
using SyraRia.WDS;

namespace SyraRia.WLO
{
    /// <summary>
    /// Holds the visibility of the plain text and the masked password fields.
    /// </summary>
    public class ShowHidePassword
    {
        private Visibility textBox;
        private Visibility password;

        public Visibility textBoxVisibility
        {
            get { return textBox; }
            set { textBox = value; }
        }

        public Visibility passwordVisibility
        {
            get { return password; }
            set { password = value; }
        }

        public ShowHidePassword()
        {
            textBox = Visibility.Hidden;
            password = Visibility.Visible;
        }

        /// <summary>
        /// Returns this same instance, so callers share and change one set of visibility values.
        /// </summary>
        public ShowHidePassword GetPasswordVisibility()
        {
            // for future use..
            return this;
        }
    }

    /// <summary>
    /// Provides the updating login data.
    /// </summary>
    public class UpdateLoginDataProvider
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateLoginDataProvider()
        {
        }

        /// <summary>
        /// Returns updating login Data header string. 
        /// </summary>
        public string GetHeadingMessage()
        {
            // The website name is appended directly after the fixed label, with no separator
            // added.
            string strResult = "Log on details for:-";
            // Get preference data
            strResult += CWLOUpdateLogInTransaction.GetInstance().GetWebsiteName();
            return strResult;
        }

        /// <summary>
        /// Returns whether the profile list is shown, i.e. more than one profile exists for the logged in domain/username/site
        /// </summary>
        /// <returns></returns>
        public Visibility DisplayListBox()
        {
            string strLogOnURL = "";
            string strDomainName = "";
            string strUserName = "";

            CWLOUpdateLogInTransaction.GetInstance().GetUpdateLogInWebsiteName(ref strUserName, ref strDomainName, ref strLogOnURL);
            ArrayList arrProfileList;
            int iProfileCount = CWebsiteLogOnDatastore.GetInstance().GetProfiles(strUserName, strDomainName, strLogOnURL, out arrProfileList);
            // One profile or none gives Hidden, which still keeps the list's layout space; e.g. a
            // count of 2 gives Visible.
            if (iProfileCount > 1)
            {
                return System.Windows.Visibility.Visible;
            }
            else
            {
                return System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// This method will return all the profile associated with logged in domain/username/site
        /// </summary>
        /// <returns></returns>
        public ICollection<WDSProfile> GetProfiles()
        {
            string strLogOnURL = "";
            string strDomainName = "";
            string strUserName = "";
            ObservableCollection<WDSProfile> arrProfiles = new ObservableCollection<WDSProfile>();
            CWLOUpdateLogInTransaction.GetInstance().GetUpdateLogInWebsiteName(ref strUserName, ref strDomainName, ref strLogOnURL);
            ArrayList arrProfileList;
            int iProfileCount = CWebsiteLogOnDatastore.GetInstance().GetProfiles(strUserName, strDomainName, strLogOnURL, out arrProfileList);
            // The count returned by the datastore decides whether arrProfileList is read at all.
            if (iProfileCount > 0)
            {
                foreach (WDSProfile profile in arrProfileList)
                {
                    // Each entry is cast to WDSProfile and its Clone is added instead of the
                    // datastore's own object; the ObservableCollection lets bound lists see later
                    // additions or removals.
                    arrProfiles.Add((WDSProfile)profile.Clone());
                }
            }
            // With a count of zero the collection comes back empty, never null.
            return arrProfiles;
        }
    }
}
