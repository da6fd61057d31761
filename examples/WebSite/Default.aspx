<%@ Page Language="C#" Inherits="Alvitia.Web.UI.PrivatePage" %>
