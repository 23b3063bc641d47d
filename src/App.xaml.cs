/*
 * Starts the application by wrapping the host's InitParams in StartupParams and showing MainPage
 * as the root visual.
 */
using System;
using System.Windows;

namespace Plotier001
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage(new StartupParams(e.InitParams));
        }
    }
}
