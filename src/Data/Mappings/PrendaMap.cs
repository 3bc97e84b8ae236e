/*
 * Maps Prenda onto the PRENDAS table for EF Core, capping Nome at 255 characters.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class PrendaMap : IEntityTypeConfiguration<Prenda>
{
    public void Configure(EntityTypeBuilder<Prenda> builder)
    {
        builder.ToTable("PRENDAS");
        builder.Property(p => p.Nome).HasMaxLength(255);
    }
}
