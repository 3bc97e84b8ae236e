/*
 * Maps FestaPrendaSeparada onto FESTAS_PRENDAS_SEPARADAS for EF Core, limiting Lote to 50
 * characters and giving Diversos and Leiloada a database default of false.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class FestaPrendaSeparadaMap : IEntityTypeConfiguration<FestaPrendaSeparada>
{
    public void Configure(EntityTypeBuilder<FestaPrendaSeparada> builder)
    {
        builder.ToTable("FESTAS_PRENDAS_SEPARADAS");
        builder.Property(e => e.Lote).HasMaxLength(50);
        builder.Property(e => e.Diversos).HasDefaultValue(false);
        builder.Property(e => e.Leiloada).HasDefaultValue(false);
        // Matches the decimal(10,2) that the migration gives this column.
        builder.Property(e => e.ValorPausado).HasColumnType("decimal(10,2)");
    }
}
