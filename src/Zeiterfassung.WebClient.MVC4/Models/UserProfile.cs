/*
 * Entity for stored user profiles, keyed by the integer UserId.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class UserProfile
    {
        [Key]
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}
