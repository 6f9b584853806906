/*
 * Subscribes to its own Startup event in the constructor; the handler then sets a new Page as
 * RootVisual.
 */
using System.Windows;

namespace ralrazo
{
    public class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new Page();
        }
    }
}
