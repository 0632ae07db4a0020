<%@ Application Codebehind="Global.asax.cs" Inherits="torneTo.Web.Services.Global" Language="C#" %>
