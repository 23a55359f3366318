<%@ WebHandler Language="C#" Class="BringUpWebBench.Folio" %>
