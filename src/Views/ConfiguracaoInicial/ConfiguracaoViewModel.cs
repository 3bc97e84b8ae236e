/*
 * Holds server, database, user and password for the local configuration store. BuscaConfigConexao
 * loads the first saved ConexaoConfig into the properties and returns the password for the view's
 * PasswordBox. Salvar, run by SalvarCommand only while PodeSalvar allows, replaces the stored
 * record and restarts the application.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PrinoZo.Data;
using PrinoZo.Helpers;
using System.Linq;
using PrinoZo.Models;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Views.ConfiguracaoInicial
{
    public class ConfiguracaoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain setters raise no PropertyChanged; only BuscaConfigConexao notifies, after loading
        /// all four values.
        /// </summary>
        public string Servidor { get; set; } = "";
        public string Banco { get; set; } = "";
        public string Usuario { get; set; } = "";
        public string Senha { get; set; } = "";
        public ICommand SalvarCommand { get; }

        public ConfiguracaoViewModel()
        {

            SalvarCommand = new RelayCommand(Salvar, PodeSalvar);
        }

        private bool PodeSalvar(object? parameter)
        {
            return !string.IsNullOrWhiteSpace(Servidor)
                && !string.IsNullOrWhiteSpace(Banco)
                && !string.IsNullOrWhiteSpace(Usuario)
                && !string.IsNullOrWhiteSpace(Senha);
        }

        /// <summary>
        /// Returns an empty string when nothing is stored or reading fails; in both cases the
        /// properties keep their current values.
        /// </summary>
        public string BuscaConfigConexao()
        {
            try
            {
                using var db = new ConfigDbContext();
                var config = db.Configuracoes.FirstOrDefault();
                if (config != null)
                {
                    Servidor = config.Servidor ?? "";
                    Banco = config.Banco ?? "";
                    Usuario = config.Usuario ?? "";
                    Senha = config.Senha ?? "";

                    OnPropertyChanged(nameof(Servidor));
                    OnPropertyChanged(nameof(Banco));
                    OnPropertyChanged(nameof(Usuario));
                    OnPropertyChanged(nameof(Senha));

                    return Senha;
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        private void Salvar(object? parameter)
        {
            try
            {
                // Ensures the store exists before the table is cleared and written.
                ConfigDbContext.CriarSeNaoExistir();
                using (var db = new ConfigDbContext())
                {
                    // Clearing and then adding leaves exactly one row, the one that
                    // BuscaConfigConexao's FirstOrDefault reads back.
                    db.Configuracoes.RemoveRange(db.Configuracoes);
                    db.Configuracoes.Add(new ConexaoConfig
                    {
                        Servidor = Servidor,
                        Banco = Banco,
                        Usuario = Usuario,
                        Senha = Senha,
                        TemaPreferido = "claro"
                    });
                    db.SaveChanges();
                    MessageBox.Show("Configuração salva com sucesso. O sistema será reiniciado.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    // If the process path is unknown, the exception is caught below and the error
                    // box appears, though the new settings are already saved.
                    var exe = Environment.ProcessPath ?? throw new InvalidOperationException("Não foi possível localizar o executável do sistema.");
                    Process.Start(exe);
                    // The new instance starts before this one shuts down, so the application comes
                    // back up as a fresh process.
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao salvar a configuração: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? nome = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nome));
    }
}
