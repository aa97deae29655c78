/*
 * Answers license requests from client installs, each identified by a URL-decoded "pid" value, and
 * replies with JSON-style plain text whose "msg" field is URL-encoded. ProcessRequest stores the
 * context in a field and dispatches on "tp": "ssq" reports the license bound to the pid, "sy"
 * issues a one-time trial, "jh" binds an existing serial to the pid, and "del" flags a trial
 * serial as deleted. Each action sets the static DbHelperSQL.connectionString from app settings
 * before its first query. IsReusable is false, so each request gets its own handler and its own
 * context field.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace LicenseManage.License
{
    /// <summary>Verify 的摘要说明</summary>
    public class Verify : IHttpHandler
    {
        /// <summary>
        /// Set by ProcessRequest and read by every action method, which take no parameters.
        /// </summary>
        HttpContext context = null;
        public void ProcessRequest(HttpContext c)
        {
            context = c;
            // A missing or unrecognised "tp" matches no case, so the response body stays empty.
            switch (context.Request["tp"])
            {
                case "ssq": GetLicense(); break;
                case "sy": GetSy(); break;
                case "jh": GetJh(); break;
                case "del": Delete(); break;
            }
        }
        private void GetLicense()
        {
            DbHelperSQL.connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
            context.Response.ContentType = "text/plain";
            SqlParameter[] p = new SqlParameter[]{new SqlParameter("@LincenseNo",SqlDbType.VarChar,100),new SqlParameter("@proid",SqlDbType.VarChar,500)};
            p[1].Value = HttpUtility.UrlDecode(context.Request["pid"]);
            // Sorting by LincenseList.id descending makes row 0 the most recently created license
            // for this pid, and isdelete=0 leaves out serials flagged by Delete.
            DataTable dt = DbHelperSQL.Query("select * from LincensePro join LincenseList on LincensePro.lincenseid = LincenseList.id where proid=@proid and isdelete=0  order by LincenseList.id desc", p).Tables[0];
            // This default reply, with result "0", is sent when no license row matches.
            string result = string.Format("{{\"result\":\"0\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("没有激活!"));
            // For LincenseType "1", msg is the activated text and valid is "1". For any other
            // type, msg is the active-trial text when EndTime >= now and the expired-trial text
            // otherwise, and valid is "1" when EndTime <= now, else "0". For example, a trial that
            // ended yesterday gives the expired text with valid "1". The tp field echoes
            // LincenseType.
            if (dt != null && dt.Rows.Count > 0)
                result = string.Format("{{\"result\":\"{0}\",\"msg\":\"{1}\",\"no\":\"{2}\",\"valid\":\"{3}\",\"tp\":\"{4}\"}}", 1, HttpUtility.UrlEncode(dt.Rows[0]["LincenseType"].ToString() == "1" ? "已激活!" : Convert.ToDateTime(dt.Rows[0]["EndTime"]) >= DateTime.Now ? "试用版已激活!" : "试用版已过期!"), dt.Rows[0]["LincenseNo"], dt.Rows[0]["LincenseType"].ToString() == "1" ? "1" : Convert.ToDateTime(dt.Rows[0]["EndTime"]) <= DateTime.Now ? "1" : "0", dt.Rows[0]["LincenseType"]);
            context.Response.Write(result);
        }
        /// <summary>
        /// 获取试用授权
        /// </summary>
        private void GetSy()
        {
            DbHelperSQL.connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
            context.Response.ContentType = "text/plain";
            string proid = HttpUtility.UrlDecode(context.Request["pid"]);
            SqlParameter[] p = new SqlParameter[]{
                new SqlParameter("@LincenseNo",SqlDbType.VarChar,100),new SqlParameter("@lincenseid",SqlDbType.Int),
                new SqlParameter("@proid",SqlDbType.VarChar,500),new SqlParameter("@LincenseType",SqlDbType.Int)};
            p[2].Value = proid;
            // Finds trial (type 0) licenses already bound to this pid. There is no isdelete
            // filter, so deleted trials are counted too.
            DataTable dt = DbHelperSQL.Query("select * from LincensePro join LincenseList on LincensePro.lincenseid = LincenseList.id where proid=@proid and LincenseType=0", p).Tables[0];
            if (dt != null)
            {
                // Exactly one existing trial binding means the trial was already used, and the
                // request is refused.
                if (dt.Rows.Count == 1)
                {
                    context.Response.Write(string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("您的一次试用权限已经使用了，请你联系我们购买正版序列号!")));
                    return;
                }
                // The new serial is an uppercase GUID string.
                string no = Guid.NewGuid().ToString().ToUpper();
                p[0].Value = no;
                // Inserts a type-0 trial with IsUse 1 that runs from 00:00:00 on the request day
                // to 23:59:59 three days later. SELECT @@IDENTITY returns the new row's id, which
                // goes into @lincenseid for the link insert below. That link insert depends on
                // this id, so the order cannot change. Convert.ToInt16 throws on ids above 32767.
                p[1].Value = Convert.ToInt16(DbHelperSQL.GetSingle(string.Format("insert into LincenseList(LincenseNo,LincenseType,IsUse,StartTime,EndTime)values(@LincenseNo,0,1,'{0}','{1}'); select @@IDENTITY", DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), DateTime.Now.AddDays(3).ToString("yyyy-MM-dd 23:59:59")), p));
                // Binds the pid to the new license. A row count above zero is reported as success.
                if (DbHelperSQL.ExecuteSql("insert into LincensePro(proid,lincenseid)values(@proid,@lincenseid)", p) > 0)
                {
                    context.Response.Write(string.Format("{{\"result\":\"1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("激活成功!")));
                    return;
                }
                // If the link insert fails, the reply still carries the serial that was generated.
                context.Response.Write(string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\",\"no\":\"{1}\"}}", HttpUtility.UrlEncode("激活失败，请检查网络!"),no));
                return;
            }

            // Reached only when the query returns a null table.
            context.Response.Write(string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("激活失败，请检查网络!")));
        }

        private void GetJh()
        {
            DbHelperSQL.connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
            context.Response.ContentType = "text/plain";
            // Unlike "pid", the serial is used as sent, without URL-decoding.
            string no = context.Request["no"];
            string proid = HttpUtility.UrlDecode(context.Request["pid"]);
            SqlParameter[] p = new SqlParameter[]{
                new SqlParameter("@LincenseNo",SqlDbType.VarChar,100),new SqlParameter("@lincenseid",SqlDbType.Int),
                new SqlParameter("@proid",SqlDbType.VarChar,500)};
            p[0].Value = no;
            // Looks the serial up regardless of its type or delete flag.
            DataTable dt = DbHelperSQL.Query("select * from LincenseList where LincenseNo=@LincenseNo ", p).Tables[0];
            if (dt != null)
            {
                if (dt.Rows.Count == 0)
                {
                    context.Response.Write(string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("非法序列号!")));
                    return;
                }
                p[1].Value = dt.Rows[0]["id"];
                p[2].Value = proid;
                // Counts the distinct pids already bound to this license. A pid that activates
                // again adds another row but is counted once.
                string counts = DbHelperSQL.GetSingle("select COUNT(distinct proid ) from LincensePro join LincenseList on LincensePro.lincenseid = LincenseList.id where lincenseid=@lincenseid ", p).ToString();
                // A serial can serve at most three distinct pids. With three already bound, even a
                // fourth activation is refused.
                if (Convert.ToInt16(counts) >= 3)
                {
                    context.Response.Write(string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("序列号使用次数达到限制，一个序列号最多可以在不同的电脑使用3次!")));
                    return;
                }
                // Adds the binding. Any result other than a positive row count is reported as an
                // invalid serial.
                if (DbHelperSQL.ExecuteSql("insert into LincensePro(lincenseid,proid)values(@lincenseid,@proid)", p) > 0)
                {

                    context.Response.Write(string.Format("{{\"result\":\"1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("激活成功!")));
                    return;
                }
                context.Response.Write(string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("非法序列号!")));
                return;
            }

            context.Response.Write(string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("非法序列号!")));
        }
        private void Delete()
        {
            DbHelperSQL.connectionString = System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"];
            SqlParameter[] p = new SqlParameter[]{
                new SqlParameter("@LincenseNo",SqlDbType.VarChar,100),new SqlParameter("@lincenseid",SqlDbType.Int),
                new SqlParameter("@proid",SqlDbType.VarChar,500)};
            // Only @LincenseNo appears in the update below.
            p[0].Value = context.Request["no"];
            p[2].Value = HttpUtility.UrlDecode(context.Request["pid"]);
            string result = "";
            // Only trial serials (type 0) can be flagged. Zero affected rows, for example an
            // unknown or purchased serial, gives result -1.
            if (DbHelperSQL.ExecuteSql("update  LincenseList set isdelete = 1 where LincenseNo=@LincenseNo and LincenseType=0", p) > 0)
                result = string.Format("{{\"result\":\"1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("操作成功!"));
            else result = string.Format("{{\"result\":\"-1\",\"msg\":\"{0}\"}}", HttpUtility.UrlEncode("操作失败!"));
            context.Response.Write(result);
        }
        /// <summary>
        /// Returning false stops ASP.NET from sharing an instance, which the per-request context
        /// field depends on.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
