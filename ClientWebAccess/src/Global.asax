<%@ Application Language="C#" Inherits="ClientWebAccess.Global" %>
