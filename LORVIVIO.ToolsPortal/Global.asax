<%@ Application Codebehind="Global.asax.cs" Inherits="LORVIVIO.ToolsPortal.MvcApplication" Language="C#" %>
