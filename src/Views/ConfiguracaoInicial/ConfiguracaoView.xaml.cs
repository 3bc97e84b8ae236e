/*
 * Connection-settings window that builds its own ConfiguracaoViewModel. It copies the password
 * between the PasswordBox and the view model by hand, since PasswordBox.Password cannot be
 * data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using PrinoZo.Data;
using PrinoZo.Helpers;
using PrinoZo.Models;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Views.ConfiguracaoInicial;

public partial class ConfiguracaoView : Window
{
    public ConfiguracaoView()
    {
        InitializeComponent();
        var vm = new ConfiguracaoViewModel();
        DataContext = vm;

        Loaded += (_, _) =>
        {
            // Setting Password raises PasswordChanged, which writes the same value back into
            // vm.Senha.
            SenhaBox.Password = vm.BuscaConfigConexao();
        };
    }

    private void SenhaBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ConfiguracaoViewModel viewModel &&
            sender is PasswordBox passwordBox)
        {
            viewModel.Senha = passwordBox.Password;
        }
    }

    #region Eventos TitleBar
    private void Barra_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            DragMove();
        }
    }
    private void Fechar_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    #endregion

}
