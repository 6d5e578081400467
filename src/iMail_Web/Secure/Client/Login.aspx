<%@ Page Language="C#" Inherits="Priveren.Web.Client.Login" %>
<%@ Import Namespace="Priveren.Web.Resources" %>
<html>
<head runat="server"><title></title><link rel="stylesheet" href="client.css"></head>
<body>
<form id="Form1" runat="server">
  <table class="Login">
    <tr><td><%= ResourceText.GetString("LoginUser") %></td><td><asp:TextBox id="txtUser" runat="server" /></td></tr>
    <tr><td><%= ResourceText.GetString("LoginPassword") %></td><td><asp:TextBox id="txtPassword" TextMode="Password" runat="server" /></td></tr>
    <tr><td></td><td><asp:Button id="btnLogin" OnClick="btnLogin_Click" runat="server" /></td></tr>
  </table>
  <asp:Label id="lblMessage" CssClass="ContactAddErrorMsg" runat="server" />
</form>
</body>
</html>
