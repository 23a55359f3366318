<%@ WebHandler Language="C#" Class="ZenvaTra.FormActions.Login" %>
