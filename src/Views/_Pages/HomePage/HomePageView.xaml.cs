/*
 * Code-behind for the start page. It binds the view model and runs its search one second after the
 * page loads. A double-clicked festa opens its auctions, and the four grid columns are resized
 * with the width.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrinoZo.Models;

namespace PrinoZo.Views._Pages.HomePage;

public partial class HomePageView : Page
{
    public HomePageView(HomePageViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        Loaded += async (_, _) =>
        {
            // The search starts only after this delay and only if CanExecute allows it.
            await Task.Delay(TimeSpan.FromSeconds(1));
            if (viewModel.BuscarCommand.CanExecute(null))
            {
                await viewModel.BuscarCommand.ExecuteAsync(null);
            }
        };
    }

    private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is ListView listView
            && listView.SelectedItem is Models.Festa festa
            && DataContext is HomePageViewModel viewModel)
        {
            viewModel.AbrirLeilaoCommand.Execute(festa);
        }
    }

    /// <summary>
    /// The last column is fixed at 200 units and taken out first, and the rest is split 40/40/20.
    /// With 1200 units available, the columns get 400, 400, 200 and 200.
    /// </summary>
    private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var listView = (ListView)sender;
        var gridView = (GridView)listView.View;
        var larguraDisponivel = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

        var proporcaoColuna0 = 0.4;
        var proporcaoColuna1 = 0.4;
        var proporcaoColuna2 = 0.2;

        gridView.Columns[0].Width = (larguraDisponivel - 200) * proporcaoColuna0;
        gridView.Columns[1].Width = (larguraDisponivel - 200) * proporcaoColuna1;
        gridView.Columns[2].Width = (larguraDisponivel - 200) * proporcaoColuna2;
        gridView.Columns[3].Width = 200;
    }
}
