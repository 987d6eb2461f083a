/*
 * Holds a user name property and a public preset text field.
 */
namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class UserName
    {
        public string username { get; set; }

        public string Test = "Der Text";
    }
}
