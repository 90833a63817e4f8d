/*
 * Shows one radio button per logon profile of an account and hands the chosen profile name back to
 * the caller. The constructor applies translated strings and the current user's theme. It then
 * wires Loaded, Unloaded and Closed, so the key filter is attached only while the window is on
 * screen and the theme dictionaries are dropped on close. Show fills the radio list and blocks in
 * ShowDialog. Afterwards it reads the state left by RBAccount_Checked and the button handlers:
 * m_strAccountName holds the latest checked profile, and m_bDialogResult is set only by OK.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using SyraRia.EDS;
using SyraRia.SharedResources;
using SyraRia.TBAUtilities;
using SyraRia.WDS;

namespace SyraRia.WLO
{
    /// <summary>
    /// This Dialog shows up when there are multiple profiles exists for same account
    /// </summary>
    public partial class MultipleProfilesDialog : Window
    {
        /// <summary>
        /// Stays false unless OKClickHandler runs, so closing through the cancel button, Esc
        /// (IsCancel) or the title bar makes Show return null.
        /// </summary>
        bool m_bDialogResult;
        /// <summary>
        /// Name of the profile whose radio button was checked last; it starts empty, so OK on an
        /// empty profile list returns an empty string rather than null.
        /// </summary>
        string m_strAccountName;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public MultipleProfilesDialog()
        {
            m_strAccountName = string.Empty;
            InitializeComponent();

            // Set translation string
            try
            {
                ProjectGlobal.LoadStrings(LayoutRoot);
                Mui.SetString(CloseButton, MessageID.TimeoutDialog_Cancel);
                Mui.SetString(OKButton, MessageID.BiodstaticEnrollBtnOk);
                Mui.SetString(txtHeaderText, MessageID.MultipleProfilesHeader);         
            }
            catch (Exception ex)
            {                
            }

            // Fix the bug CDMTS00009490
            // load the theme preference of current user and apply it on each screen
            try
            {
                string sUserName = "";
                string sDomainName = "";
                CLoginUserUtilities objLoginUserUtil = new CLoginUserUtilities();
                objLoginUserUtil.GetSessionUser(ref sUserName, ref sDomainName);

                // An empty theme name from the datastore falls back to a fixed default, so there
                // is always a name to build the resource path from.
                string themeName = CEnrollmentDatastore.GetInstance().GetTheme(sUserName, sDomainName);
                if (themeName == "")
                {
                    themeName = "RenviNia";
                }

                Uri oResourceDictionary = new Uri("/SyraRia.SharedResources;component/Themes/" + themeName + ".xaml", UriKind.Relative);
                Resources.MergedDictionaries.Add(Application.LoadComponent(oResourceDictionary) as ResourceDictionary);
            }
            catch (Exception ex)
            {                
            }
            Loaded += (sender, e) => MultipleProfilesDialogLoaded();
            Unloaded += (sender, e) => MultipleProfilesDialogUnloaded();
            Closed += (sender, e) => MultipleProfilesDialogClosed();
            }

        /// <summary>
        /// Called when MultipleProfilesDialog loaded on the screen
        /// </summary>
        private void MultipleProfilesDialogLoaded()
        {
            KeyDown += new System.Windows.Input.KeyEventHandler(window_KeyDown);
        }

        /// <summary>
        /// Called when MultipleProfilesDialog unloaded from the screen
        /// </summary>
        private void MultipleProfilesDialogUnloaded()
        {
            // Removing with a new delegate works because delegates with the same target and method
            // compare equal, so the handler attached on load is the one detached.
            KeyDown -= new System.Windows.Input.KeyEventHandler(window_KeyDown);
        }

        /// <summary>
        /// Called when MultipleProfilesDialogClosed closed fully
        /// </summary>
        private void MultipleProfilesDialogClosed()
        {
            try
            {
                // clear resource
                if (Resources.MergedDictionaries.Count > 0)
                {
                    // Emptying the merged dictionaries releases the theme loaded in the
                    // constructor before the forced collection.
                    Resources.MergedDictionaries.Clear();
                }
                GC.Collect();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This method excludes space_key only from key press event to check bilaterial confirmation 
        /// using space_key instead of mouse clidk since both are handled by same event.
        /// This event will get triggered if and only if there is atop_level screen or child screen except 
        /// enrollment_screen on the screen. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // SystemKey is only filled for keys reported as system keys, such as with Alt held, so
            // this matches Alt+Space and marks it handled; a plain Space has SystemKey None and
            // passes through.
            if (e.SystemKey.ToString().Equals("Space"))
            {
                e.Handled = true;
            }
        }        

        private void RBAccount_Checked(Object sender, RoutedEventArgs e)
        {
            // Every radio button shares this handler and sits in the same panel without a
            // GroupName, so WPF keeps only one checked and this field follows the newest one.
            m_strAccountName = (sender as RadioButton).Content.ToString();
        }

        /// <summary>
        /// This dialog shows the list of profiles and on clicking OK it return the Name of selected account to the caller for launching
        /// </summary>
        /// <param name="lstProfiles"></param>
        /// <returns></returns>
        public string Show(string[] lstProfiles)
        {
            // The counter starts at 1 so the first profile reuses the XAML button m_RBAccount1,
            // and later ones are named m_RBAccount2, m_RBAccount3 and so on.
            int i = 1;
            try
            {             
                foreach (string str in lstProfiles)
                {
                    if (i == 1)
                    {
                        m_RBAccount1.Content = str;
                        // Checking it raises RBAccount_Checked, and the next line sets the same
                        // name directly, so the first profile is the preselected answer; e.g. for
                        // {"Work","Home"} pressing OK without a click returns "Work".
                        m_RBAccount1.IsChecked = true;
                        m_strAccountName = m_RBAccount1.Content.ToString();
                    }
                    else
                    {
                        string strName = "m_RBAccount" + i.ToString();

                        RadioButton objRadioBtn = new RadioButton();
                        objRadioBtn.Margin = new Thickness(0, 5, 0, 5);
                        objRadioBtn.Content = str;
                        objRadioBtn.Name = strName;
                        objRadioBtn.Checked += new RoutedEventHandler(RBAccount_Checked);
                        m_RadioBtnPanel.Children.Add(objRadioBtn);

                       

                    }

                    i++;
                }

                // Blocks until a button or the title bar closes the window, so the result below is
                // read only after the user has answered.
                this.ShowDialog();
            }
            catch
            {
            }

            if (m_bDialogResult)
            {
                return m_strAccountName;
            }
            else
            {
                return null;
            }            
        }

        private void CloseClickHandler(object sender, EventArgs args)
        {
            this.Close();
        }

        private void OKClickHandler(object sender, EventArgs args)
        {
            m_bDialogResult = true;
            this.Close();
        }
    }
}
