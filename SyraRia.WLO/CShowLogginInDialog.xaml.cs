/*
 * Builds a dialog window that takes its colour theme from the logged-in session user's stored
 * preference. If no theme is stored, it uses "RenviNia". The window suppresses Alt+Space while it
 * is loaded. When it closes, it drops its merged theme resources. Any failure while resolving or
 * loading the theme is ignored, and the window opens with only its own XAML resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyraRia.SharedResources;

namespace SyraRia.WLO
{
    /// <summary>
    /// Interaction logic for CShowLogginInDialog.xaml
    /// </summary>
    public partial class CShowLogginInDialog : Window
    {
        public CShowLogginInDialog()
        {
            InitializeComponent();

            try
            {

                string strDomainName = "";
                string strUserName = "";

                SyraRia.TBAUtilities.CLoginUserUtilities objLoginUtilities
                    = new SyraRia.TBAUtilities.CLoginUserUtilities();

                objLoginUtilities.GetSessionUser(ref strUserName, ref strDomainName);

                // An empty result means the user has no stored theme, so the fixed fallback name
                // is used. The name then becomes the file part of a relative pack URI into the
                // SyraRia.SharedResources assembly's Themes folder.
                String strColorTheme = SyraRia.EDS.CEnrollmentDatastore.GetInstance().GetTheme(strUserName, strDomainName);
                if (strColorTheme == "")
                {
                    strColorTheme = "RenviNia";
                }

                System.Uri dictionaryPath = new System.Uri("/SyraRia.SharedResources;component/Themes/"
                    + strColorTheme + ".xaml", System.UriKind.Relative);

                this.Resources.MergedDictionaries.Add(System.Windows.Application.LoadComponent(dictionaryPath)
                    as ResourceDictionary);

            }
            catch (Exception)
            {

            }
            // The key handler is attached on Loaded and removed on Unloaded rather than in the
            // constructor, so it is only active while the window is in the visual tree.
            Loaded += new RoutedEventHandler((sender, e) =>
            {
                CShowLogginInDialogLoaded();
            });
            Unloaded += new RoutedEventHandler((sender, e) =>
            {
                CShowLogginInDialogUnloaded();
            });
            Closed += new EventHandler((sender, e) =>
            {
                CShowLogginInDialogClosed();
            });
        }

        private void CShowLogginInDialogLoaded()
        {
            this.KeyDown += new System.Windows.Input.KeyEventHandler(window_KeyDown);
        }

        private void CShowLogginInDialogUnloaded()
        {
            // Removing with a new delegate instance still detaches the handler added in Loaded,
            // because delegate equality compares target and method.
            this.KeyDown -= new System.Windows.Input.KeyEventHandler(window_KeyDown);
        }

        private void CShowLogginInDialogClosed()
        {
            try
            {
                // Clearing the merged dictionaries releases the theme dictionary added in the
                // constructor. Exceptions here are ignored so closing never fails.
                if (this.Resources.MergedDictionaries.Count > 0)
                {
                    this.Resources.MergedDictionaries.Clear();
                }

                GC.Collect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// SystemKey is set only for Alt combinations, so this marks Alt+Space as handled and keeps
        /// the window's system menu from opening by keyboard.
        /// </summary>
        private void window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.SystemKey.ToString().Equals("Space"))
            {
                e.Handled = true;
            }
        }
    }
}
