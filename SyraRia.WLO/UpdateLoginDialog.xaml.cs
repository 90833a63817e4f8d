/*
 * Lets the user edit a website's saved logons once the update-logon transaction has verified the
 * user. UpdateLoginDataProvider gives the heading, whether the profile list shows, and copies of
 * the profiles; ShowHidePassword gives the visibility of the masked and the plain password. OK
 * saves the chosen profile, edited, in place of the stored one; Cancel leaves the datastore alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyraRia.EDS;
using SyraRia.SharedResources;
using SyraRia.TBAUtilities;
using SyraRia.WDS;

namespace SyraRia.WLO
{
    public partial class UpdateLoginDialog : Window
    {
        UpdateLoginDataProvider m_objDataProvider = new UpdateLoginDataProvider();
        /// <summary>
        /// Holds the visibilities that ShowPasswordVisibility applies, and its starting values
        /// decide which password box shows first.
        /// </summary>
        ShowHidePassword m_objShowHidePassword = new ShowHidePassword();

        public UpdateLoginDialog()
        {
            InitializeComponent();

            // Set translation string
            try
            {
                // Failures while setting the language or button strings are ignored, leaving the
                // markup's defaults so the dialog still opens.
                ProjectGlobal.LoadStrings(LayoutRoot);
                Mui.SetString(CloseButton, MessageID.TimeoutDialog_Cancel);
                Mui.SetString(OKButton, MessageID.BiodstaticEnrollBtnOk);
            }
            catch (Exception)
            {
            }

            // load the theme preference of current user and apply it on each screen
            try
            {
                // The theme comes from the session user's enrollment record. An empty theme falls
                // back to RenviNia, and a load failure leaves the window unthemed.
                string sUserName = "";
                string sDomainName = "";
                new CLoginUserUtilities().GetSessionUser(ref sUserName, ref sDomainName);
                string themeName = CEnrollmentDatastore.GetInstance().GetTheme(sUserName, sDomainName);
                Uri oResourceDictionary = new Uri("/SyraRia.SharedResources;component/Themes/"
                    + (themeName == "" ? "RenviNia" : themeName) + ".xaml", UriKind.Relative);
                Resources.MergedDictionaries.Add(Application.LoadComponent(oResourceDictionary) as ResourceDictionary);
            }
            catch (Exception)
            {
            }
            // Removes the theme dictionary merged above once the window closes.
            Closed += (sender, e) => Resources.MergedDictionaries.Clear();

            txtHeaderText.Text = m_objDataProvider.GetHeadingMessage();
            lstProfiles.Visibility = m_objDataProvider.DisplayListBox();
            lstProfiles.ItemsSource = m_objDataProvider.GetProfiles();
            // With no profiles nothing is selected, and OK then saves nothing.
            lstProfiles.SelectedIndex = 0;
            ShowPasswordVisibility();
        }

        /// <summary>
        /// Fills the user id box and both password boxes, so whichever box is visible shows the
        /// password.
        /// </summary>
        private void OnProfileSelected(object sender, SelectionChangedEventArgs e)
        {
            WDSProfile objProfile = lstProfiles.SelectedItem as WDSProfile;
            if (objProfile != null)
            {
                txtUserID.Text = objProfile.UserID;
                pwdPassword.Password = objProfile.Password;
                txtPassword.Text = objProfile.Password;
            }
        }

        private void OnShowPasswordClick(object sender, RoutedEventArgs e)
        {
            // The visibilities set below reach the boxes only through ShowPasswordVisibility,
            // which reads them from m_objShowHidePassword.
            ShowHidePassword objVisibility = m_objShowHidePassword.GetPasswordVisibility();
            if (chkShowPassword.IsChecked == true)
            {
                // Copies the masked text into the plain box before showing it, so edits made while
                // masked are kept. The else branch copies back the other way.
                txtPassword.Text = pwdPassword.Password;
                objVisibility.textBoxVisibility = Visibility.Visible;
                objVisibility.passwordVisibility = Visibility.Hidden;
            }
            else
            {
                pwdPassword.Password = txtPassword.Text;
                objVisibility.textBoxVisibility = Visibility.Hidden;
                objVisibility.passwordVisibility = Visibility.Visible;
            }
            ShowPasswordVisibility();
        }

        private void ShowPasswordVisibility()
        {
            txtPassword.Visibility = m_objShowHidePassword.textBoxVisibility;
            pwdPassword.Visibility = m_objShowHidePassword.passwordVisibility;
        }

        private void OKClickHandler(object sender, RoutedEventArgs args)
        {
            WDSProfile objOldProfile = lstProfiles.SelectedItem as WDSProfile;
            if (objOldProfile != null)
            {
                // Starting from a clone means whatever Clone copies, beyond user id and password,
                // is saved unchanged.
                WDSProfile objNewProfile = (WDSProfile)objOldProfile.Clone();
                objNewProfile.UserID = txtUserID.Text;
                // Reads whichever box is showing, since the other may hold text from before the
                // last toggle.
                objNewProfile.Password = (chkShowPassword.IsChecked == true) ? txtPassword.Text : pwdPassword.Password;

                string strUserName = "";
                string strDomainName = "";
                string strLogOnURL = "";
                // User, domain and site come from the update-logon transaction that verified the
                // user and opened this dialog.
                CWLOUpdateLogInTransaction.GetInstance().GetUpdateLogInWebsiteName(ref strUserName, ref strDomainName, ref strLogOnURL);
                CWebsiteLogOnDatastore objDatastore = CWebsiteLogOnDatastore.GetInstance();
                // The stored profile is found by its old user id. Example: editing id a to b
                // removes a, adds the clone as b and commits. If removal does not return 1,
                // nothing is added or committed.
                if (objDatastore.RemoveProfile(strUserName, strDomainName, strLogOnURL, objOldProfile.UserID) == 1)
                {
                    objDatastore.AddProfile(strUserName, strDomainName, strLogOnURL, objNewProfile);
                    objDatastore.Commit();
                }
            }
            // Closes whether or not the save happened.
            this.Close();
        }

        private void CloseClickHandler(object sender, RoutedEventArgs args)
        {
            this.Close();
        }
    }
}
