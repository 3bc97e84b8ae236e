/*
 * Code-behind for the page bound to LeilaoViewModel. It sets pt-BR as the default thread culture,
 * binds the injected view model and runs its lot-loading command when the page loads. Clicking or
 * focusing the Arrematador, DoarPara or DoadoPor field runs the matching selection command, and
 * the ResumoDia header expands or collapses its panel.
 */
using System.Windows.Controls;
using System.Windows;
using MaterialDesignThemes.Wpf;
using System.Globalization;

namespace PrinoZo.Views._Pages.Leilao
{
    public partial class LeilaoView : Page
    {
        public LeilaoView(LeilaoViewModel viewModel)
        {
            InitializeComponent();

            // Aplica o CultureInfo ao thread atual
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            // These defaults apply process-wide to threads without an explicitly set culture, and
            // they are set again each time the container builds this transient page.
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
            DataContext = viewModel;

            // Loaded can fire again each time the page re-enters the visual tree, so the load may
            // repeat; the CanExecute check skips it whenever the command reports that it cannot
            // run.
            Loaded += async (_, _) =>
            {
                if (viewModel.CarregaLoteCommand.CanExecute(null))
                    await viewModel.CarregaLoteCommand.ExecuteAsync(null);
            };
        }


        /// <summary>
        /// The handler ignores its sender and event args, which is why the GotFocus handlers can
        /// call it with nulls.
        /// </summary>
        private async void Arrematador_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext is LeilaoViewModel vm)
                await vm.SelecionarArrematadorCommand.ExecuteAsync(null);
        }

        private async void DoarPara_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext is LeilaoViewModel vm)
                await vm.SelecionarDoarParaCommand.ExecuteAsync(null);
        }
        private async void DoadoPor_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext is LeilaoViewModel vm)
                await vm.SelecionarDoadoPorCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Keyboard focus, for example by Tab, opens the same selection as a click.
        /// </summary>
        private void Arrematador_GotFocus(object sender, RoutedEventArgs e)
        {
            Arrematador_MouseLeftButtonUp(null, null);
        }

        private void DoarPara_GotFocus(object sender, RoutedEventArgs e)
        {
            DoarPara_MouseLeftButtonUp(null, null);
        }
        private void DoadoPor_GotFocus(object sender, RoutedEventArgs e)
        {
            DoadoPor_MouseLeftButtonUp(null, null);
        }

        /// <summary>
        /// Example: when ResumoDiaConteudo is Collapsed, expandir is true, so the panel becomes
        /// Visible with a ChevronUp icon; a second click reverses both. Handled keeps the click
        /// from bubbling to parent elements.
        /// </summary>
        private void ResumoDia_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bool expandir = ResumoDiaConteudo.Visibility != Visibility.Visible;
            ResumoDiaConteudo.Visibility = expandir ? Visibility.Visible : Visibility.Collapsed;
            ResumoDiaIcone.Kind = expandir ? PackIconKind.ChevronUp : PackIconKind.ChevronDown;
            e.Handled = true;
        }
    }
}
