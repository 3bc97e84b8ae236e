/*
 * Gives EF Core design-time tools such as migrations an AppDbContext on SQL Server built from
 * fixed connection values; the args the tools pass are not used.
 */
using PrinoZo.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace PrinoZo.Factories;

public class AppDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();

        var servidor = "servidor.example\\INSTANCIA";
        var banco = "gerenciador_leiloes";
        var usuario = "sa";
        var senha = "<SENHA>";

        optionsBuilder.UseSqlServer($"Server={servidor};Database={banco};User Id={usuario};Password={senha};Trusted_Connection=True;TrustServerCertificate=True");

        return new AppDbContext(optionsBuilder.Options);
    }
}
