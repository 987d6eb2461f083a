/*
 * Holds one integer and one string as auto-properties.
 */
using System.Web;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class TestKlasse
    {
        public int testInt { get; set; }
        public string testString { get; set; }
    }
}
