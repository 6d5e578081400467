// The message list's script: selecting rows, the advanced search form, opening the compose page, the message actions that the
// page's CallActionPage posts to MsgListAction.aspx and their callbacks, the row menu, the Delete key
// and the auto refresh. The texts come from the page's script variables (sSelectBeforeDelete, ...).
var bKeyPressDisabled = false;

function ShowAdvancedSearch() {
  document.getElementById('hdnSearchStatus').value = 'block';
  document.getElementById('divSearch').style.display = 'block';
  for (var i = 1; i <= 3; i++) document.getElementById('divSimpleSearch' + i).style.display = 'none';
  document.getElementById('divSearchHeader').innerHTML = '<b>' + sAdvSearchText + '<\/b>';
  return false;
}

// A click selects the row (ctrl+click adds or removes it) and opens it in the preview.
function RowClick(e) {
  var row = e.target.closest('tr.GridRow');
  if (!row) return;
  SelectRow(row, e.ctrlKey);
  SetPreview(row.getAttribute('data-key'));
}

function SelectRow(row, add) {
  if (!add) document.querySelectorAll('#grdMsgList tr.Selected').forEach(function (r) { r.classList.remove('Selected'); });
  row.classList.toggle('Selected', !add || !row.classList.contains('Selected'));
}

function SelectedIds() {
  return Array.prototype.map.call(document.querySelectorAll('#grdMsgList tr.Selected'), function (r) { return r.getAttribute('data-key'); }).join(',');
}

function SetPreview(seqnum) {
  if (bPreviewPaneExists && parent.frames['preview']) parent.frames['preview'].location = 'Preview.aspx?seqnum=' + seqnum;
}

function ReloadList() {
  location.href = 'MsgList.aspx';
}

function showHideMoveDiv() {
  var div = document.getElementById('divMove');
  div.style.display = div.style.display == 'none' ? 'block' : 'none';
  return false;
}

// Runs the action on the selected messages, after the question where there is one.
function ActOnSelected(sAction, sSelectFirst, sQuestion) {
  var ids = SelectedIds();
  if (!ids) alert(sSelectFirst);
  else if (!sQuestion || confirm(sQuestion)) CallActionPage(sAction, ids, sCurrentFolder);
  return false;
}

function MoveMsgClick() { return ActOnSelected('moveselected', sSelectBeforeMove); }
function CopyMsgClick() { return ActOnSelected('copyselected', sSelectBeforeCopy); }
function DeleteClick() { return ActOnSelected('deleteselected', sSelectBeforeDelete, sConfirmBeforeDelete == 'true' && sDeleteConfirmation); }

// Opens the compose page, for an action on the first selected message where there is one; in Drafts, Compose edits the selected draft.
function OpenCompose(sAction, sSelectFirst) {
  var ids = SelectedIds();
  if (sAction && !ids) {
    alert(sSelectFirst);
    return false;
  }
  var url = 'Compose.aspx' + (sAction ? '?action=' + sAction + '&seqnum=' + ids.split(',')[0] : '');
  if (bComposeInNewWindow) window.open(url);
  else location.href = url;
  return false;
}

function ComposeClick() { return sCurrentFolder.toLowerCase() == 'drafts' ? OpenCompose('draft', sDraftSelectBeforeEdit) : OpenCompose(''); }
function ReplyClick() { return OpenCompose('reply', sMustSelectBeforeReply); }
function ReplyAllClick() { return OpenCompose('replyall', sMustSelectBeforeReplyAll); }
function ForwardClick() { return OpenCompose('forward', sMustSelectBeforeForward); }

function EmptyFolder() {
  if (confirm(sMsgWarnDeleteAllPerm)) CallActionPage('deleteall', '', sCurrentFolder);
  return false;
}

function CheckMail() {
  CallActionPage('clearmessages', '', sCurrentFolder);
  return false;
}

function UpdateUnreadCounts() { CallActionPage('getmessagecounts', '', sCurrentFolder); }
function DisableKeyPressAction() { bKeyPressDisabled = true; }
function EnableKeyPressAction() { bKeyPressDisabled = false; }
function SearchResultsReturn() { SetPreview('nothing'); }

// The callbacks of CallActionPage.
function MoveSelectedMessages() { alert(sMessagesHaveBeenMoved); SetPreview('nothing'); ReloadList(); }
function CopySelectedMessages() { alert(sMessagesHaveBeenCopied); ReloadList(); }
function DeleteSelectedMessages() { SetPreview('nothing'); ReloadList(); }
function DeleteAllMessages() { SetPreview('nothing'); ReloadList(); }
function MarkedUnread() { ReloadList(); }
function MessagesCleared() { ReloadList(); }

// The answer is "total,unread" of the folder in the store.
function SetMessageCounts(transport) {
  if (transport.responseText != document.getElementById('hdnTotalCount').value + ',' + document.getElementById('hdnUnreadCount').value) ReloadList();
}

// A right-click on a row offers to mark it unread or delete it.
function ShowRowMenu(e) {
  var row = e.target.closest('tr.GridRow');
  if (!row) return;
  e.preventDefault();
  HideRowMenu();
  var menu = document.createElement('div'), key = row.getAttribute('data-key');
  menu.id = 'divRowMenu';
  menu.className = 'RowMenu';
  menu.style.left = e.pageX + 'px';
  menu.style.top = e.pageY + 'px';
  [[sMarkUnread, function () { CallActionPage('markunread', key, sCurrentFolder); }],
   [sDeleteMsg, function () { SelectRow(row, false); DeleteClick(); }]].forEach(function (item) {
    var link = document.createElement('a');
    link.href = '#';
    link.textContent = item[0];
    link.onclick = function () { HideRowMenu(); item[1](); return false; };
    menu.appendChild(link);
  });
  document.body.appendChild(menu);
}

function HideRowMenu() {
  var menu = document.getElementById('divRowMenu');
  if (menu) menu.parentNode.removeChild(menu);
}

document.addEventListener('click', HideRowMenu);
document.addEventListener('keydown', function (e) {
  if (e.key == 'Delete' && !bKeyPressDisabled && document.getElementById('hdnKeyPressAction').value != 'yes') DeleteClick();
});
AutoRefresh();
