using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using PrinoZo.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoZo.Tests.Apoio;

/// <summary>
/// The SQLite stand-in for SQL Server: an IDbContextFactory over one open in-memory connection,
/// with the schema made by EnsureCreated from the program's maps (MapasDoPrograma). Each test
/// makes its own.
/// </summary>
public sealed class BancoEmMemoria : IDbContextFactory<AppDbContext>, IDisposable
{
    private readonly SqliteConnection _conexao = new("DataSource=:memory:");
    private readonly DbContextOptions<AppDbContext> _opcoes;

    public BancoEmMemoria()
    {
        _conexao.Open();
        _opcoes = new DbContextOptionsBuilder<AppDbContext>()
            .UseSqlite(_conexao)
            .ReplaceService<IModelCustomizer, MapasDoPrograma>()
            .Options;
        using var contexto = CreateDbContext();
        contexto.Database.EnsureCreated();
    }

    public AppDbContext CreateDbContext() => new(_opcoes);

    public void Dispose() => _conexao.Dispose();
}
