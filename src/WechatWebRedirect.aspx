<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WechatWebRedirect.aspx.cs" Inherits="WechatTest.WechatWebRedirect" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>WechatWebRedirect</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
