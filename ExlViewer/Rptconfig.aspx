<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.RptConfig" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>New report</title></head>
<body>
<form id="form1" runat="server" onsubmit="selectAllTags()">
<h1>New report</h1>
<p>Name <input type="text" name="rptName" /></p>
<p>Data source <select name="dataSrc" onchange="showTags(tagLists)"><option value="0">Data log</option><option value="1">ODBC</option><option value="2">Alarm</option><option value="3">Action log</option><option value="4">Event</option></select>
 ODBC data source <select name="selectDataSrc" id="selectDataSrc"><option value=""></option></select> (active: <span id="activeOdbc"><%: jsActiveOdbcDataSource %></span>)</p>
<p>Template <select name="selectTemplate" id="selectTemplate"></select></p>
<p>Time <select name="speTimeFmt"><option value="0">Start and end</option><option value="4">Daily</option><option value="5">Weekly</option><option value="6">Monthly</option><option value="7">Yearly</option><option value="8">Today</option><option value="9">This week</option><option value="10">This month</option><option value="11">This year</option><option value="12"><%: CrossDayReportStr %></option></select>
 start <input type="text" name="tStart" value="00:00:00" /> <input type="text" name="tStartHr" value="0" />
 end <input type="text" name="tEnd" value="23:59:59" /> <input type="text" name="tEndHr" value="23" /></p>
<p>Interval <input type="text" name="interval" value="1" /> Value type <select name="valueType"><option value="0">Raw</option><option value="1">Average</option><option value="2">Total</option></select>
 File type <input type="text" name="fileType" value="1" /> Last value <input type="text" name="lastType" value="0" />
 Decimals <input type="text" name="decimal" /> Offset <input type="text" name="multiTimeOffset" value="1" /></p>
<p>Attachment <select name="attachFormat"><option value="0">None</option><option value="1">Workbook</option><option value="2">PDF</option></select>
 Mail to <input type="text" name="emailto" /> CC <input type="text" name="ccto" />
 <%: SendMailSettingStr %> <select name="sendmailsetting"><option value="0">No</option><option value="1">Yes</option></select></p>
<p>Alarm symbol <input type="text" name="alarmSymbol" value="0" /> order <input type="text" name="alarmOrder" value="0" />
 level <input type="text" name="alarmLevelFilter" /> group <input type="text" name="alarmGroupFilter" /> user <input type="text" name="userNameFilter" />
 node <input type="text" name="nodeNameFilter" list="nodeNames" /><datalist id="nodeNames"></datalist> IP <input type="text" name="nodeIPFilter" /> tag <input type="text" name="tagNameFilter" list="anaChgLogTags" /><datalist id="anaChgLogTags"></datalist>
 event <input type="text" name="eventList" list="eventNames" /><datalist id="eventNames"></datalist></p>
<table><tr>
<td><asp:ListBox ID="tagsLeftList" runat="server" SelectionMode="Multiple" Rows="10" /></td>
<td><button type="button" onclick="moveTags('tagsLeftList', 'tagsRightList')">&gt;</button><br /><button type="button" onclick="moveTags('tagsRightList', 'tagsLeftList')">&lt;</button></td>
<%-- Mono's ListBox fails on a postback to a list without items: the empty item keeps it from that, and the script removes it in the browser. --%>
<td><asp:ListBox ID="tagsRightList" runat="server" SelectionMode="Multiple" Rows="10"><asp:ListItem Value="" Text="" /></asp:ListBox></td>
</tr></table>
<asp:HiddenField ID="buttonParameter" runat="server" />
<asp:Button ID="cfgSubmit" runat="server" Text="Save" OnClick="cfgSubmit_Click" />
<pre id="jsAllTemplates"><%: jsAllTemplates %></pre>
<pre id="jsAllOdbcDataSource"><%: jsAllOdbcDataSource %></pre>
<p>isFullSupport <%= isFullSupport %></p>
</form>
<script src="cfgForm.js"></script>
<script>
var tagLists = { 0: <%= jsDatalogTagList %>, 2: <%= jsAlarmTagList %> };
offer("anaChgLogTags", <%= jsAnaChgLogTagList %>);
pageMethod("getNodeList", function (d) { offer("nodeNames", d); });
pageMethod("getEventList", function (d) { offer("eventNames", d); });
pageMethod("checkSecondRadio", function (d) { if (d) document.forms[0].fileType.value = d; });
function fill(id, items, text, value) {
    var s = document.getElementById(id);
    items.forEach(function (t) { s.add(new Option(text(t), value(t))); });
}
fill("selectTemplate", <%= jsAllTemplates %>, function (t) { return t.name; }, function (t) { return t.name; });
fill("selectDataSrc", <%= jsAllOdbcDataSource %>, function (d) { return d.dataSrcName; }, function (d) { return d.dataSrcName + "/" + d.dataSrcId; });
(function (r) { for (var i = r.options.length - 1; i >= 0; i--) if (!r.options[i].value) r.remove(i); })(document.getElementById("tagsRightList"));
function moveTags(from, to) {
    var f = document.getElementById(from), t = document.getElementById(to);
    for (var i = f.options.length - 1; i >= 0; i--) if (f.options[i].selected) t.add(f.options[i]);
}
function selectAllTags() {
    var r = document.getElementById("tagsRightList");
    for (var i = 0; i < r.options.length; i++) r.options[i].selected = true;
}
</script>
</body>
</html>
