/*
 * Hosts the application's main window. The constructor binds the view model, places the injected
 * side menu in its host control and hands the content frame to the navigation service. Once the
 * window has loaded, it navigates to the home page, awaits the update check and then runs the view
 * model's logged-user check. Closing the window stops the view model's sync check. Any bordered
 * element wired to the loaded handler gets a rounded clip that follows its size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrinoZo.Services.Navigation;
using PrinoZo.Views.Components.SideMenu;
using PrinoZo.Views._Pages.HomePage;

namespace PrinoZo.Views.MainWindow
{
    public partial class MainWindow : Window
    {
        private readonly SideMenuView _sideMenuView;

        public MainWindow(MainWindowViewModel viewModel, SideMenuView sideMenuView, INavigationService navigation)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            _sideMenuView = sideMenuView;
            SideMenuHost.Content = _sideMenuView;

            // Navigation needs this frame before the Loaded handler calls NavegarPara.
            navigation.SetFrame(ConteudoFrame);

            Loaded += async (_, _) =>
            {
                navigation.NavegarPara<HomePageView>();
                await Helpers.Atualizador.VerificaAtualizacaoAsync();
                viewModel?.VerificaUsuarioLogadoCommand.Execute(null);
            };
        }

        protected override void OnClosed(EventArgs e)
        {
            ((MainWindowViewModel)DataContext).PararVerificacaoSync();
            base.OnClosed(e);
        }

        private void myBorder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Border border)
            {
                border.SizeChanged += AtualizarClip;
                // Called once straight away with null arguments so the clip exists before the
                // first size change.
                AtualizarClip(border, null);
            }
        }

        private void AtualizarClip(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border)
            {
                // Only the top-left radius is read, and it is applied to every corner of the clip.
                double radius = border.CornerRadius.TopLeft;
                border.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = radius,
                    RadiusY = radius
                };
            }
        }
    }
}
