// Stand-in for SQL Server: the store functions of SQL Server that the program's queries call
// (SqlFunctions.DateDiff maps to SqlServer.DATEDIFF). EF translates such a call only when the store
// model holds the function; SQLite then runs it as the DATEDIFF of StandInFunctions.
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;

namespace SqlServerStandIn
{
    public class StandInStoreFunctions : IStoreModelConvention<EntityContainer>
    {
        public void Apply(EntityContainer item, DbModel model)
        {
            if (model.StoreModel.Functions.Any(f => f.NamespaceName == "SqlServer" && f.Name == "DATEDIFF"))
                return;
            var payload = new EdmFunctionPayload
            {
                IsBuiltIn = true,
                IsComposable = true,
                IsNiladic = false,
                IsAggregate = false,
                Schema = "dbo",
                ParameterTypeSemantics = ParameterTypeSemantics.AllowImplicitConversion,
                Parameters = new[]
                {
                    Parameter(model, "datepart", PrimitiveTypeKind.String),
                    Parameter(model, "startdate", PrimitiveTypeKind.DateTime),
                    Parameter(model, "enddate", PrimitiveTypeKind.DateTime)
                },
                ReturnParameters = new[]
                {
                    FunctionParameter.Create("ReturnValue", StoreType(model, PrimitiveTypeKind.Int32), ParameterMode.ReturnValue)
                }
            };
            model.StoreModel.AddItem(EdmFunction.Create("DATEDIFF", "SqlServer", DataSpace.SSpace, payload, null));
        }

        private static FunctionParameter Parameter(DbModel model, string name, PrimitiveTypeKind kind)
        {
            return FunctionParameter.Create(name, StoreType(model, kind), ParameterMode.In);
        }

        private static EdmType StoreType(DbModel model, PrimitiveTypeKind kind)
        {
            return model.ProviderManifest.GetStoreType(TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(kind))).EdmType;
        }
    }
}
