<%@ Page Language="C#" %>
<html><body>You have signed out. <a href="Default.aspx">Sign in again</a></body></html>
