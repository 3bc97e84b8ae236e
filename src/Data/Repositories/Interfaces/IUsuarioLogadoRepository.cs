/*
 * Contract to read, save and remove the stored UsuarioLogado record, taking no id.
 */
using PrinoZo.Models;

namespace PrinoZo.Data.Repositories.Interfaces;

public interface IUsuarioLogadoRepository
{
    Task<UsuarioLogado> BuscaUsuarioLogado();

    Task SalvarUsuarioLogado(UsuarioLogado usuarioLogado);

    Task RemoveUsuarioLogado();
}
