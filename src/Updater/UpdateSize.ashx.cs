/*
 * Reports the total byte size of the files in the site's /AutoUpdater/ folder as a one-element XML
 * document, so a client can learn how large the update download is.
 */
using System.Web;

namespace LicenseManage.Updater
{
    /// <summary>
    /// UpdateSize 的摘要说明
    /// </summary>
    public class UpdateSize : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string dirPath = context.Server.MapPath("/AutoUpdater/");
            context.Response.ContentType = "text/xml";
            // An expiry of -1 keeps clients from caching a size that goes stale once the folder's
            // files change.
            context.Response.Expires = -1;
            context.Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            context.Response.Write("<UpdateSize Size=\"" + GetUpdateSize(dirPath) + "\" />");
            context.Response.End();

        }

        private static long GetUpdateSize(string dirPath)
        {
            // A missing folder reports size 0 instead of throwing.
            if (!System.IO.Directory.Exists(dirPath)) return 0L;
            long size = 0L;
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(dirPath);
            // GetFiles reads only the top level, so files in subfolders are not counted.
            foreach (System.IO.FileInfo file in dir.GetFiles())
            {
                // The AutoUpdater.xml file is left out of the total.
                if (file.Name == "AutoUpdater.xml") continue;

                size += file.Length;
            }
            return size;
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
