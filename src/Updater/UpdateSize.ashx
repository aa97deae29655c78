<%@ WebHandler Language="C#" CodeBehind="UpdateSize.ashx.cs" Class="LicenseManage.Updater.UpdateSize" %>
