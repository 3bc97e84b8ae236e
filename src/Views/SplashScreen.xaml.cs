/*
 * Startup splash window; Main shows it first and closes it later.
 */
using System.Windows;

namespace PrinoZo.Views
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
