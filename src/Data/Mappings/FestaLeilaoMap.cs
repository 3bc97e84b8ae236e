/*
 * Maps FestaLeilao rows to FESTAS_LEILOES with three composite indexes, money and suffix limits,
 * flag defaults and five relationships. Three required keys point to the Festa, the Prenda and the
 * Arrematador and use Restrict on delete. The two optional keys, DoacaoPessoaId and DoadoPorId,
 * point to entities that have no inverse collection, and they use NoAction.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class FestaLeilaoMap : IEntityTypeConfiguration<FestaLeilao>
{
    public void Configure(EntityTypeBuilder<FestaLeilao> builder)
    {
        builder.ToTable("FESTAS_LEILOES");
        builder.HasKey(e => e.Id);
        // This index serves queries that filter on FestaId, then DeletedAt, LeilaoPrincipal and
        // Releiloada; the next two cover listings that filter on DeletedAt without a FestaId.
        builder.HasIndex(e => new { e.FestaId, e.DeletedAt, e.LeilaoPrincipal, e.Releiloada, e.CreatedBy, e.CreatedAt });
        builder.HasIndex(e => new { e.DeletedAt, e.CreatedAt });
        builder.HasIndex(e => new { e.DeletedAt, e.CreatedBy, e.CreatedAt });
        builder.Property(e => e.Id).IsRequired();
        builder.Property(e => e.FestaId).IsRequired();
        builder.Property(e => e.PrendaSeparadaId).IsRequired();
        builder.Property(e => e.ArrematadorId).IsRequired();
        builder.Property(e => e.ValorArrematado).HasColumnType("decimal(10,2)").IsRequired();
        // LoteSufixo must be present and at most two characters long.
        builder.Property(e => e.LoteSufixo).IsRequired().HasMaxLength(2);
        builder.Property(e => e.Destino);
        builder.Property(e => e.Descricao);
        builder.Property(e => e.DoacaoPessoaId).HasDefaultValue(null);
        builder.Property(e => e.DoadoPorId).HasDefaultValue(null);
        // With a false default, EF Core leaves false out of the insert and lets the database
        // default apply, which gives the same value.
        builder.Property(e => e.Releiloada).HasDefaultValue(false);
        builder.Property(e => e.Sequencia).IsRequired();
        builder.Property(e => e.LeilaoPrincipal).HasDefaultValue(false);
        builder.Property(e => e.Data);
        builder.Property(f => f.CreatedBy).IsRequired();
        builder.Property(f => f.CreatedAt);
        builder.Property(f => f.UpdatedAt);
        builder.Property(f => f.DeletedAt);
        builder.HasOne(e => e.Festa)
            .WithMany(f => f.Leiloes)
            .HasForeignKey(e => e.FestaId)
            .OnDelete(DeleteBehavior.Restrict);
        builder.HasOne(e => e.Prenda)
            .WithMany(p => p.FestaLeilaos)
            .HasForeignKey(e => e.PrendaSeparadaId)
            .OnDelete(DeleteBehavior.Restrict);
        builder.HasOne(e => e.Arrematador)
            .WithMany(p => p.Leiloes)
            .HasForeignKey(e => e.ArrematadorId)
            .OnDelete(DeleteBehavior.Restrict);
        // NoAction defines no delete action in the database for these optional links, so a
        // referenced person is not removed or nulled by the database.
        builder.HasOne(e => e.DoadoPara)
            .WithMany()
            .HasForeignKey(e => e.DoacaoPessoaId)
            .OnDelete(DeleteBehavior.NoAction);
        builder.HasOne(e => e.DoadoPor)
            .WithMany()
            .HasForeignKey(e => e.DoadoPorId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
