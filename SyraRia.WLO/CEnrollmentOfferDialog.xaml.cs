/*
 * Offers enrolment and reports the user's answer through m_EnrollmentDlgUpdateEvent before closing
 * itself. The constructor applies translated strings and the user's theme. The reminder combo and
 * key handlers are attached on Loaded and removed on Unloaded, and Closed clears per-element and
 * merged resources. Three paths each raise the event at most once and then close: Get Started
 * sends (0, -1), picking a reminder sends (1, index), and ticking the never box sends (1, 4). With
 * no subscriber the dialog still closes and reports nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using SyraRia.EDS;
using SyraRia.TBAUtilities;
using NLog;
using SyraRia.SharedResources;

namespace SyraRia.WLO
{
    /// <summary>
    /// CEnrollmentOfferDialog
    /// </summary>
    public partial class CEnrollmentOfferDialog : Window
    {
        /// <summary>
        /// The first argument is 0 to start enrolment or 1 for a reminder choice; the second is -1,
        /// a combo index from 1 to 3, or 4 for never.
        /// </summary>
        public delegate void EnrollmentDlgUpdateDelegate(int intCode, int intRemindTimer);
        public event EnrollmentDlgUpdateDelegate m_EnrollmentDlgUpdateEvent;

        /// <summary>
        /// The codes of the first argument: Get Started, and a reminder or never.
        /// </summary>
        public const int ENROLL_NOW_ID = 0;
        public const int ILL_DO_THIS_LATER_ID = 1;

        /// <summary>
        /// contructor
        /// </summary>
        public CEnrollmentOfferDialog()
        {
            InitializeComponent();

            // Set translation string
            try
            {
                ProjectGlobal.LoadStrings(LayoutRoot);
                Mui.SetString(m_EnrollmentOfferDlg, MessageID.InitialEnrollmentOfferDialog_Message1);
                Mui.SetString(m_EnrollmentOfferDlg_para1, MessageID.InitialEnrollmentOfferDialog_Message2);
                Mui.SetString(bGoStartedInEnroll, MessageID.GETSTARTED);
                // Strings go in reverse option order: ComboBoxItem1 to 3 get options 3, 2 and 1,
                // while ComboBoxItem5, which sits first in the combo at index 0, gets option 4.
                Mui.SetString(ComboBoxItem1, MessageID.EnrollOfferDialogRemindOption3);
                Mui.SetString(ComboBoxItem2, MessageID.EnrollOfferDialogRemindOption2);
                Mui.SetString(ComboBoxItem3, MessageID.EnrollOfferDialogRemindOption1);
                Mui.SetString(ComboBoxItem5, MessageID.EnrollOfferDialogRemindOption4);
                Mui.SetString(chkText, MessageID.Never);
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
            // The lambdas ignore their arguments and forward to private methods, so each attach on
            // load has a matching detach on unload.
            Loaded += (sender, e) => CEnrollmentOfferDialogLoaded();
            Unloaded += (sender, e) => CEnrollmentOfferDialogUnloaded();
            Closed += (sender, e) => CEnrollmentOfferDialogClosed();
        }

        /// <summary>
        /// Called when CEnrollmentOfferDialog loaded on the screen
        /// </summary>
        private void CEnrollmentOfferDialogLoaded()
        {
            // Hooked only after load, so the XAML's initial SelectedIndex of 0 does not count as a
            // selection and close the dialog straight away.
            cbxRemindTimer.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnReminderSelected);
            this.KeyDown += new System.Windows.Input.KeyEventHandler(window_KeyDown);
        }

        /// <summary>
        /// Called when CEnrollmentOfferDialog unloaded from the screen
        /// </summary>
        private void CEnrollmentOfferDialogUnloaded()
        {
            cbxRemindTimer.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(OnReminderSelected);
            this.KeyDown -= new System.Windows.Input.KeyEventHandler(window_KeyDown);
        }

        /// <summary>
        /// Called when CEnrollmentOfferDialog closed fully
        /// </summary>
        private void CEnrollmentOfferDialogClosed()
        {
            try
            {
                // clear translate cache
                this.m_EnrollmentOfferDlg.Resources.Clear();
                this.m_EnrollmentOfferDlg_para1.Resources.Clear();
                this.bGoStartedInEnroll.Resources.Clear();
                this.ComboBoxItem1.Resources.Clear();
                this.ComboBoxItem2.Resources.Clear();
                this.ComboBoxItem3.Resources.Clear();
                this.chkDontShow.Resources.Clear();
                // One collection runs after the element resources are cleared and another after
                // the theme dictionaries go.
                GC.Collect();

                // clear resource
                if (Resources.MergedDictionaries.Count > 0)
                {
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
            // Matches Space only when it is reported as a system key, such as with Alt held, and
            // marks that press handled.
            if (e.SystemKey.ToString().Equals("Space"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Click Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetStarted(object sender, System.EventArgs e)
        {
            if (m_EnrollmentDlgUpdateEvent != null)
            {
                // Code 0 with timer -1 asks the subscriber to start enrolment now; -1 lies outside
                // every reminder index.
                m_EnrollmentDlgUpdateEvent(ENROLL_NOW_ID, -1);
            }
            // close diag
            this.Close();
        }

        /// <summary>
        /// Selected Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReminderSelected(object sender, System.EventArgs e)
        {
            // Index 0 is the first, preselected entry and is never sent, but any change of
            // selection still closes the dialog; e.g. choosing the third entry sends (1, 2).
            if ((m_EnrollmentDlgUpdateEvent != null) && (cbxRemindTimer.SelectedIndex != 0))
            {                
                // Index 0 is offset;
                m_EnrollmentDlgUpdateEvent(ILL_DO_THIS_LATER_ID, cbxRemindTimer.SelectedIndex);
            }
            // close diag
            this.Close();            
        }

        /// <summary>
        /// Check Box click handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkDontShow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_EnrollmentDlgUpdateEvent != null)
            {
                // IsChecked is a nullable bool, so comparing with true treats null as unchecked;
                // unticking the box closes the dialog without raising the event.
                if (chkDontShow.IsChecked == true)
                {
                    // Timer value 4 is one past the highest combo index 3, so the subscriber can
                    // tell never apart from a reminder.
                    m_EnrollmentDlgUpdateEvent(ILL_DO_THIS_LATER_ID, 4);
                }
            }

            // close diag
            this.Close();
        }
    }
}
