using PrinoZo.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoZo.Data.Mappings;

public class PessoaEnderecoMap : IEntityTypeConfiguration<PessoaEndereco>
{
    public void Configure(EntityTypeBuilder<PessoaEndereco> builder)
    {
        builder.ToTable("PESSOAS_ENDERECOS");
        builder.Property(e => e.Nome).HasMaxLength(100);
        builder.Property(e => e.Endereco).HasMaxLength(255);
        builder.Property(e => e.Cidade).HasMaxLength(100);
        // Deliveries keep their address as text (EntregaGado.Endereco), not a link to this table.
        builder.Ignore(e => e.EntregasGado);
    }
}
