<%@ Application Codebehind="Global.asax.cs" Inherits="SolriVex.Service.WebApiApplication" Language="C#" %>
