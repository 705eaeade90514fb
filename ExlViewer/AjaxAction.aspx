<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.AjaxAction" %>
