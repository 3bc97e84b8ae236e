/*
 * View model for the side menu: one command per entry, each forwarding to the matching Open method
 * of the injected navigation service. The commands are created once here and never replaced, so
 * bindings need no change notification.
 */
using PrinoZo.Helpers;
using PrinoZo.Services.Navigation;
using System.Windows.Input;

namespace PrinoZo.Views.Components.SideMenu
{
    public class SideMenuViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;

        // Comandos para navegação
        public ICommand OpenPessoaLista { get; }
        public ICommand OpenPrendaLista { get; }
        public ICommand OpenFestaLista { get; }
        public ICommand OpenContasReceber { get; }
        public ICommand OpenContasPagas { get; }
        public ICommand OpenLeiloesRealizados { get; }
        public ICommand OpenEntregaGado { get; }
        public ICommand OpenCaixas { get; }

        public SideMenuViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // Inicializando comandos com os métodos do NavigationService
            OpenPessoaLista = new RelayCommand(_ => _navigationService.OpenPessoaLista());
            OpenPrendaLista = new RelayCommand(_ => _navigationService.OpenPrendaLista());
            OpenFestaLista = new RelayCommand(_ => _navigationService.OpenFestaLista());
            OpenContasReceber = new RelayCommand(_ => _navigationService.OpenContasReceber());
            OpenContasPagas = new RelayCommand(_ => _navigationService.OpenContasPagas());
            OpenLeiloesRealizados = new RelayCommand(_ => _navigationService.OpenLeiloesRealizados());
            OpenEntregaGado = new RelayCommand(_ => _navigationService.OpenEntregaGado());
            OpenCaixas = new RelayCommand(_ => _navigationService.OpenCaixas());
        }
    }
}
