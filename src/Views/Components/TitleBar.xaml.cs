/*
 * Title bar control that acts on the window holding it, found through Window.GetWindow on each
 * event: it minimizes, toggles maximize, closes and drags. Titulo, ShowMinimize and ShowMaximize
 * are dependency properties, so the host can bind or set them in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrinoZo.Views.Components
{
    public partial class TitleBar : UserControl
    {
        /// <summary>
        /// Defaults: an empty title, with ShowMinimize and ShowMaximize both true.
        /// </summary>
        public static readonly DependencyProperty TituloProperty =
            DependencyProperty.Register(nameof(Titulo),
                typeof(string), typeof(TitleBar),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ShowMinimizeProperty =
            DependencyProperty.Register(nameof(ShowMinimize),
                typeof(bool), typeof(TitleBar),
                new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMaximizeProperty =
            DependencyProperty.Register(nameof(ShowMaximize),
                typeof(bool), typeof(TitleBar),
                new PropertyMetadata(true));

        public TitleBar()
        {
            InitializeComponent();
        }

        public string Titulo
        {
            get => (string)GetValue(TituloProperty);
            set => SetValue(TituloProperty, value);
        }

        public bool ShowMinimize
        {
            get => (bool)GetValue(ShowMinimizeProperty);
            set => SetValue(ShowMinimizeProperty, value);
        }

        public bool ShowMaximize
        {
            get => (bool)GetValue(ShowMaximizeProperty);
            set => SetValue(ShowMaximizeProperty, value);
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            // The window is looked up on every click rather than cached, so the control acts on
            // whatever window hosts it at that moment.
            var window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }

        private void MaximizeRestore_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Any state other than Maximized, Minimized included, switches to Maximized; Maximized
            // goes back to Normal.
            window.WindowState = window.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Close raises the window's Closing event, so the window can still cancel.
            window.Close();
        }

        /// <summary>
        /// The null-conditional call skips dragging when the control has no window; only the left
        /// button drags, as DragMove requires.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                var window = Window.GetWindow(this);
                window?.DragMove();
            }
        }
    }
}
