<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="Error" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">An error occurred.</asp:Content>
