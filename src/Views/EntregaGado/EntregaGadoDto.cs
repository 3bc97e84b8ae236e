/*
 * Holds one delivery entry's data: the festival-auction link and the buyer, which must be set when
 * the object is created, an optional recipient, and a few plain flags and labels. Endereco and
 * Observacoes raise change notifications through SetProperty.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Views.Festa.Lista;
using PrinoZo.Views.Pessoa.Lista;
using System.Windows;

namespace PrinoZo.Views.EntregaGado
{
    public class EntregaGadoDto : ViewModelBase
    {
        private string _observacoes;

        public required FestaLeilao FestaLeilao { get; set; }
        public required Models.Pessoa Arrematador { get; set; }
        public Models.Pessoa? DoadoPara { get; set; }
        public string Endereco
        {
            get => _endereco;
            set => SetProperty(ref _endereco, value);
        }

        public string Observacoes
        {
            get => _observacoes;
            set => SetProperty(ref _observacoes, value);
        }

        public bool JaSalvoNoBanco { get; set; } = false;
        public Models.EntregaGado? EntregaExistente { get; set; }
        public string LoteSufixo { get; set; } = string.Empty;
        public string PrendaDescricao { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty string, so Endereco never returns null before it is set. _observacoes
        /// has no initializer and stays null until assigned.
        /// </summary>
        private string _endereco = string.Empty;
    }
}
