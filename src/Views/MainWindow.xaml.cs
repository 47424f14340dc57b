/*
 * Main WPF window code-behind, which adds no logic beyond its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ALTALIX.Diver.GateSConfigurator.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the controls declared in markup, which must happen before any code uses them.
            InitializeComponent();
        }
    }
}
