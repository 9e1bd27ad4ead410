/*
 * Reads the list of user roles and saves one role, both through stored procedures. Each method
 * first marks the caller's AppResultSet as successful, then sets success to false and copies the
 * exception message if the database call throws. Callers must check that flag, because the methods
 * do not throw.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using static DORROVIA.WHS.BusinessLogicLayer.Common;

namespace DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement
{
    public class bllCreateRole
    {
        /// <summary>
        /// Carries one role to saveRole. Each field fills one parameter of InsUpdUserRole. Id and
        /// UserID are int here but are sent as BigInt parameters.
        /// </summary>
        public struct structRole
        { 
            public int Id;
            public int CallType;
            public string Name;
            public string Description;
            public int UserID;
        }

        /// <summary>
        /// Asks the shared CommonSelection procedure for all rows of the UserRoles table, naming
        /// the table by string. If the call throws, the empty DataTable created before the try is
        /// returned, so the caller gets zero rows rather than null.
        /// </summary>
        public DataTable getAllRoles(ref AppResultSet appResultSet)
        {
            appResultSet.success = true;
            SqlParameter[] objMyParams = new SqlParameter[1];

            objMyParams[0] = new SqlParameter("@TblName", "UserRoles");
            DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
            DataTable RolesDt = new DataTable();

            try
            {
                RolesDt = objDBAccess.RunSPReturnDataTable("CommonSelection", objMyParams);
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return RolesDt;
        }

        public void saveRole(structRole structRole,  ref AppResultSet appResultSet)
        {
            appResultSet.success = true;
          

            try
            {
                DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
                SqlParameter[] objMyParams = {
                                               new SqlParameter("@Id",SqlDbType.BigInt,1000),
                                               new SqlParameter("@Call_Type",SqlDbType.Int),
                                               new SqlParameter("@Name",SqlDbType.VarChar,100),
                                               new SqlParameter("@Description",SqlDbType.VarChar,100),
                                               new SqlParameter("@User_Id",SqlDbType.BigInt,1000)
                                             };

                objMyParams[0].Value = structRole.Id;
                objMyParams[1].Value =structRole.CallType;
                objMyParams[2].Value = structRole.Name;
                objMyParams[3].Value = structRole.Description;
                objMyParams[4].Value = structRole.UserID;
                objDBAccess.RunSP("InsUpdUserRole", objMyParams);

            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
    }
}
