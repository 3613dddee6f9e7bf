using System;
using System.Configuration;
using System.Web;
using MySqlConnector;

namespace BusinessLogicLayer
{
    public class GenericMethod
    {
        public enum WhichCall { MenuChk, PageAccess }

        // MenuChk: the page must be an entry of the menu; PageAccess: the signed-in user must hold a right on that entry.
        // Either failing refuses the request. With nobody signed in the page's own check signs off.
        public void PageInitializer(WhichCall whichCall, string[] parameter)
        {
            HttpContext context = HttpContext.Current;
            object userId = context.Session["userid"];
            if (userId == null)
            {
                return;
            }
            string sql = "SELECT COUNT(*) FROM tbl_Menu m LEFT JOIN tbl_UserRights r ON r.MenuID = m.MenuID AND r.UserID = @UserID WHERE m.MenuUrl = @Url";
            if (whichCall == WhichCall.PageAccess)
            {
                sql += " AND r.UserID IS NOT NULL";
            }
            using (MySqlConnection con = new MySqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue("@UserID", userId);
                cmd.Parameters.AddWithValue("@Url", context.Request.AppRelativeCurrentExecutionFilePath.Substring(2));
                con.Open();
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    context.Response.StatusCode = 403;
                    context.Response.End();
                }
            }
        }
    }
}
