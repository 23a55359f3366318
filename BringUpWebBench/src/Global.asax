<%@ Application Language="C#" Inherits="BringUpWebBench.Global" %>
