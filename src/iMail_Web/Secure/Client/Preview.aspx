<%@ Page Language="C#" Inherits="Priveren.Web.Client.Preview" %>
<%@ Register TagPrefix="uc" TagName="PreviewMsg" Src="PreviewMsg.ascx" %>
<html>
<head runat="server"><title></title><link rel="stylesheet" href="client.css"></head>
<body>
<form id="Form1" runat="server">
  <uc:PreviewMsg id="ucPreviewMsg" runat="server" />
</form>
</body>
</html>
