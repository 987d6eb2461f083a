// Stand-in für System.ServiceModel.Web.WebFaultException<T> aus .NET, das Monos System.ServiceModel.Web nicht hat:
// eine Fault-Exception mit Detail und dem HTTP-Status, den TerminalServiceHandler zurückgibt.
using System.Net;

namespace System.ServiceModel.Web
{
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
