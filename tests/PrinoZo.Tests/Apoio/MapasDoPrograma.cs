using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using PrinoZo.Data;

namespace PrinoZo.Tests.Apoio;

/// <summary>
/// Builds the model as AppDbContext.OnModelCreating does, from the maps in PrinoZo.Data.Mappings,
/// for any provider (`.ReplaceService&lt;IModelCustomizer, MapasDoPrograma&gt;()`).
/// ApplyConfigurationsFromAssembly itself reads every constructor of the program's types, and
/// those of the windows name WPF types, which do not load here. SQLite also rejects SQL Server
/// store types such as varbinary(max): on SQLite, and only there, they are left to the provider.
/// </summary>
public sealed class MapasDoPrograma(ModelCustomizerDependencies dependencies) : ModelCustomizer(dependencies)
{
    public override void Customize(ModelBuilder modelBuilder, DbContext context)
    {
        var aplicar = typeof(ModelBuilder).GetMethods()
            .Single(m => m.Name == nameof(ModelBuilder.ApplyConfiguration)
                && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IEntityTypeConfiguration<>));
        // The map names are read from the metadata, so no other type of the program is loaded.
        var programa = typeof(AppDbContext).Assembly;
        using var arquivo = File.OpenRead(programa.Location);
        using var pe = new System.Reflection.PortableExecutable.PEReader(arquivo);
        var metadados = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
        var mapas = metadados.TypeDefinitions
            .Select(metadados.GetTypeDefinition)
            .Where(t => metadados.GetString(t.Namespace) == "PrinoZo.Data.Mappings")
            .Select(t => programa.GetType("PrinoZo.Data.Mappings." + metadados.GetString(t.Name))!)
            .Where(t => !t.IsAbstract);
        foreach (var mapa in mapas)
        {
            foreach (var configuracao in mapa.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntityTypeConfiguration<>)))
                aplicar.MakeGenericMethod(configuracao.GenericTypeArguments[0]).Invoke(modelBuilder, [Activator.CreateInstance(mapa)]);
        }

        if (!context.Database.IsSqlite())
            return;
        foreach (var propriedade in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties()))
        {
            if (propriedade.GetColumnType()?.Contains("(max)", StringComparison.OrdinalIgnoreCase) == true)
                propriedade.SetColumnType(null);
        }
    }
}
