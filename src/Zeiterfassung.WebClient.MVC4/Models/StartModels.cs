/*
 * View models for the start page: comment entry, project start, and type-only and customer-only
 * inputs, all labelled in German through Display.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    /// <summary>
    /// Derives from Controller but declares no actions.
    /// </summary>
    public class StartModels : Controller
    {
    }

    //Models zu Kommentar
    public class CommentModel
    {
        [DataType(DataType.MultilineText)]
        [Display(Name = "Kommentar")]
        public string Comment { get; set; }

        /// <summary>
        /// GroupName only groups the field for display; the kind of comment stays free text.
        /// </summary>
        [DataType(DataType.Text)]
        [Display(GroupName = "KommentarArt")]
        public string CommentArt { get; set; }
    }

    //Models für Projektstart
    public class StartProject
    {
        [DataType(DataType.Text)]
        [Display(Name = "Kundenname")]
        public string KundenName { get; set; }

        /// <summary>
        /// Rendered as a hidden input, so the ID posts back with the form without being shown; the
        /// project and type IDs work the same way.
        /// </summary>
        [HiddenInput(DisplayValue = false)]
        public int KundenID { get; set; }

        [DataType(DataType.Text)]
        [Display(Name = "Projektname")]
        public string ProjectName { get; set; }

        [HiddenInput(DisplayValue = false)]
        public int ProjectID { get; set; }

        [DataType(DataType.Text)]
        [Display(Name = "Typename")]
        public string TypeName { get; set; }

        [HiddenInput(DisplayValue = false)]
        public int TypeID { get; set; }

        [DataType(DataType.Text)]
        [Display(Name = "Kommentar")]
        public string Comment_Temp { get; set; }
    }
    public class StartType
    {
        
        [DataType(DataType.Text)]
        [Display(Name = "Typename")]
        public string TypeName { get; set; }
        
    }
    public class StartUserProject
    {
        [DataType(DataType.Text)]
        [Display(Name = "Kundenname")]
        public string KundenName { get; set; }

    }
}
