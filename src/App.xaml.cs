using System.Windows;
using ALTALIX.Diver.GateSConfigurator.ViewModels;
using ALTALIX.Diver.GateSConfigurator.Views;

namespace Diver.Gate_S.Configurator
{
    /// <summary>
    /// Starts the wizard in the main window and closes the window once the wizard is finished.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            var mainViewModel = new MainViewModel();
            var mainWindow = new MainWindow { DataContext = mainViewModel };
            mainViewModel.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == "IsFinished" && mainViewModel.IsFinished)
                {
                    mainWindow.Close();
                }
            };
            mainWindow.Show();
        }
    }
}
