// Part of the SQL Server stand-in (SQL Server via SQLite, for this project): SQL Server's default
// collation compares text without regard to case, and a uniqueidentifier equals its text in either
// case. Giving every string and Guid column the NOCASE collation makes SQLite compare them the same way.

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Stubs.SqlServer;

internal sealed class CaseInsensitiveModelCustomizer : RelationalModelCustomizer
{
    private const string NoCase = "NOCASE";

    public CaseInsensitiveModelCustomizer(ModelCustomizerDependencies dependencies)
        : base(dependencies)
    {
    }

    public override void Customize(ModelBuilder modelBuilder, DbContext context)
    {
        base.Customize(modelBuilder, context);

        foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetDeclaredProperties()))
        {
            var storedType = property.GetValueConverter()?.ProviderClrType ?? property.GetProviderClrType() ?? property.ClrType;
            storedType = Nullable.GetUnderlyingType(storedType) ?? storedType;
            if ((storedType == typeof(string) || storedType == typeof(Guid)) && property.GetCollation() == null)
            {
                property.SetCollation(NoCase);
            }
        }
    }
}
