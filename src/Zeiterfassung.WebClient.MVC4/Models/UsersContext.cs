/*
 * Entity Framework context whose profile table uses the "DefaultConnection" connection string.
 */
using System.Data.Entity;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class UsersContext : DbContext
    {
        public UsersContext()
            : base("DefaultConnection")
        {
        }

        public DbSet<UserProfile> UserProfiles { get; set; }
    }
}
