/*
 * Maps EntregaGado rows to ENTREGAS_GADO, bounding the text columns and linking each row to a
 * Festa, a person and a FestaLeilao through three required keys.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class EntregaGadoMap : IEntityTypeConfiguration<EntregaGado>
{
    public void Configure(EntityTypeBuilder<EntregaGado> builder)
    {
        builder.ToTable("ENTREGAS_GADO");

        // Chave primária
        builder.HasKey(e => e.Id);

        // Configurações de propriedades
        builder.Property(e => e.Id)
            .IsRequired();

        builder.Property(e => e.FestaId)
            .IsRequired();

        builder.Property(e => e.PessoaId)
            .IsRequired();

        builder.Property(e => e.FestaLeilaoId)
            .IsRequired();

        // Observacoes is capped at 500 characters; since IsRequired is not set, its nullability
        // follows the CLR type.
        builder.Property(e => e.Observacoes)
            .HasMaxLength(500);

        // Endereco is optional, capped at 255 characters, and has a database default of null, so
        // an insert without it stores null.
        builder.Property(e => e.Endereco)
              .HasMaxLength(255)
              .HasDefaultValue(null)
              .IsRequired(false);

        builder.Property(u => u.CreatedBy)
          .IsRequired();
        builder.Property(u => u.CreatedAt);
        builder.Property(u => u.UpdatedAt);
        builder.Property(u => u.DeletedAt);
        // Relacionamentos
        builder.HasOne(e => e.Festa)
            .WithMany(f => f.EntregaGado)
            .HasForeignKey(e => e.FestaId)
            .OnDelete(DeleteBehavior.Restrict);

        // Like the Festa link above and the FestaLeilao link below, this uses Restrict, so
        // deleting a principal that still has EntregaGado rows fails instead of cascading.
        builder.HasOne(e => e.Pessoa)
            .WithMany(p => p.EntregasGado)
            .HasForeignKey(e => e.PessoaId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne(e => e.FestaLeilao)
            .WithMany(e => e.EntregasGado)
            .HasForeignKey(e => e.FestaLeilaoId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
