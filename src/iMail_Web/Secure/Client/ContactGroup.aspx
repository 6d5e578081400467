<%@ Page Language="C#" Inherits="Priveren.Web.Client.ContactGroup" ValidateRequest="false" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<%@ Register TagPrefix="priveren" Namespace="Priveren.Web.Common" Assembly="Priveren.Web.Client" %>
<html>
<head runat="server"><title></title><link rel="stylesheet" href="client.css"></head>
<body onload="RestoreGroup()">
<form id="Form1" runat="server">
  <input type="hidden" id="XMLContacts" runat="server" />
  <asp:Label id="lblHeader" CssClass="Header" runat="server" />
  <div class="Toolbar">
    <priveren:ImageLinkButton id="lnkSave" OnClick="lnkSave_Click" runat="server" />
    <priveren:ImageLinkButton id="lnkCancel" OnClick="lnkCancel_Click" runat="server" />
  </div>
  <p><asp:Label id="lblGroupName" runat="server" /> <asp:TextBox id="txtGroupName" runat="server" /></p>
  <table class="ContactGroup"><tr>
    <td valign="top">
      <asp:Label id="lblSelectContactFolder" runat="server" /> <asp:DropDownList id="lstFolder" runat="server" />
      <div onclick="MoveContact(event)">
        <ComponentArt:Grid id="contactsGrid" PageSize="0" runat="server"><Levels><ComponentArt:GridLevel><Columns>
          <ComponentArt:GridColumn DataField="ContactID" Visible="false" />
          <ComponentArt:GridColumn DataField="ImgType" Visible="false" />
          <ComponentArt:GridColumn DataField="DisplayName" />
          <ComponentArt:GridColumn DataField="EmailAddress" />
          <ComponentArt:GridColumn DataField="ContactType" Visible="false" />
          <ComponentArt:GridColumn DataField="FolderID" Visible="false" />
        </Columns></ComponentArt:GridLevel></Levels></ComponentArt:Grid>
      </div>
    </td>
    <td valign="top">
      <asp:Label id="lblGroupMembers" runat="server" /> <asp:HyperLink id="lnkNewAddress" NavigateUrl="#" runat="server" />
      <div onclick="MoveContact(event)">
        <ComponentArt:Grid id="groupGrid" PageSize="0" runat="server"><Levels><ComponentArt:GridLevel><Columns>
          <ComponentArt:GridColumn DataField="ContactID" Visible="false" />
          <ComponentArt:GridColumn DataField="ImgType" Visible="false" />
          <ComponentArt:GridColumn DataField="DisplayName" />
          <ComponentArt:GridColumn DataField="EmailAddress" />
          <ComponentArt:GridColumn DataField="ContactType" Visible="false" />
          <ComponentArt:GridColumn DataField="FolderID" Visible="false" />
        </Columns></ComponentArt:GridLevel></Levels></ComponentArt:Grid>
      </div>
    </td>
  </tr></table>
</form>
<script type="text/javascript">
// A click on a contact moves it into the group, a click on a member takes it out again.
function LocalString(key) {
  for (var i = 0; i < aLocalStrings.length; i++) if (aLocalStrings[i][0] == key) return aLocalStrings[i][1];
  return key;
}
function Cell(row, i) { return row.cells[i].innerHTML; }
function Members() { return document.querySelectorAll('#groupGrid tr.GridRow'); }
function InGroup(email) {
  var rows = Members();
  for (var i = 0; i < rows.length; i++) if (email != '' && Cell(rows[i], 3).toLowerCase() == email.toLowerCase()) return true;
  return false;
}
function AddMember(cells) {
  var row = document.createElement('tr');
  row.className = 'GridRow';
  for (var i = 0; i < 6; i++) {
    var cell = row.insertCell(-1);
    cell.innerHTML = cells[i];
    if (i != 2 && i != 3) cell.style.display = 'none';
  }
  document.querySelector('#groupGrid tbody').appendChild(row);
}
function MoveContact(e) {
  var row = e.target.closest('tr.GridRow');
  if (!row) return;
  if (row.closest('#contactsGrid')) {
    if (InGroup(Cell(row, 3))) { alert(LocalString('errEmailAddressExistsInGroup')); return; }
    document.querySelector('#groupGrid tbody').appendChild(row);
  } else if ('CG'.indexOf(Cell(row, 4)) != -1 && Cell(row, 5) == document.getElementById('lstFolder').value.replace('-1', '0')) {
    document.querySelector('#contactsGrid tbody').appendChild(row);
  } else {
    row.parentNode.removeChild(row);
  }
}
function Html(text) { var div = document.createElement('div'); div.textContent = text; return div.innerHTML; }
function Popup() {
  var name = prompt(sAddName, '');
  var email = name == null ? null : prompt(sAddEmail, '');
  if (email == null) return false;
  if (email.trim() == '') alert(LocalString('errAddressRequired'));
  else if (InGroup(Html(email.trim()))) alert(LocalString('errEmailAddressExistsInGroup'));
  else AddMember(['0', '', Html(name.trim()), Html(email.trim()), 'N', '0']);
  return false;
}
function GroupXML(name) {
  var id = new RegExp('[?&]id=(\\d+)').exec(location.search), rows = Members();
  var xml = '<groups><group id="' + (id ? id[1] : '0') + '" name="' + encodeURIComponent(name) + '">';
  for (var i = 0; i < rows.length; i++) {
    xml += '<contact><name>' + encodeURIComponent(Cell(rows[i], 2)) + '</name><email>' + encodeURIComponent(Cell(rows[i], 3))
      + '</email><contactId>' + Cell(rows[i], 0) + '</contactId><contactType>' + Cell(rows[i], 4) + '</contactType><folderId>' + Cell(rows[i], 5) + '</folderId></contact>';
  }
  return xml + '</group></groups>';
}
function BuildXML() {
  var name = document.getElementById('txtGroupName').value.trim();
  if (name == '') { alert(LocalString('errGroupNameRequired')); return false; }
  document.getElementById('XMLContacts').value = GroupXML(name);
  return true;
}
// The members chosen so far go along when another folder is shown, and come back after the postback.
function ReloadContactList() {
  document.getElementById('XMLContacts').value = GroupXML('');
  __doPostBack('lstFolder', '');
  return false;
}
function RestoreGroup() {
  var xml = document.getElementById('XMLContacts').value, rows = Members();
  if (xml == '') return;
  for (var i = 0; i < rows.length; i++) rows[i].parentNode.removeChild(rows[i]);
  var contacts = new DOMParser().parseFromString(xml, 'text/xml').getElementsByTagName('contact');
  for (var i = 0; i < contacts.length; i++) {
    var get = function (tag) { return decodeURIComponent(contacts[i].getElementsByTagName(tag)[0].textContent); };
    AddMember([get('contactId'), '', get('name'), get('email'), get('contactType'), get('folderId')]);
  }
}
</script>
</body>
</html>
