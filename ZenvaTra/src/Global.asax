<%@ Application Language="C#" Inherits="ZenvaTra.Global" %>
