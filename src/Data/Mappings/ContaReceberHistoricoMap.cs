/*
 * Maps ContaReceberHistorico rows to the CONTAS_RECEBER_HISTORICO table when this configuration is
 * applied to the EF Core model. It sets the key, three composite indexes that each include
 * DeletedAt, the column constraints, and the many-to-one link to ContaReceber through
 * ContaReceberId.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Data.Mappings;

public class ContaReceberHistoricoMap : IEntityTypeConfiguration<ContaReceberHistorico>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<ContaReceberHistorico> builder)
    {
        _ = builder.ToTable("CONTAS_RECEBER_HISTORICO");
        _ = builder.HasKey(e => e.Id);
     
        // Indexes
        _ = builder.HasIndex(e => new { e.ContaReceberId, e.DeletedAt });
        // Queries that filter on FestaCaixaId can use this index, and so can queries that also
        // filter on DeletedAt and FormaPgto.
        _ = builder.HasIndex(e => new { e.FestaCaixaId, e.DeletedAt, e.FormaPgto });
        _ = builder.HasIndex(e => new { e.CreatedBy, e.DeletedAt, e.CreatedAt });

        // Properties
        _ = builder.Property(e => e.Id).IsRequired();
        _ = builder.Property(e => e.ContaReceberId).IsRequired();
        // A history row can exist without a FestaCaixa; the column defaults to NULL.
        _ = builder.Property(e => e.FestaCaixaId).IsRequired(false).HasDefaultValue(null);
        // decimal(10,2) holds up to 8 integer digits and 2 decimal places, so 12345678.99 is the
        // largest value that fits.
        _ = builder.Property(e => e.Valor).IsRequired().HasColumnType("decimal(10,2)");
        _ = builder.Property(e => e.FormaPgto).HasMaxLength(50);
        _ = builder.Property(e => e.CreatedBy).IsRequired();
        _ = builder.Property(e => e.CreatedAt);
        _ = builder.Property(e => e.UpdatedAt);
        _ = builder.Property(e => e.DeletedAt);

        // Navigation properties
        _ = builder.HasOne(e => e.ContaReceber)
            .WithMany(c => c.Historico)
            .HasForeignKey(e => e.ContaReceberId);
    }
}
