/*
 * Class with only an empty constructor; it holds no data.
 */
using System.Web;

namespace Zeiterfassung.WebClient.MVC4.Models
{
    public class ApiMVCModels
    {
        public ApiMVCModels()
        {
        }
    }
}
