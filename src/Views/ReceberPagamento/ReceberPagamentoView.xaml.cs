/*
 * Records how an amount is being paid, split across one or more payment methods whose total may
 * not exceed a given maximum. When the window loads it adds a first row, set to cash, prefilled
 * with the whole amount and focused. Each further row is prefilled with what is still unpaid. The
 * view model re-parses every row's text in pt-BR format to work out the paid total and the
 * remainder. It re-announces the remainder whenever rows are added or removed or their value text
 * changes. Confirming copies the rows into Resultado and closes the dialog with true.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrinoZo.Helpers;
using PrinoZo.Models;

namespace PrinoZo.Views.ReceberPagamento
{
    public partial class ReceberPagamentoView : Window
    {
        /// <summary>
        /// Stays an empty list unless the user confirms, so a cancelled dialog returns no payments.
        /// </summary>
        public List<PagamentoParcial> Resultado { get; private set; } = new ();
        public ReceberPagamentoView(decimal valorTotalMaximo)
        {
            InitializeComponent();
            DataContext = new ReceberPagamentoViewModel(valorTotalMaximo);

            Loaded += (_, _) =>
            {
                if (DataContext is ReceberPagamentoViewModel viewModel)
                {
                    if (viewModel.AdicionarFormaCommand.CanExecute(null))
                    {
                        viewModel.AdicionarFormaCommand.Execute(null);
                    }
                }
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

                border.Clip = new System.Windows.Media.RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = radius,
                    RadiusY = radius
                };
            }
        }

        /// <summary>
        /// Only a total above the maximum is rejected; a total below it passes. Setting
        /// DialogResult closes the dialog, and the rows are copied into a new list.
        /// </summary>
        private void Confirmar_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ReceberPagamentoViewModel vm)
            {
                if (vm.TotalInformado > vm.ValorMaximo)
                {
                    MessageBox.Show("O valor total informado excede o permitido.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Resultado = [.. vm.Pagamentos];
                DialogResult = true;
            }
        }

        private void Cancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Each value box checks its row's Focar flag when it loads, so only the row added last
        /// takes focus, with its text selected for overwriting.
        /// </summary>
        private void txtValor_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox textBox && textBox.DataContext is PagamentoParcial pagamento)
            {
                if (pagamento.Focar)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }
        }
    }

    public class PagamentoParcial : ViewModelBase
    {
        private EnumDisplayItem<FormaPagamento> _forma;
        private string _valor = "0,00";

        public EnumDisplayItem<FormaPagamento> Forma { get => _forma; set => SetProperty(ref _forma, value); }

        public bool Focar { get; set; } = false;

        /// <summary>
        /// Valor holds the text as typed. ValorDecimal follows it only when the text parses in
        /// pt-BR format, e.g. "1.234,56" gives 1234.56; otherwise it keeps its previous number.
        /// </summary>
        public string Valor { get => _valor; set { if (SetProperty(ref _valor, value) && decimal.TryParse(value, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("pt-BR"), out var result)) ValorDecimal = result; } }
        public decimal ValorDecimal { get; private set; } = 0.00m;
    }

    public class ReceberPagamentoViewModel : ViewModelBase
    {
        public decimal ValorMaximo;

        public ObservableCollection<EnumDisplayItem<FormaPagamento>> FormasPagamento { get; }
        public ObservableCollection<PagamentoParcial> Pagamentos { get; } = [];
        public ICommand AdicionarFormaCommand { get; }
        public ICommand RemoverFormaCommand { get; }

        /// <summary>
        /// Rows that don't parse count as zero. E.g. a maximum of 100 with rows "30,00" and "abc"
        /// gives a total of 30 and a remainder of "70,00".
        /// </summary>
        public decimal TotalInformado => Pagamentos.Sum(p => decimal.TryParse(p.Valor, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("pt-BR"), out var v) ? v : 0);
        public string TotalRestante => (ValorMaximo - TotalInformado).ToString("N2", new System.Globalization.CultureInfo("pt-BR"));

        public ReceberPagamentoViewModel(decimal valorMaximo)
        {
            ValorMaximo = valorMaximo;

            FormasPagamento = new System.Collections.ObjectModel.ObservableCollection<EnumDisplayItem<FormaPagamento>>([.. Enum.GetValues(typeof(FormaPagamento)).Cast<FormaPagamento>().Select(f => new EnumDisplayItem<FormaPagamento>(f))]);

            // Adds a row only while the total is below the maximum. The new row defaults to cash,
            // carries the unpaid remainder, and takes the focus flag from all earlier rows.
            AdicionarFormaCommand = new RelayCommand(_ =>
            {
                if (TotalInformado < ValorMaximo)
                {
                    var novo = new PagamentoParcial
                    {
                        Forma = FormasPagamento.FirstOrDefault(f => f.Value == FormaPagamento.Dinheiro),
                        Valor = (valorMaximo - TotalInformado).ToString("N2", new System.Globalization.CultureInfo("pt-BR")),
                        Focar = true
                    };

                    foreach (var pagamento in Pagamentos)
                        pagamento.Focar = false;

                    Pagamentos.Add(novo);
                }
            });

            RemoverFormaCommand = new RelayCommand(p =>
            {
                if (p is PagamentoParcial pagamento)
                    Pagamentos.Remove(pagamento);
            });

            // Subscribes to each added row and unsubscribes each removed one, so typing in a row
            // refreshes TotalRestante and removed rows stop raising it.
            Pagamentos.CollectionChanged += (_, args) =>
            {
                if (args.NewItems != null)
                    foreach (PagamentoParcial item in args.NewItems)
                        item.PropertyChanged += Pagamento_PropertyChanged;

                if (args.OldItems != null)
                    foreach (PagamentoParcial item in args.OldItems)
                        item.PropertyChanged -= Pagamento_PropertyChanged;

                OnPropertyChanged(nameof(TotalRestante));
            };
        }

        private void Pagamento_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PagamentoParcial.Valor))
                OnPropertyChanged(nameof(TotalRestante));
        }
    }
}
