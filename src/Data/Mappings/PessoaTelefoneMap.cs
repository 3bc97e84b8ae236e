/*
 * Maps PessoaTelefone onto PESSOAS_TELEFONES, capping Telefone at 20 characters and Descricao at
 * 100.
 */
using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class PessoaTelefoneMap : IEntityTypeConfiguration<PessoaTelefone>
{
    public void Configure(EntityTypeBuilder<PessoaTelefone> builder)
    {
        builder.ToTable("PESSOAS_TELEFONES");
        // Naming the columns explicitly fixes them, so renaming a property leaves its column name
        // unchanged.
        builder.Property(t => t.Telefone).HasColumnName("Telefone").HasMaxLength(20);
        builder.Property(t => t.Descricao).HasColumnName("Descricao").HasMaxLength(100);
    }
}
