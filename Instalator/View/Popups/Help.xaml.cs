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
            var fvi = assembly.GetName();
            var version = fvi.Version.ToString();
            var baseTitle = "Instalator RALSAVEL ERP";

            Title = string.Format("{0} {1}", baseTitle, version);
        }
    }
}
