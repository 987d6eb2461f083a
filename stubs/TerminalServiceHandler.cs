// Stand-in für den WCF-Host des Terminaldienstes (webHttpBinding mit JSON, wie WCFTerminalService.svc ihn unter IIS hat).
// Monos WCF kann WCFTerminalService nicht ausführen: in den Operationen ist HttpContext.Current null, und
// WebFaultException<T> fehlt. Dieser IHttpHandler mit Sitzung nimmt /TerminalService/WCFTerminalService.svc/{Operation}
// an, liest die Parameter nach Namen aus dem JSON-Body (oder der Query), ruft die Operation über IWCFTerminalService
// auf einem WCFTerminalService auf und schreibt das Ergebnis als JSON; eine WebFaultException<ErrorData> wird zu
// ihrem HTTP-Status mit den ErrorData als Body.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Web;
using System.Web;
using System.Web.SessionState;
using Evrolor.Zeiterfassung.Data.ServiceErrors;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Zeiterfassung.WCF;

namespace Zeiterfassung.WebClient.MVC4.TerminalService
{
    public class TerminalServiceHandler : IHttpHandler, IRequiresSessionState
    {
        private static readonly JsonSerializerSettings einstellungen = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            Converters = { new VersionConverter() }
        };

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            MethodInfo operation = typeof(IWCFTerminalService).GetMethod(context.Request.PathInfo.Trim('/'));
            if (operation == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            string text = new StreamReader(context.Request.InputStream).ReadToEnd();
            JObject body = string.IsNullOrWhiteSpace(text) ? new JObject() : JsonConvert.DeserializeObject<JObject>(text, einstellungen);
            object[] parameter = operation.GetParameters().Select(p => Parameter(p, body[p.Name] ?? Abfragewert(context, p.Name))).ToArray();

            context.Response.ContentType = "application/json; charset=utf-8";
            try
            {
                object ergebnis = operation.Invoke(new WCFTerminalService(), parameter);
                if (operation.ReturnType != typeof(void))
                    context.Response.Write(JsonConvert.SerializeObject(ergebnis, einstellungen));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is WebFaultException<ErrorData>)
            {
                WebFaultException<ErrorData> fault = (WebFaultException<ErrorData>)ex.InnerException;
                context.Response.StatusCode = (int)fault.StatusCode;
                context.Response.Write(JsonConvert.SerializeObject(fault.Detail, einstellungen));
            }
        }

        private static JToken Abfragewert(HttpContext context, string name)
        {
            string wert = context.Request.QueryString[name];
            return wert == null ? null : new JValue(wert);
        }

        private static object Parameter(ParameterInfo parameter, JToken wert)
        {
            if (wert != null && wert.Type != JTokenType.Null)
                return wert.ToObject(parameter.ParameterType);
            if (parameter.HasDefaultValue)
                return parameter.DefaultValue;
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }
    }
}
