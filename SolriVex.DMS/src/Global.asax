<%@ Application Codebehind="Global.asax.cs" Inherits="SolriVex.DMS.WebApiApplication" Language="C#" %>
