<%@ Application Codebehind="Global.asax.cs" Inherits="torneTo.Web.UI.MvcApplication" Language="C#" %>
