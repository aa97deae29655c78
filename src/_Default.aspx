<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.aspx.cs" Inherits="LicenseManage._Default" %>
<!DOCTYPE html>
<html>
<head>
    <title>LicenseManage</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
