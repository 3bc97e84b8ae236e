/*
 * Code-behind for a window bound to ContasReceberViewModel. Once the window loads, it runs the
 * load command if that command can execute. It keeps a rounded border clipped to its corner radius
 * as the border resizes, toggles an item's selection when the item is clicked, and passes the
 * list's width to the view model so it can recompute how many columns fit per row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrinoZo.Views.ContasReceber;

public partial class ContasReceberView : Window
{
    public ContasReceberView(ContasReceberViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        Loaded += async (_, _) =>
        {
            if (viewModel.CarregarContasCommand.CanExecute(null))
            {
                await viewModel.CarregarContasCommand.ExecuteAsync(null);
            }
        };
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border border)
        {
            border.SizeChanged += AtualizarClip;
            // The clip is applied once right away, because SizeChanged only fires on a later
            // resize; null is passed since AtualizarClip never reads the event args.
            AtualizarClip(border, null);
        }
    }

    private void AtualizarClip(object sender, SizeChangedEventArgs e)
    {
        if (sender is Border border)
        {
            // Only the top-left radius is read, so all four corners are clipped with that same
            // radius.
            var radius = border.CornerRadius.TopLeft;
            border.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }
    }

    private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Border border && border.DataContext is ContaReceberItemViewModel item)
        {
            // Each click flips the flag, so a second click on the same item deselects it.
            item.Selecionada = !item.Selecionada;
        }
    }

    private void ContasListBox_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is ContasReceberViewModel viewModel)
        {
            viewModel.AtualizarColunasPorLinha(e.NewSize.Width);
        }
    }
}
