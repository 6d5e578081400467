<%@ Page Language="C#" Inherits="Priveren.Web.Client.Compose" ValidateRequest="false" %>
<%@ Import Namespace="Priveren.Web.Resources" %>
<html>
<head runat="server"><title></title><link rel="stylesheet" href="client.css"></head>
<body>
<form id="Form1" runat="server">
  <span class="Header"><%= ResourceText.GetString("lnkCompose") %></span>
  <table class="Compose">
    <tr><td><%= ResourceText.GetString("lblToLabel") %></td><td><asp:TextBox id="txtTo" runat="server" /></td></tr>
    <tr><td><%= ResourceText.GetString("lblCcLabel") %></td><td><asp:TextBox id="txtCc" runat="server" /></td></tr>
    <tr><td><%= ResourceText.GetString("lblSubjectLabel") %></td><td><asp:TextBox id="txtSubject" runat="server" /></td></tr>
    <tr><td><%= ResourceText.GetString("lblAttachments") %></td><td><asp:Label id="lblAttachments" runat="server" /></td></tr>
    <tr><td></td><td><asp:TextBox id="txtBody" TextMode="MultiLine" Rows="20" runat="server" /></td></tr>
  </table>
  <asp:Button id="btnSend" OnClick="btnSend_Click" runat="server" />
  <asp:Button id="btnSaveDraft" OnClick="btnSaveDraft_Click" runat="server" />
  <input type="button" value="<%= ResourceText.GetString("lnkCancel") %>" onclick="location = 'MsgList.aspx'">
  <asp:Label id="lblMessage" CssClass="ContactAddErrorMsg" runat="server" />
</form>
</body>
</html>
