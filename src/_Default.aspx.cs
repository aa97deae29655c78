/*
 * Page code-behind whose load handler does nothing, so only markup renders.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace LicenseManage
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
