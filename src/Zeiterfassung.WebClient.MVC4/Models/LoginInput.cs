/*
 * Plain input pair of a user name and a password.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class LoginInput
    {
        public string username { get; set; }
        public string passwd { get; set; }
    }
}
