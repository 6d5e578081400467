<%@ Control Language="C#" Inherits="Priveren.Web.Client.Toolbar" %>
<%@ Import Namespace="Priveren.Web.Resources" %>
<div class="Toolbar">
  <span class="LoggedInUser"><asp:Literal id="litLoggedInUser" runat="server" /></span>
  | <a href="MsgList.aspx" target="main"><%= ResourceText.GetString("MailboxLink") %></a>
  | <a href="Contacts.aspx" target="main"><%= ResourceText.GetString("Contacts") %></a>
  | <a href="logout.aspx" target="_top"><%= ResourceText.GetString("LogoutLink") %></a>
</div>
