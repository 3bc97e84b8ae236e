/*
 * Modal dialog that collects a decimal amount and an optional note, building its own
 * DialogValorViewModel from the type, default value and note. Once loaded, it takes its height
 * from the view model. The button copies the parsed value and note into read-only properties and
 * sets DialogResult to true, which closes the window. Callers should read Valor and Observacao
 * only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrinoZo.Views.DialogValor
{
    public partial class DialogValorView : Window
    {
        public decimal Valor { get; private set; } = 0.00m;
        public string Observacao { get; private set; } = string.Empty;

        public DialogValorView(TipoValor tipo, decimal valorPadrao = 0.00m, string obs = "")
        {
            InitializeComponent();
            DataContext = new DialogValorViewModel(tipo, valorPadrao, obs);
            Loaded += (_, _) =>
            {
                // The height chosen by the view model from TipoValor replaces the window's height
                // once the window has loaded.
                if (DataContext is DialogValorViewModel vm)
                    Height = vm.Height;
            };
        }

        private void myBorder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Border border)
            {
                border.SizeChanged += AtualizarClip;
                AtualizarClip(border, null);
            }
        }

        private void AtualizarClip(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border)
            {
                double radius = border.CornerRadius.TopLeft;

                border.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = radius,
                    RadiusY = radius
                };
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DialogValorViewModel vm)
            {
                // ValorDecimal holds the last text that parsed, so if the box contains unparsable
                // text the previous amount is returned.
                Valor = vm.ValorDecimal;
                Observacao = vm.Observacao;
                DialogResult = true;
            }
        }
    }
}
