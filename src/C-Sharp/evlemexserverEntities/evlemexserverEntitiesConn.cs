/*
 * Declares the Entity Framework ObjectContext that opens the configuration connection string named
 * evlemexserverEntitiesConn, with that same name as its default container.
 */
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;

[assembly: EdmSchema]

namespace NortaNex.Data
{
    public partial class evlemexserverEntitiesConn : ObjectContext
    {
        public evlemexserverEntitiesConn() : base("name=evlemexserverEntitiesConn", "evlemexserverEntitiesConn")
        {
        }
    }
}
