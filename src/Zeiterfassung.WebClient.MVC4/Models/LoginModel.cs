/*
 * Login form model; Required blocks empty names or passwords during model validation.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class LoginModel
    {
        [Required]
        [Display(Name = "Benutzername")]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Kennwort")]
        public string Password { get; set; }

        /// <summary>
        /// Optional checkbox, shown with a German label.
        /// </summary>
        [Display(Name = "Speichern?")]
        public bool RememberMe { get; set; }
    }
}
