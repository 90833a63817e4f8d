/*
 * Stand-in for SyraRia.SharedResources, the product's shared WPF resources, which are not part of
 * this repository: the logging-in identification control (IdentificationUC.xaml, bound to the
 * WelcomeMessage, UserName, URL and TilePath of its DataContext), the RenviNia theme
 * (Themes/RenviNia.xaml) and ProjectGlobal.LoadStrings.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SyraRia.SharedResources
{
    public partial class IdentificationUC : UserControl
    {
        public IdentificationUC()
        {
            InitializeComponent();
        }
    }

    public static class ProjectGlobal
    {
        /// <summary>
        /// Sets the language of a window's layout root to the current UI culture, whose strings
        /// Mui then sets.
        /// </summary>
        public static void LoadStrings(FrameworkElement objLayoutRoot)
        {
            objLayoutRoot.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
        }
    }
}
