<%@ Page Language="C#" AutoEventWireup="true" Inherits="WaCloudWhitelist.TagInfo" %>
<% if (TagType != null && TagType.Contains("Device_")) { %>
<table>
    <tr><th>Device</th><th>Type</th><th>Description</th><th>Port</th></tr>
    <% foreach (var d in DevData) { %>
    <tr><td><a href="#" data-deviceid="<%= d.DeviceID %>" data-comportid="<%= d.ComportID %>" data-devicename="<%: d.DeviceName %>" data-comportnbr="<%= d.ComportNbr %>" data-deviceuid="<%: d.DeviceUID %>"><%: d.DeviceName %></a></td>
        <td><%: d.DeviceType %></td><td><%: d.Description %></td><td><%= d.ComportNbr %></td></tr>
    <% } %>
</table>
<p><%= CountResult %> devices</p>
<% } else if (!string.IsNullOrEmpty(TagType)) { %>
<table>
    <tr><th>Cloud</th><th>Tag</th><th>Description</th><th>Device</th><th>Port</th><th>Type</th><th>Deadband</th><th>Cloud log</th><th>Array size</th><th>Scan type</th></tr>
    <% foreach (var t in TagData) { %>
    <tr data-name="<%: t.Name %>" data-table="<%= t.Type %>" data-typewa="<%: t.TypeWA %>" data-device="<%= t.DeviceIdbw %>" data-comport="<%= t.ComportIdbw %>" data-devname="<%: t.DeviceName %>" data-comnbr="<%= t.ComportNbr %>">
        <td><input type="checkbox" class="upload" <%= t.BeUploadCloud ? "checked" : "" %> /></td>
        <td><%: t.Name %></td><td><%: t.Description %></td><td><%: t.DeviceName %></td><td><%= t.ComportNbr %></td><td><%: t.TypeWA %></td>
        <td><input type="text" class="deadband" size="6" value="<%= t.Deadband %>" /></td>
        <td><input type="checkbox" class="cloudlog" <%= t.CloudDataLog ? "checked" : "" %> /></td>
        <td><input type="text" class="arraysize" size="4" value="<%= t.ArraySize %>" /></td>
        <td><select class="scantype"><% foreach (var s in ScanTypes) { %><option<%= s == t.ScanType.ToString() ? " selected" : "" %>><%= s %></option><% } %></select></td>
    </tr>
    <% } %>
</table>
<p><%= CountResult %> tags, page <%= CurPage %> of <%= TotalPages %>:
    <% for (int i = DispStart; i <= DispEnd && i > 0; i++) { %><a href="#" data-page="<%= i %>"><%= i %></a> <% } %></p>
<% } %>
