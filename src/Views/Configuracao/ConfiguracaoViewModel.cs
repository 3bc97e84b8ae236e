/*
 * Edits and saves the two printer names the program uses, one thermal and one A4. The constructor
 * seeds both names from the values held on Program and fills the choice list from the printers
 * installed on the machine. Salvar looks up each name's configuration row by its description,
 * inserts it when missing or updates it by Id, saves both in one call, and only then copies the
 * names back to Program. The save command is allowed only while no save is running and both names
 * are non-blank, and it is linked to changes of either name.
 */
using PrinoZo.Data;
using PrinoZo.Helpers;
using PrinoZo.Models;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Windows;

namespace PrinoZo.Views.Configuracao;

public class ConfiguracaoViewModel : ViewModelBase
{
    /// <summary>
    /// Auto-property with no notice of its own, so Salvar raises OnPropertyChanged by hand each
    /// time it sets it; PodeSalvar reads it to refuse a save while one is running.
    /// </summary>
    public bool EstaCarregando { get; set; }

    private string _impressoraTermica = string.Empty;
    public string ImpressoraTermica
    {
        get => _impressoraTermica;
        set
        {
            // Equal values are skipped, so no change notice is raised when the binding writes back
            // the name already held.
            if (_impressoraTermica != value)
            {
                _impressoraTermica = value;
                OnPropertyChanged(nameof(ImpressoraTermica));
            }
        }
    }

    private string _impressoraA4 = string.Empty;
    public string ImpressoraA4
    {
        get => _impressoraA4;
        set
        {
            if (_impressoraA4 != value)
            {
                _impressoraA4 = value;
                OnPropertyChanged(nameof(ImpressoraA4));
            }
        }
    }

    public AsyncRelayCommand SalvarCommand { get; }

    private bool PodeSalvar(object? b)
    {
        // The command parameter is ignored; e.g. with a thermal printer chosen but ImpressoraA4
        // blank or whitespace this returns false.
        return !EstaCarregando &&
            !string.IsNullOrWhiteSpace(ImpressoraTermica) &&
            !string.IsNullOrWhiteSpace(ImpressoraA4);
    }

    public ObservableCollection<string> Impressoras { get; set; } = [];

    public ConfiguracaoViewModel()
    {
        SalvarCommand = new AsyncRelayCommand(
            b=> Salvar(b), PodeSalvar);

        // A null value on Program becomes an empty string, which keeps PodeSalvar false until a
        // printer is picked for that slot.
        ImpressoraTermica = Program.ImpressoraTermica ?? string.Empty;
        ImpressoraA4 = Program.ImpressoraA4 ?? string.Empty;
        // InstalledPrinters yields printer names as strings; the list is read once here, so a
        // printer added later shows only in a new view model.
        foreach (string printer in PrinterSettings.InstalledPrinters)
        {
            Impressoras.Add(printer);
        }

        // Both names are linked to SalvarCommand because PodeSalvar depends on each of them.
        RegisterCommandForProperty(nameof(ImpressoraTermica), SalvarCommand);
        RegisterCommandForProperty(nameof(ImpressoraA4), SalvarCommand);
    }

    public async Task Salvar(object? b)
    {
        try
        {
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            // Each lookup goes by description; null means no row exists yet and the branch below
            // inserts one.
            var configImpressoraTermica = await ConfigDbContext.ObterConfiguracaoSistema("ImpressoraTermica");
            var configImpressoraA4 = await ConfigDbContext.ObterConfiguracaoSistema("ImpressoraA4");

            using var db = new ConfigDbContext();
            if (configImpressoraTermica == null)
            {
                db.ConfiguracoesSistema.Add(new Configuracoes
                {
                    Descricao = "ImpressoraTermica",
                    Valor = ImpressoraTermica
                });
            }
            else
            {
                // Update is given a new entity carrying the existing Id, so the row is written
                // with this description and value rather than edited through the looked-up object.
                db.ConfiguracoesSistema.Update(new Configuracoes
                {
                    Id = configImpressoraTermica.Id,
                    Descricao = "ImpressoraTermica",
                    Valor = ImpressoraTermica
                });
            }

            if (configImpressoraA4 == null)
            {
                db.ConfiguracoesSistema.Add(new Configuracoes
                {
                    Descricao = "ImpressoraA4",
                    Valor = ImpressoraA4
                });
            }
            else
            {
                db.ConfiguracoesSistema.Update(new Configuracoes
                {
                    Id = configImpressoraA4.Id,
                    Descricao = "ImpressoraA4",
                    Valor = ImpressoraA4
                });
            }
            // One save covers both settings; if it throws, the catch runs and neither the success
            // box nor the Program update below happens, so Program keeps its previous printers.
            await db.SaveChangesAsync();

            MessageBox.Show("Configuração salva com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

            // Program is only updated after the success box has been closed, since MessageBox.Show
            // blocks until then.
            Program.ImpressoraTermica = ImpressoraTermica;
            Program.ImpressoraA4 = ImpressoraA4;
        }
        catch (Exception e)
        {
            // Any failure is both logged and shown with its message; the finally below still
            // clears the loading flag.
            Serilog.Log.Error(e, $"{nameof(SalvarCommand)} : ConfiguracoesViewModel");
            MessageBox.Show("Erro ao salvar a configuração: " + e.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Runs on success and failure alike, so EstaCarregando never stays true after a save
            // attempt.
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }
}
