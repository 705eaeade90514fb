<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.rmCfg" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html><head><title>Delete report</title></head><body><form id="form1" runat="server"></form></body></html>
