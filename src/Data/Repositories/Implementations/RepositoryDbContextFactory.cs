using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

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

    /// <summary>
    /// True when the query's last step orders it, as a caller's filter may do before paging.
    /// </summary>
    protected static bool EstaOrdenada(IQueryable query) =>
        query.Expression is MethodCallExpression { Method.Name: "OrderBy" or "OrderByDescending" or "ThenBy" or "ThenByDescending" };
}
