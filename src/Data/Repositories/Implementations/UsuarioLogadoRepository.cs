/*
 * Keeps the logged-in user as a single row of UsuarioLogado. Each call uses and disposes its own
 * context. Saving either inserts the row or copies Json onto the existing one, and removing
 * deletes the row outright.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Data.Repositories.Implementations;

public class UsuarioLogadoRepository : RepositoryDbContextFactory, IUsuarioLogadoRepository
{
    public UsuarioLogadoRepository(IDbContextFactory<AppDbContext> dbContextFactory) : base(dbContextFactory)
    {
    }

    public async Task<UsuarioLogado> BuscaUsuarioLogado()
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // This returns null when no user is stored, and with several rows it returns whichever
            // one the query yields first.
            return await context.Set<UsuarioLogado>()
                .AsNoTracking()
                .FirstOrDefaultAsync();
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task SalvarUsuarioLogado(UsuarioLogado usuarioLogado)
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            // The row is loaded with tracking so that the Json change below can be saved.
            var existing = await context.Set<UsuarioLogado>().FirstOrDefaultAsync();
            if (existing == null)
            {
                context.Set<UsuarioLogado>().Add(usuarioLogado);
            }
            else
            {
                // Only Json is copied from the argument, and its other values are ignored when a
                // row already exists.
                existing.Json = usuarioLogado.Json;
                context.Set<UsuarioLogado>().Update(existing);
            }
            await context.SaveChangesAsync();
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task RemoveUsuarioLogado()
    {
        var context = await DbContextFactory.CreateDbContextAsync();
        try
        {
            var existing = await context.Set<UsuarioLogado>().FirstOrDefaultAsync();
            if (existing != null)
            {
                // This is a physical delete, unlike the DeletedAt stamping in the other
                // repositories.
                context.Set<UsuarioLogado>().Remove(existing);
                await context.SaveChangesAsync();
            }
        }
        finally
        {
            await context.DisposeAsync();
        }
    }
}
