/*
 * Code-behind for the page listing a festa's separated prizes. It binds the injected view model,
 * keeps three grid columns proportional to the list width, sends a double-clicked prize to the
 * view model's auction command, and selects the value box text on focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrinoZo.Models;

namespace PrinoZo.Views._Pages.FestaLeiloes;

public partial class FestaLeiloesView : Page
{
    public FestaLeiloesView(FestaLeiloesViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The casts expect a GridView with at least three columns, otherwise this throws.
        var listView = (ListView)sender;
        var gridView = (GridView)listView.View;
        // The scroll bar width is taken out first: with 1000 units left, the columns get 200, 200
        // and 600.
        var larguraDisponivel = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

        var proporcaoColuna0 = 0.2;
        var proporcaoColuna1 = 0.2;
        var proporcaoColuna2 = 0.6;

        gridView.Columns[0].Width = larguraDisponivel * proporcaoColuna0;
        gridView.Columns[1].Width = larguraDisponivel * proporcaoColuna1;
        gridView.Columns[2].Width = larguraDisponivel * proporcaoColuna2;
    }

    private void ListaPrendaSeparada_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Nothing runs when no prize is selected or the DataContext has another type.
        if (sender is ListView listView
            && listView.SelectedItem is FestaPrendaSeparada prendaSeparada
            && DataContext is FestaLeiloesViewModel viewModel)
        {
            viewModel.AbrirLeilaoCommand.Execute(prendaSeparada);
        }
    }

    private void ValorCaixa_GotFocus(object sender, RoutedEventArgs e)
    {
        // Selecting all lets a typed value replace the old one.
        ValorCaixa.SelectAll();
    }
}
