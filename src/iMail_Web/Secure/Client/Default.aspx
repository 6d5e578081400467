<%@ Page Language="C#" %>
<html>
<head><title><%= Priveren.Web.Mail.AppSettings.GetSetting("BrandName", "iMail Web Client") %></title></head>
<frameset rows="36,*,45%">
  <frame name="toolbar" src="Toolbar1.aspx">
  <frame name="main" src="MsgList.aspx">
  <frame name="preview" src="Preview.aspx?seqnum=nothing">
</frameset>
</html>
