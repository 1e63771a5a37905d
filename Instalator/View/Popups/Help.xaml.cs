/*
 * Shows a help window whose title is a fixed product name followed by the version of the executing
 * assembly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Instalator.View.Popups
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();

            Assembly assembly = Assembly.GetExecutingAssembly();
            var assemblyName = assembly.GetName();
            // Version.ToString prints all four parts, so the title ends with something like
            // 1.2.0.0.
            var version = assemblyName.Version.ToString();
            var baseTitle = "Instalator RALSAVEL ERP";

            Title = string.Format("{0} {1}", baseTitle, version);
        }
    }
}
