/*
 * Maps FestaCaixa rows to FESTAS_CAIXA, each tied to one required Festa that lists them in its
 * Caixas collection.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class FestaCaixaMap : IEntityTypeConfiguration<FestaCaixa>
{
    public void Configure(EntityTypeBuilder<FestaCaixa> builder)
    {
        builder.ToTable("FESTAS_CAIXA");

        builder.HasKey(e => e.Id);

        builder.Property(e => e.Id)
            .IsRequired();

        builder.Property(e => e.FestaId)
            .IsRequired();

        // ValorAbertura is required money with two decimal places, up to 99999999.99.
        builder.Property(e => e.ValorAbertura)
            .IsRequired()
            .HasColumnType("decimal(10,2)");

        // The database default is null, so an insert that leaves Fechamento unset stores null.
        builder.Property(e => e.Fechamento)
            .HasDefaultValue(null);

        builder.Property(u => u.CreatedBy)
           .IsRequired();
        builder.Property(u => u.CreatedAt);
        builder.Property(u => u.UpdatedAt);
        builder.Property(u => u.DeletedAt);

        // Restrict blocks deleting a Festa while FestaCaixa rows still reference it.
        builder.HasOne(e => e.Festa)
            .WithMany(f => f.Caixas)
            .HasForeignKey(e => e.FestaId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
