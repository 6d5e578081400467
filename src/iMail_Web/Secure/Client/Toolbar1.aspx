<%@ Page Language="C#" Inherits="Priveren.Web.Client.Toolbar1" %>
<%@ Register TagPrefix="uc" TagName="Toolbar" Src="Toolbar.ascx" %>
<html>
<head runat="server"><title></title><link rel="stylesheet" href="client.css"></head>
<body>
<form id="Form1" runat="server">
  <uc:Toolbar id="ucToolbar" runat="server" />
</form>
</body>
</html>
