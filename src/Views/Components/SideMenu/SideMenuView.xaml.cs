/*
 * Side menu control whose DataContext is the view model passed to its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrinoZo.Views.Components.SideMenu
{
    public partial class SideMenuView : UserControl
    {
        public SideMenuView(SideMenuViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
