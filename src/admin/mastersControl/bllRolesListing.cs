/*
 * Lists roles, reads one role, and deletes a role or toggles its status by id. The change methods
 * accept the id string only when long.TryParse succeeds, and then place that string in the SQL
 * text. Each method sets the caller's result struct to success first and turns a database
 * exception into success = false with its message.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace DORROVIA.WHS.BusinessLogicLayer.admin.mastersControl
{
    public class bllRolesListing
    {
        /// <summary>
        /// Lists all roles, inactive ones included, with the status as text: 'Active' for 1 and
        /// 'DeActive' for any other value. bllApplyRights.getAllRoles, by contrast, lists only
        /// roles with Status 1.
        /// </summary>
        public System.Data.DataSet getAllRoles(ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Name,Description,";
            strSql += "Status = CASE WHEN Status=1 THEN 'Active' ELSE 'DeActive'END";
            strSql += ",CreatedOn,ModifiedOn ";
            strSql += " FROM UserRoles";
            strSql += " ORDER BY Name";
            System.Data.DataSet dsRoles = new System.Data.DataSet();
            try
            {
                dsRoles = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsRoles;
        }

        /// <summary>
        /// Returns Status as its raw value, not the text form that getAllRoles shows.
        /// </summary>
        public System.Data.DataSet getRolesDetails(int Id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Name,Description,Status,CreatedOn,ModifiedOn ";
            strSql += " FROM UserRoles";
            strSql += " WHERE Id="+Id;
            System.Data.DataSet dsRoles = new System.Data.DataSet();
            try
            {
                dsRoles = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsRoles;
        }

        public void deleteRoles(string id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            long roleId;
            if (!long.TryParse(id, out roleId))
            {
                appResultSet.success = false;
                appResultSet.message = "Invalid role id.";
                return;
            }

            // This statement removes only the UserRoles row and does not touch UserRoleRights rows
            // or users that refer to the role.
            string strSql = "DELETE FROM UserRoles WHERE Id =" + id;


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
        public void activeDeactiveRoles(string id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            long roleId;
            if (!long.TryParse(id, out roleId))
            {
                appResultSet.success = false;
                appResultSet.message = "Invalid role id.";
                return;
            }

            // Flips Status between 0 and 1. Any other value, NULL included, becomes 0, so a role
            // with Status 2 goes to 0 on one call and to 1 on the next.
            string strSql = "UPDATE UserRoles SET Status = CASE WHEN Status=0 THEN 1 ELSE 0 END WHERE Id =" + id;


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
