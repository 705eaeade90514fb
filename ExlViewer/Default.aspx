<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer._Default" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Report</title></head>
<body>
<form id="form1" runat="server">
<p>Report: <span id="reportName"><%: reportNamePublic %></span></p>
<p>Folder: <span id="rptDir"><%: g_szRptDirShortPathPublic %></span></p>
<p>File: <span id="fileName"><%: g_szFileNamePublic %></span></p>
<% if (!String.IsNullOrEmpty(g_szFileNamePublic)) { %>
<p><a id="fileLink" href="<%: "/" + g_szRptDirShortPathPublic.Substring(g_szRptDirShortPathPublic.IndexOf('/') + 1) + g_szFileNamePublic %>">Open <%: g_szFileNamePublic %></a></p>
<p><button type="button" onclick="sendMail()">Mail this report</button> <span id="mailResult"></span></p>
<% } %>
<% if (!isDiableList) { %><p><a href="dispCfgList.aspx?idbw=<%: pubicIdbw %>">Reports</a></p><% } %>
</form>
<script>
function sendMail() {
    var r = new XMLHttpRequest();
    r.open("POST", "AjaxAction.aspx");
    r.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    r.onload = function () { document.getElementById("mailResult").textContent = r.responseText; };
    r.send("actionName=sendMail&idbw=<%: pubicIdbw %>&rptName=" + encodeURIComponent(<%= new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(reportNamePublic ?? "") %>)
        + "&rptDir=" + encodeURIComponent(<%= new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(g_szRptDirShortPathPublic ?? "") %>)
        + "&file=" + encodeURIComponent(<%= new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(g_szFileNamePublic ?? "") %>));
}
</script>
</body>
</html>
