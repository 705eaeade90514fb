<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.rmTemplate" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html><head><title>Delete template</title></head><body><form id="form1" runat="server"></form></body></html>
