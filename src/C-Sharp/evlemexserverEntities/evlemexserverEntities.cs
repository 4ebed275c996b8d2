/*
 * Maps a Users entity set, with a long key and an optional email address, onto an Entity Framework
 * ObjectContext so other code can query it and add rows through change tracking. The context
 * builds its query once and reuses it. Each property setter reports the change around the
 * assignment, so the tracker records the new value.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NortaNex.Data
{
    #region Contexts
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public partial class evlemexserverEntitiesConn : ObjectContext
    {
        /// <summary>
        /// Cached query over the Users set; it stays null until the Users getter first runs.
        /// </summary>
        private ObjectQuery<Users> _Users;
        public ObjectQuery<Users> Users
        {
            get
            {
                if ((_Users == null))
                {
                    // Built on first access with no parameters; every later read returns this same
                    // ObjectQuery instance.
                    _Users = CreateQuery<Users>("[Users]", new ObjectParameter[]{});
                }
                return _Users;
            }
        }
    
        public void AddToUsers(Users users) {
            // Attaches the object to the context under the Users set name; it reaches the store
            // only when the context saves its changes.
            base.AddObject("Users", users);
        }
    }
    #endregion
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="evlemexserverModel", Name="Users")]
    public class Users : EntityObject
    {
        private long _id;
        private string _emailaddress;

        /// <summary>
        /// Factory method for Users.
        /// </summary>
        public static Users CreateUsers(long id) {
            // Only the key is set; emailaddress stays null, which its setter accepts because it
            // passes true for nullability.
            Users users = new Users();
            users.id = id;
            return users;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMemberAttribute()]
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        public long id
        {
            get
            {
                return _id;
            }
            set
            {
                // The changing/changed pair brackets the assignment so the change tracker sees
                // both the old and the new key value.
                this.ReportPropertyChanging("id");
                _id = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("id");
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMemberAttribute()]
        [EdmScalarProperty()]
        public string emailaddress
        {
            get
            {
                return _emailaddress;
            }
            set
            {
                this.ReportPropertyChanging("emailaddress");
                // Passing true lets a null email through; with false, SetValidValue would reject
                // null.
                _emailaddress = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("emailaddress");
            }
        }    
    }

    #endregion
    
}
