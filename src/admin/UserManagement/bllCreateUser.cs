/*
 * Loads the role list and one user's details, and saves a user through one stored procedure,
 * InsUpdUser. saveUser copies each field of structUser into a named, typed parameter, and CallType
 * is passed as @Call_Type for the procedure to act on. Each method first sets the caller's result
 * struct to success and, on an exception, records the message there. The read methods then return
 * the empty DataTable they started with.
 */
using System;

namespace DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement
{
    public class bllCreateUser
    {
        /// <summary>
        /// Carries one user's values into saveUser. Because it is a struct, it is copied on each
        /// call, so saveUser cannot change the caller's copy.
        /// </summary>
        public struct structUser
        {
            public int Id;
            public int CallType;
            public string UserTitle;
            public string FirstName;
            public string LastName;
            public string LoginID;
            public string Password;
            public string AddressLine1;
            public string AddressLine2;
            public string AddressLine3;
            public string City;
            public string Postal;
            public string Country;
            public string PrimaryPhone;
            public string PrimaryExt;
            public string SecondaryPhone;
            public string SecondaryExt;
            public string Email;
            public int RoleId;
            public int Status;
            public int LoggedIn;
            public int Locked;
            /// <summary>
            /// This field and LogoutTime must be set to a value inside SQL Server's DateTime range.
            /// The default, DateTime.MinValue, lies before that range, so the save fails with an
            /// overflow message in appResultSet.
            /// </summary>
            public DateTime LastLoggedIn;
            public DateTime LogoutTime;
            public int UserID;
        }

        /// <summary>
        /// Asks the shared CommonSelection procedure for the UserRoles table by name. The columns
        /// returned and any status filter are decided by that procedure.
        /// </summary>
        public System.Data.DataTable getAllRoles(ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            System.Data.SqlClient.SqlParameter[] procParams = new System.Data.SqlClient.SqlParameter[1];
            // This overload takes its value as an object and infers the parameter type from the
            // string.
            procParams[0] = new System.Data.SqlClient.SqlParameter("@TblName", "UserRoles");
           
            System.Data.DataTable dtRoles = new System.Data.DataTable();
            try
            {
                dtRoles = dbAccess.RunSPReturnDataTable("CommonSelection", procParams);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dtRoles;
        }

        /// <summary>
        /// Sends all of structUser's fields to InsUpdUser in a single call. Nothing is read back,
        /// so the Id of a newly created user does not reach the caller.
        /// </summary>
        public void saveUser(structUser structUser, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;
            try
            {
                DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
                System.Data.SqlClient.SqlParameter[] procParams;
                // The array length matches the 25 slots filled below. A new field needs a larger
                // array as well as a new slot, or the array passed to RunSP keeps an empty
                // element.
                procParams = new System.Data.SqlClient.SqlParameter[25];
                // The size given here has no effect on a BigInt. Only the VarChar sizes below
                // limit what is sent.
                procParams[0] = new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.BigInt, 1000);
                procParams[0].Value = structUser.Id;
                procParams[1] = new System.Data.SqlClient.SqlParameter("@Call_Type", System.Data.SqlDbType.Int);
                procParams[1].Value = structUser.CallType;
                // Each VarChar size caps the text that is sent. For example, a UserTitle of 12
                // characters reaches the procedure cut to its first 10.
                procParams[2] = new System.Data.SqlClient.SqlParameter("@User_Title", System.Data.SqlDbType.VarChar, 10);
                // A string field left null is not sent as SQL NULL, because ADO.NET treats a null
                // Value as no value supplied. The procedure then needs a default for that
                // parameter, or the call fails.
                procParams[2].Value = structUser.UserTitle;
                procParams[3] = new System.Data.SqlClient.SqlParameter("@First_Name", System.Data.SqlDbType.VarChar, 100);
                procParams[3].Value = structUser.FirstName;
                procParams[4] = new System.Data.SqlClient.SqlParameter("@Last_Name", System.Data.SqlDbType.VarChar, 100);
                procParams[4].Value = structUser.LastName;
                procParams[5] = new System.Data.SqlClient.SqlParameter("@Login_Id", System.Data.SqlDbType.VarChar, 100);
                procParams[5].Value = structUser.LoginID;
                procParams[6] = new System.Data.SqlClient.SqlParameter("@Password", System.Data.SqlDbType.VarChar, 100);
                procParams[6].Value = structUser.Password;
                procParams[7] = new System.Data.SqlClient.SqlParameter("@Address_Line1", System.Data.SqlDbType.VarChar, 100);
                procParams[7].Value = structUser.AddressLine1;
                procParams[8] = new System.Data.SqlClient.SqlParameter("@Address_Line2", System.Data.SqlDbType.VarChar, 100);
                procParams[8].Value = structUser.AddressLine2;
                procParams[9] = new System.Data.SqlClient.SqlParameter("@Address_Line3", System.Data.SqlDbType.VarChar, 100);
                procParams[9].Value = structUser.AddressLine3;
                procParams[10] = new System.Data.SqlClient.SqlParameter("@City", System.Data.SqlDbType.VarChar, 100);
                procParams[10].Value = structUser.City;
                procParams[11] = new System.Data.SqlClient.SqlParameter("@Postal", System.Data.SqlDbType.VarChar, 100);
                procParams[11].Value = structUser.Postal;
                procParams[12] = new System.Data.SqlClient.SqlParameter("@Country", System.Data.SqlDbType.VarChar, 100);
                procParams[12].Value = structUser.Country;
                procParams[13] = new System.Data.SqlClient.SqlParameter("@Primary_Phone", System.Data.SqlDbType.VarChar, 100);
                procParams[13].Value = structUser.PrimaryPhone;
                procParams[14] = new System.Data.SqlClient.SqlParameter("@Primary_Extension", System.Data.SqlDbType.VarChar, 100);
                procParams[14].Value = structUser.PrimaryExt;
                procParams[15] = new System.Data.SqlClient.SqlParameter("@Secondary_Phone", System.Data.SqlDbType.VarChar, 100);
                procParams[15].Value = structUser.SecondaryPhone;
                procParams[16] = new System.Data.SqlClient.SqlParameter("@Secondary_Extension", System.Data.SqlDbType.VarChar, 100);
                procParams[16].Value = structUser.SecondaryExt;
                procParams[17] = new System.Data.SqlClient.SqlParameter("@Email", System.Data.SqlDbType.VarChar, 100);
                procParams[17].Value = structUser.Email;
                procParams[18] = new System.Data.SqlClient.SqlParameter("@RoleID", System.Data.SqlDbType.Int);
                procParams[18].Value = structUser.RoleId;
                procParams[19] = new System.Data.SqlClient.SqlParameter("@Status", System.Data.SqlDbType.Int);
                procParams[19].Value = structUser.Status;
                procParams[20] = new System.Data.SqlClient.SqlParameter("@Logged_In", System.Data.SqlDbType.Int);
                procParams[20].Value = structUser.LoggedIn;
                procParams[21] = new System.Data.SqlClient.SqlParameter("@Locked", System.Data.SqlDbType.Int);
                procParams[21].Value = structUser.Locked;
                procParams[22] = new System.Data.SqlClient.SqlParameter("@Last_Login", System.Data.SqlDbType.DateTime);
                procParams[22].Value = structUser.LastLoggedIn;
                procParams[23] = new System.Data.SqlClient.SqlParameter("@Logout_time", System.Data.SqlDbType.DateTime);
                procParams[23].Value = structUser.LogoutTime;
                procParams[24] = new System.Data.SqlClient.SqlParameter("@User_Id", System.Data.SqlDbType.BigInt, 1000);
                procParams[24].Value = structUser.UserID;

                dbAccess.RunSP("InsUpdUser", procParams);
                
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }

        /// <summary>
        /// Fetches one user through FetchDetailUser. success stays true whenever nothing throws,
        /// even if no row matches, so callers should check the row count.
        /// </summary>
        public System.Data.DataTable getUserDetails(int id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;
            System.Data.SqlClient.SqlParameter[] procParams;
            procParams = new System.Data.SqlClient.SqlParameter[1];

            // Because id is a variable rather than the literal 0, this call binds to the
            // object-value overload. A literal 0 here would instead be taken as a SqlDbType.
            procParams[0] = new System.Data.SqlClient.SqlParameter("@ID", id);

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            System.Data.DataTable dtUser = new System.Data.DataTable();
            try
            {
                dtUser = dbAccess.RunSPReturnDataTable("FetchDetailUser", procParams);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dtUser;
        }
    }
}
