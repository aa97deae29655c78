<%@ WebHandler Language="C#" CodeBehind="Verify.ashx.cs" Class="LicenseManage.License.Verify" %>
