using Microsoft.EntityFrameworkCore;

namespace PrinoZo.Data.Repositories.Implementations;

/// <summary>
/// Base for repositories that open a short-lived context per operation through the injected factory
/// instead of holding one context.
/// </summary>
public abstract class RepositoryDbContextFactory
{
    protected readonly IDbContextFactory<AppDbContext> DbContextFactory;

    protected RepositoryDbContextFactory(IDbContextFactory<AppDbContext> dbContextFactory)
    {
        DbContextFactory = dbContextFactory;
    }
}
