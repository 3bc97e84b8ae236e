/*
 * Maps Pessoa onto the PESSOAS table for EF Core's model builder, capping Nome at 255 characters
 * and Apelido at 100.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class PessoaMap : IEntityTypeConfiguration<Pessoa>
{
    public void Configure(EntityTypeBuilder<Pessoa> builder)
    {
        builder.ToTable("PESSOAS");
        builder.Property(p => p.Nome).HasMaxLength(255);
        builder.Property(p => p.Apelido).HasMaxLength(100);
    }
}
