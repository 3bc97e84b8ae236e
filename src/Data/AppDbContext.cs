/*
 * Records an audit trail for every save made through this context. SaveChangesAsync turns each
 * added, modified or deleted entity into a LogAlteracoes row. It then saves the data and writes
 * those rows in a second save. SaveChangesSemLogsSincronizacaoAsync runs the same save with a
 * per-instance flag set, so no rows are produced. Entity mappings come from configuration classes
 * in the assembly.
 */
using PrinoZo.Helpers;
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoZo.Data;

public class AppDbContext : DbContext
{
    public DbSet<Pessoa> Pessoas { get; set; }
    public DbSet<PessoaEndereco> PessoasEnderecos { get; set; }
    public DbSet<PessoaTelefone> PessoasTelefones { get; set; }
    public DbSet<Festa> Festas { get; set; }
    public DbSet<Prenda> Prendas { get; set; }
    public DbSet<EntregaGado> EntregasGado { get; set; }
    public DbSet<FestaPrendaSeparada> FestasPrendasSeparadas { get; set; }
    public DbSet<FestaLeilao> FestasLeiloes { get; set; }
    public DbSet<ContaReceber> ContasReceber { get; set; }
    public DbSet<ContaReceberHistorico> ContasReceberHistorico { get; set; }
    public DbSet<LogAlteracoes> LogAlteracoes { get; set; }
    public DbSet<Terminal> Usuarios { get; set; }
    public DbSet<ControleSincronizacao> ControleSincronizacoes { get; set; }
    public DbSet<UsuarioLogado> UsuarioLogado { get; set; }

    //** ATENÇÃO **: NÃO COLOCAR NENHUMA TABELA LIGADO AO ARQUIVO Config.db NESSA CLASSE.

    private bool _suprimirLogsSincronizacao = false;
    /// <summary>
    /// Saves through the overridden SaveChangesAsync with auditing switched off; the finally block
    /// restores the flag, so a failed save doesn't leave later saves unlogged.
    /// </summary>
    public async Task<int> SaveChangesSemLogsSincronizacaoAsync(CancellationToken cancellationToken = default)
    {
        _suprimirLogsSincronizacao = true;
        try
        {
            return await SaveChangesAsync(cancellationToken);
        }
        finally
        {
            _suprimirLogsSincronizacao = false;
        }
    }

    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Applies every IEntityTypeConfiguration class found in this assembly, so table and key
        // mappings are defined in those classes.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(AppDbContext).Assembly);
    }

    public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        var logs = new List<LogAlteracoes>();
        // Read once so all log rows from one save share the same timestamp.
        var agora = DateTime.Now;
        if (!_suprimirLogsSincronizacao)
        {
            // Entries are read before the base save, because saving moves them out of Added,
            // Modified and Deleted and replaces their original values.
            var entries = ChangeTracker.Entries()
                                   .Where(e => e.State is EntityState.Added or EntityState.Deleted or EntityState.Modified);
            foreach (var entry in entries)
            {
                // Log rows, the logged-in session, sync control and terminal rows are never
                // audited; skipping LogAlteracoes also keeps log rows from logging themselves.
                if (entry.Entity is LogAlteracoes ||
                    entry.Entity is UsuarioLogado ||
                    entry.Entity is ControleSincronizacao ||
                    entry.Entity is Terminal)
                    continue;

                // Only the first primary-key property is recorded, so a composite key yields just
                // its first part. DadosAntes is null for inserts and DadosDepois is null for
                // deletes, while a modified row gets both JSON snapshots. Without a logged-in user
                // the row is attributed to "Sem-Usuario".
                var log = new LogAlteracoes
                {
                    Id = Guid.NewGuid(),
                    // The mapped entity's name, also for UI subclasses (PessoaTelefoneEditavel): the
                    // sync replay resolves it to PrinoZo.Models.<name>.
                    TabelaAlterada = entry.Metadata.ClrType.Name,
                    Acao = entry.State.ToString(),
                    RegistroId = entry.Properties.FirstOrDefault(p => p.Metadata.IsPrimaryKey())?.CurrentValue?.ToString(),
                    DadosAntes = entry.State == EntityState.Added ? null : JsonConvert.SerializeObject(entry.OriginalValues.ToObject()),
                    DadosDepois = entry.State == EntityState.Deleted ? null : JsonConvert.SerializeObject(entry.CurrentValues.ToObject()),
                    Usuario = Program.Usuario?.Id.ToString() ?? "Sem-Usuario",
                    DataAlteracao = agora
                };

                logs.Add(log);
            }
        }

        // The data is saved first; if this throws, no log rows are written.
        var result = await base.SaveChangesAsync(cancellationToken);

        if (logs.Count > 0)
        {
            // Calls base.SaveChangesAsync rather than the override, so saving the logs doesn't run
            // the audit loop again.
            LogAlteracoes.AddRange(logs);
            await base.SaveChangesAsync(cancellationToken); // salva os logs
        }

        // The count covers the data save only, not the log rows.
        return result;
    }
}
