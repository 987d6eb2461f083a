/*
 * Holds an empty controller class and a project-start input model whose two text fields carry
 * German display labels.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class TestModels : Controller
    {
    }

    //Model für die Eingabe im TESTKontroller
    public class ProjectStartModel
    {
        [DataType(DataType.Text)]
        [Display(Name = "Projektname")]
        public string Projektname { get; set; }

        [DataType(DataType.Text)]
        [Display(Name = "Typename")]
        public string Typename { get; set; }
    }
}
