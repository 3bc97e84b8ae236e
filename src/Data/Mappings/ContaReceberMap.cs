/*
 * Maps ContaReceber rows to CONTAS_RECEBER, with two-decimal money columns, four composite indexes
 * and required links to a person and a FestaLeilao, whose ContasReceber collections list them.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class ContaReceberMap : IEntityTypeConfiguration<ContaReceber>
{
    public void Configure(EntityTypeBuilder<ContaReceber> builder)
    {
        builder.ToTable("CONTAS_RECEBER");
        builder.HasKey(c => c.Id);
        // Column order matters: the first two indexes can only seek for queries that filter on
        // DeletedAt, then DataPgto; the later two lead with PessoaId or FestaLeilaoId.
        builder.HasIndex(c => new { c.DeletedAt, c.DataPgto, c.CreatedBy, c.CreatedAt });
        builder.HasIndex(c => new { c.DeletedAt, c.DataPgto, c.CreatedAt });
        builder.HasIndex(c => new { c.PessoaId, c.DeletedAt, c.DataPgto, c.CreatedAt });
        builder.HasIndex(c => new { c.FestaLeilaoId, c.DeletedAt, c.CreatedAt });
        builder.Property(c => c.Id).IsRequired();
        builder.Property(c => c.PessoaId).IsRequired();
        builder.Property(c => c.FestaLeilaoId).IsRequired();
        // decimal(10,2) allows eight integer digits and two decimals: 12345678.90 fits,
        // 123456789.00 does not.
        builder.Property(c => c.Valor).HasColumnType("decimal(10,2)").IsRequired();
        builder.Property(c => c.Vencimento);
        builder.Property(c => c.DataPgto);
        builder.Property(c => c.Desconto).HasColumnType("decimal(10,2)");
        builder.Property(c => c.Acrescimo).HasColumnType("decimal(10,2)");
        builder.Property(c => c.Observacao);
        builder.Property(c => c.CreatedBy).IsRequired();
        builder.Property(c => c.CreatedAt);
        builder.Property(c => c.UpdatedAt);
        builder.Property(c => c.DeletedAt);
        // With no OnDelete and required keys, EF Core makes both links cascade delete by default.
        builder.HasOne(c => c.Pessoa)
            .WithMany(p => p.ContasReceber)
            .HasForeignKey(c => c.PessoaId);

        builder.HasOne(c => c.FestaLeilao)
            .WithMany(l => l.ContasReceber)
            .HasForeignKey(c => c.FestaLeilaoId);
    }
}
