/*
 * Maps per-terminal synchronisation records to CONTROLE_SINCRONIZACAO, requiring the terminal and
 * both the upload and download timestamps.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class ControleSincronizacaoMap : IEntityTypeConfiguration<ControleSincronizacao>
{
    public void Configure(EntityTypeBuilder<ControleSincronizacao> builder)
    {
        builder.ToTable("CONTROLE_SINCRONIZACAO");

        builder.HasKey(c => c.Id);

        // With TerminalId leading, lookups by terminal can also seek or sort on UltimaDataUpload.
        builder.HasIndex(c => new { c.TerminalId, c.UltimaDataUpload });

        builder.Property(c => c.Id)
          .IsRequired();

        builder.Property(c => c.TerminalId)
            .IsRequired();

        builder.Property(c => c.UltimaDataUpload)
            .IsRequired();

        builder.Property(c => c.UltimaDataDownload)
            .IsRequired();
    }
}
