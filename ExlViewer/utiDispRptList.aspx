<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.utiDispRptList" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html>
<head><title>Reports</title></head>
<body>
<form id="form1" runat="server">
<h1>Reports of <span id="projName"><%: szProjName %></span> / <span id="nodeName"><%: szNodeName %></span> (<span id="recNum"><%= nRecNum %></span>)</h1>
<p><a href="Rptconfig.aspx?uti=1&amp;idbw=<%= pubicIdbw %>&amp;newreport=<%: newRpt %>&amp;update=<%: updateRpt %>&amp;delete=<%: deleteRpt %>">New report</a> | <a href="templateList.aspx?idbw=<%= pubicIdbw %>">Templates</a></p>
<table id="rptList" border="1">
<tr><th>Report</th><th>Template</th><th>Files</th><th></th></tr>
<% foreach (var cfg in lstRptCfg) { %>
<tr><td><%: cfg.szRptName %></td><td><%: cfg.szTemplateName %></td><td id="files_<%= cfg.nRptId %>"></td>
<td><a href="Default.aspx?uti=1&amp;mode=1&amp;idbw=<%= pubicIdbw %>&amp;rptName=<%: Server.UrlEncode(cfg.szRptName) %>">Generate</a>
 <a href="UpdateCfg.aspx?uti=1&amp;idbw=<%= pubicIdbw %>&amp;rptid=<%= cfg.nRptId %>">Edit</a>
 <a href="rmCfg.aspx?uti=1&amp;idbw=<%= pubicIdbw %>&amp;rptid=<%= cfg.nRptId %>">Delete</a></td></tr>
<% } %>
</table>
<p><%: CrossDayReportStr %></p>
<pre id="jsRptCfgObj"><%: jsRptCfgObj %></pre>
<pre id="jsExistRptFiles"><%: jsExistRptFiles %></pre>
</form>
<script>
var cfgs = <%= jsRptCfgObj %>, files = <%= jsExistRptFiles %>;
for (var i = 0; i < cfgs.length; i++) {
    var cell = document.getElementById("files_" + cfgs[i].nRptId);
    files[i].RptFiles.forEach(function (f) {
        if (!f) return;
        var a = document.createElement("a");
        a.href = "Default.aspx?idbw=<%= pubicIdbw %>&rptName=" + encodeURIComponent(files[i].RptName) + "&report=" + encodeURIComponent(f) + "&sheet=Sheet1&disp=1";
        a.textContent = f;
        cell.appendChild(a);
        cell.appendChild(document.createTextNode(" "));
    });
}
</script>
</body>
</html>
