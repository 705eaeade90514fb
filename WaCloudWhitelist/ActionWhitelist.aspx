<%@ Page Language="C#" AutoEventWireup="true" Inherits="WaCloudWhitelist.ActionWhitelist" %>
<% if (AddTags != null) { %>sent to the cloud: <%: string.Join(",", AddTags) %>; not sent: <%: string.Join(",", DisTags) %><% } %>
