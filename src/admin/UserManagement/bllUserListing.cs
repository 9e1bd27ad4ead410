/*
 * Lists users and applies single-row changes to one user: delete, toggle Status, toggle Locked and
 * end the session. The change methods take the id as a string and reject it with "Invalid user
 * id." unless long.TryParse accepts it. Only then is that string put into the SQL text; the parsed
 * number itself is not used. Each method sets the caller's result struct to success first, and a
 * database exception becomes success = false with its message.
 */
using System;

namespace DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement
{
    public class bllUserListing
    {
       
        /// <summary>
        /// Name joins the first and last names with a space. Under SQL Server's default settings, a
        /// NULL in either part makes the whole Name NULL. Status is shown as text: 1 gives
        /// 'Active', and any other value, NULL included, gives 'DeActive'.
        /// </summary>
        public System.Data.DataSet getAllUsers(ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,(FirstName +' ' +  LastName) AS Name,LoginId,";
            strSql += "Status = CASE WHEN Status=1 THEN 'Active' ELSE 'DeActive'END";
            strSql += ",LoggedIn,Locked,LastLogin ";
            strSql += ",(SELECT Name From UserRoles WHERE Id=RoleId) As Role";
            strSql += ",CreatedOn,ModifiedOn ";
            strSql += " FROM [User]";
            strSql += " ORDER BY Name";
            System.Data.DataSet dsUsers = new System.Data.DataSet();
            try
            {
                dsUsers = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsUsers;
        }

        public void deleteUser(string id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            long userId;
            // TryParse also accepts surrounding spaces and a leading sign, so inputs such as " 12"
            // or "-3" pass and reach the SQL unchanged.
            if (!long.TryParse(id, out userId))
            {
                appResultSet.success = false;
                appResultSet.message = "Invalid user id.";
                return;
            }

            // An id that matches no row deletes nothing, and success stays true.
            string strSql = "DELETE FROM [User] WHERE Id =" + id;


            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            try
            {
                dbAccess.RunSQL(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
        public void activeDeactiveUser(string id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            long userId;
            if (!long.TryParse(id, out userId))
            {
                appResultSet.success = false;
                appResultSet.message = "Invalid user id.";
                return;
            }

            // Flips Status between 0 and 1. Any other value, NULL included, becomes 0, so a Status
            // of 5 goes to 0 on the first call and to 1 on the second.
            string strSql = "UPDATE [User] SET Status = CASE WHEN Status=0 THEN 1 ELSE 0 END WHERE Id =" + id;


            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            try
            {
                dbAccess.RunSQL(strSql);
              
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
        public void lockUnlockUser(string id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            long userId;
            if (!long.TryParse(id, out userId))
            {
                appResultSet.success = false;
                appResultSet.message = "Invalid user id.";
                return;
            }

            // Any value not equal to 'false', NULL included, becomes 'false'. So each call sets an
            // unlocked user to locked and any other user to unlocked.
            string strSql = "UPDATE [User] SET Locked = CASE WHEN Locked='false' THEN 'true' ELSE 'false' END WHERE Id =" + id;


            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            try
            {
                dbAccess.RunSQL(strSql);
              
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
        public void endUserSession(string id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            long userId;
            if (!long.TryParse(id, out userId))
            {
                appResultSet.success = false;
                appResultSet.message = "Invalid user id.";
                return;
            }

            // GETDATE() stamps LogoutTime with the database server's clock, not the web server's.
            string strSql = "UPDATE [User] SET LoggedIn = 'false',LogoutTime=GETDATE()  WHERE Id =" + id;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            try
            {
                dbAccess.RunSQL(strSql);
                
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
    }
}
