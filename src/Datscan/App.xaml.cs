/*
 * Chooses between the GUI and command-line mode at startup depending on whether any arguments were
 * passed. With no arguments it shows MainWindow. Otherwise it sets Config.CommandLineMode, hands
 * the arguments to CommandLineHandler.HandleCommand and shuts the application down once that call
 * returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DatScan
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e) {
            Console.WriteLine("Launching DatScan");

            if (e.Args.Length < 1) {
                LaunchGui();
                return;
            }

            LaunchCommandLineApp(e.Args);
            Current.Shutdown();
        }

        private void LaunchGui() {
            MainWindow window = new MainWindow();
            window.Show();
        }

        private void LaunchCommandLineApp(string[] args) {
            Config.CommandLineMode = true;

            CommandLineHandler.HandleCommand(args);
        }
    }
}
