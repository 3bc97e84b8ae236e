using Microsoft.EntityFrameworkCore;
using PrinoZo.Data;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Services.Navigation;

namespace PrinoZo.Views._Pages.FestaLeiloes;

// SKELETON: to be completed (issue 6).
public class FestaLeiloesViewModel : ViewModelBase
{
    public FestaLeiloesViewModel(
        INavigationService navigationService,
        IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository,
        IFestaLeilaoRepository festaLeilaoRepository,
        IFestaCaixaRepository festaCaixaRepository,
        IPessoaRepository pessoaRepository,
        IPessoaTelefoneRepository pessoaTelefoneRepository,
        IPessoaEnderecoRepository pessoaEnderecoRepository,
        IContaReceberRepository contaReceberRepository,
        IContaReceberHistoricoRepository contaReceberHistoricoRepository,
        IPrendaRepository prendaRepository,
        IUsuarioLogadoRepository usuarioLogadoRepository,
        IDbContextFactory<AppDbContext> dbContextFactory,
        Models.Festa festa)
    {
        AbrirLeilaoCommand = new RelayCommand(_ => { });
    }

    public RelayCommand AbrirLeilaoCommand { get; }
}
