/*
 * Maps Festa rows to FESTAS, setting text lengths and a binary logo column. Its relationships are
 * configured from the dependent side in the other maps, through Caixas, Leiloes and EntregaGado.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class FestaMap : IEntityTypeConfiguration<Festa>
{
    public void Configure(EntityTypeBuilder<Festa> builder)
    {
        builder.ToTable("FESTAS");
        builder.HasKey(f => f.Id);

        builder.Property(f => f.Id)
            .IsRequired();

        // Nome is explicitly required and capped at 255 characters; Local and
        // ResponsavelPromossoria also allow 255, and Cidade allows 100.
        builder.Property(f => f.Nome)
            .IsRequired()
            .HasMaxLength(255);

        builder.Property(f => f.Local)
            .HasMaxLength(255);

        builder.Property(f => f.Cidade)
            .HasMaxLength(100);

        // varbinary(max) stores the logo bytes with no fixed size limit.
        builder.Property(f => f.Logotipo)
            .HasColumnType("varbinary(max)");

        builder.Property(f => f.DataInicio);

        builder.Property(f => f.DataTermino);

        builder.Property(f => f.VencimentoPromossoria);

        builder.Property(f => f.ResponsavelPromossoria)
            .HasMaxLength(255);

        builder.Property(f => f.CreatedBy)
          .IsRequired();
        builder.Property(f => f.CreatedAt);
        builder.Property(f => f.UpdatedAt);
        builder.Property(f => f.DeletedAt);
    }
}
