/*
 * Stores sender addresses in the Users set of an ObjectContext, refusing a new address once
 * maxUsers rows exist, and disposes that context with the repository.
 */
using System;
using System.Linq;
using NortaNex.Data;

namespace UserData
{
    public class UserRepository : IDisposable
    {
        private readonly evlemexserverEntitiesConn context = new evlemexserverEntitiesConn();

        public bool RegisterEmail(int maxUsers, string email)
        {
            // A known address returns true before the count check, so existing users stay served
            // when the limit is full.
            if (context.Users.Any(u => u.emailaddress == email))
                return true;
            if (context.Users.Count() >= maxUsers)
                return false;
            context.AddToUsers(new Users { emailaddress = email });
            context.SaveChanges();
            return true;
        }

        public void Dispose()
        {
            context.Dispose();
        }
    }
}
