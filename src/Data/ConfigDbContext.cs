/*
 * Keeps per-machine settings in a local SQLite file under the user's local application data
 * folder, apart from the main database. Each static helper opens its own short-lived context, so
 * callers hold no context. CriarSeNaoExistir has to run first, because the other helpers query
 * tables that exist only after migration. The stored connection row supplies the SQL Server
 * connection string and the preferred theme, and key/value settings are looked up and upserted by
 * Descricao.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Data;
using System.IO;

namespace PrinoZo.Data;
public class ConfigDbContext : DbContext
{
    public DbSet<ConexaoConfig> Configuracoes { get; set; }

    public DbSet<Configuracoes> ConfiguracoesSistema { get; set; }

    private static readonly string CaminhoBanco = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MELVATIA-GerenciadorLeiloes", "config.db"
        );

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlite($"Data Source={CaminhoBanco}");
    }

    public static void CriarSeNaoExistir()
    {
        var pasta = Path.GetDirectoryName(CaminhoBanco);
        // If the path has no directory part, nothing is created.
        if (string.IsNullOrEmpty(pasta))
        {
            return;
        }
        if (!Directory.Exists(pasta))
            Directory.CreateDirectory(pasta);

        using var db = new ConfigDbContext();
        // Also applies migrations added after the file was first created.
        db.Database.Migrate(); // cria o banco se não existir
    }

    public static string ObterConnectionStringSQLServer()
    {
        using var db = new ConfigDbContext();
        var config = db.Configuracoes.FirstOrDefault();

        // With no stored row there is no connection string, and null is returned.
        if (config == null)
            return null;

        return $"Server={config.Servidor};Database={config.Banco};User Id={config.Usuario};Password={config.Senha};TrustServerCertificate=True";
    }

    public static string ObterTemaPreferido()
    {
        using var db = new ConfigDbContext();
        var tema = db.Configuracoes.FirstOrDefault()?.TemaPreferido?.ToLower();
        // Only "escuro", in any letter case, selects dark; no row, a null value or anything else
        // gives "claro".
        return tema == "escuro" ? "escuro" : "claro";
    }

    public static async Task<Configuracoes?> ObterConfiguracaoSistema(string descricao)
    {
        try
        {
            if (string.IsNullOrEmpty(descricao)) return null;

            using (var db = new ConfigDbContext())
            {
                var configuracao = await db.Set<Configuracoes>()
                                            .AsQueryable()
                                            .Where(e => e.Descricao == descricao)
                                            .FirstOrDefaultAsync();

                return configuracao;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "ObterConfiguracaoSistema: ConfigDbContext");
            // Errors are logged and returned as null, the same result as a missing setting.
            return null;
        }
    }

    public static async Task<bool> SalvarConfiguracaoSistema(Configuracoes configuracao)
    {
        try
        {
            if (configuracao == null) return false;

            using (var db = new ConfigDbContext())
            {
                var existente = await db.Set<Configuracoes>()
                                        .AsQueryable()
                                        .Where(c => c.Descricao == configuracao.Descricao)
                                        .FirstOrDefaultAsync();

                // Matches on Descricao; an existing row takes only the new Valor, and the other
                // fields of the argument are ignored.
                if (existente != null)
                {
                    existente.Valor = configuracao.Valor;
                    db.Set<Configuracoes>().Update(existente);
                }
                else
                {
                    db.Set<Configuracoes>().Add(configuracao);
                }

                await db.SaveChangesAsync();
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "SalvarConfiguracaoSistema: ConfigDbContext");
            // false covers both a null argument and any failure during lookup or save.
            return false;
        }
    }

}
