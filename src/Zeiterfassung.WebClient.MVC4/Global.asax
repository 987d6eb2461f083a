<%@ Application Inherits="EPOnline.Zeiterfassung.WebClient.MvcApplication" Language="C#" %>
