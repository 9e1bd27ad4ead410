/*
 * Reads the active roles, all rights and the rights already granted to one role or user, and it
 * replaces those grants. Each method creates its own DBAccess and first sets the caller's result
 * struct to success. A database exception becomes success = false with the exception message, so
 * callers check the struct instead of catching. The read methods build SQL text and return a
 * DataSet. The save methods first delete the existing grants of one type, then insert one row per
 * right id through the stored procedure InsUpdUserRoleRights.
 */
using System;

namespace DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement
{
    /// <summary>
    /// Role grants and user grants share the UserRoleRights table and are told apart by Type. 'R'
    /// rows hold a role id in UserRoleId, and 'U' rows hold a user id in that same column.
    /// </summary>
    public class bllApplyRights
    {
        /// <summary>
        /// Lists only roles whose Status is 1, ordered by name.
        /// </summary>
        public System.Data.DataSet getAllRoles(ref Common.AppResultSet appResultSet)
        {
            // Setting success before anything runs clears a failure left in the struct by an
            // earlier call that used the same variable.
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Name FROM UserRoles";
            strSql += " WHERE Status = 1";
            strSql += " ORDER BY Name";
            // If the query throws, this empty DataSet is returned as is, so callers get an empty
            // result rather than null.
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
        /// ISNULL turns a missing ParentRightsId into 0, so rights without a parent come back with
        /// ParentRightsId 0 and a caller can nest rows without null checks.
        /// </summary>
        public System.Data.DataSet getAllRights(ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Name,ISNULL(ParentRightsId,0) AS ParentRightsId FROM Rights";
            strSql += " ORDER BY Name";
            System.Data.DataSet dsRights = new System.Data.DataSet();
            try
            {
                dsRights = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsRights;
        }
        /// <summary>
        /// Returns the RightsId of each grant for one id and one type. The id is a role id for type
        /// 'R' and a user id for type 'U', matching the two save methods below.
        /// </summary>
        public System.Data.DataSet getUserRoleRights(int id, string rightsType, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT RightsId FROM UserRoleRights";
            
                // Doubling any quote in rightsType keeps the value inside its string literal, and
                // a null rightsType is used as an empty string.
                strSql +=" WHERE UserRoleId='" + id + "' AND  Type='" + (rightsType ?? string.Empty).Replace("'", "''") + "'";
            System.Data.DataSet dsRights = new System.Data.DataSet();
            try
            {
                dsRights = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsRights;
        }

        /// <summary>
        /// Replaces a role's grants with the comma-separated ids in rightsIds. It deletes the
        /// role's Type 'R' rows, inserts one row per id, then makes one more call with right id 0
        /// and type 'A'. For example, "3,7,,9" yields ids 3, 7 and 9, because the empty entry is
        /// dropped, which gives four procedure calls.
        /// </summary>
        public void saveRoleRights(int RoleId, string rightsIds,ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;
               
                try
                {
                    DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();


                    // The filter removes only Type 'R' rows, so user grants that happen to have
                    // the same number in UserRoleId stay in place.
                    string strSql = "DELETE FROM UserRoleRights WHERE UserRoleId=" + RoleId + "AND Type='R'";

                    

                    // The ids are converted before the delete, so a non-numeric id changes nothing;
                    // an empty list gives no ids and clears the rights.
                    long[] _rightIds = Array.ConvertAll(rightsIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), Convert.ToInt64);
                    // A null rightsIds throws at Split before this delete, and so does an id too
                    // large for a long in Convert.ToInt64; in both cases the stored rights stay
                    // unchanged.
                    dbAccess.RunSQL(strSql);
                    // Each id gets its own procedure call. Ids are not de-duplicated, so "5,5"
                    // sends right 5 twice.
                    for (int i = 0; i < _rightIds.Length; i++)
	                {
		                System.Data.SqlClient.SqlParameter[] procParams;
                        procParams = new System.Data.SqlClient.SqlParameter[4];

                        // The sizes given on the BigInt parameters do not limit their values. Only
                        // the Char size of 1 matters, and it holds the single type letter.
                        procParams[0] = new System.Data.SqlClient.SqlParameter("@Call_Type", System.Data.SqlDbType.BigInt, 1000);
                        procParams[1] = new System.Data.SqlClient.SqlParameter("@User_Role_Id", System.Data.SqlDbType.BigInt, 100);
                        procParams[2] = new System.Data.SqlClient.SqlParameter("@Rights_Id", System.Data.SqlDbType.BigInt, 100);
                        procParams[3] = new System.Data.SqlClient.SqlParameter("@Rights_Type", System.Data.SqlDbType.Char, 1);
                        procParams[0].Value = 2;
                        procParams[1].Value = RoleId;
                        procParams[2].Value = _rightIds[i];
                        // 'R' must match the Type filter of the delete above; otherwise rows saved
                        // here would not be cleared by the next save.
                        procParams[3].Value = 'R';

                        dbAccess.RunSP("InsUpdUserRoleRights", procParams);
	                }
                    // This call is made even when the id list is empty. The delete above removes
                    // only 'R' rows, so whatever this call stores under type 'A' is not cleared by
                    // it.
                    System.Data.SqlClient.SqlParameter[] Params;
                    Params = new System.Data.SqlClient.SqlParameter[4];

                    Params[0] = new System.Data.SqlClient.SqlParameter("@Call_Type", System.Data.SqlDbType.BigInt, 1000);
                    Params[1] = new System.Data.SqlClient.SqlParameter("@User_Role_Id", System.Data.SqlDbType.BigInt, 100);
                    Params[2] = new System.Data.SqlClient.SqlParameter("@Rights_Id", System.Data.SqlDbType.BigInt, 100);
                    Params[3] = new System.Data.SqlClient.SqlParameter("@Rights_Type", System.Data.SqlDbType.Char, 1);
                    Params[0].Value = 2;
                    Params[1].Value = RoleId;
                    Params[2].Value = 0; 
                    Params[3].Value = 'A'; 

                    dbAccess.RunSP("InsUpdUserRoleRights", Params);
                }
                catch (Exception ex)
                    {
                        // Any failure ends here, whether a bad id, a null list or a procedure
                        // error. Deletes and inserts already run in this call are not reversed by
                        // this method.
                        appResultSet.success = false;
                        appResultSet.message = ex.Message;
                    }
        }


        /// <summary>
        /// Uses the same replace-all flow for one user, with type 'U' rows keyed by the user id.
        /// Unlike saveRoleRights, it makes no final 'A' call.
        /// </summary>
        public void saveUserRights(int UserId, string rightsIds,ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;
              
                try
                {
                    DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();


                    // Filtering on Type 'U' keeps role grants that are stored in the same column
                    // under the same number.
                    string strSql = "DELETE FROM UserRoleRights WHERE UserRoleId=" + UserId + " AND Type='U'";

                   

                    // The ids are converted before the delete, so a non-numeric id changes nothing;
                    // an empty list gives no ids and clears the rights.
                    long[] _rightIds = Array.ConvertAll(rightsIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), Convert.ToInt64);
                    dbAccess.RunSQL(strSql);
                    for (int i = 0; i < _rightIds.Length; i++)
	                {
		                System.Data.SqlClient.SqlParameter[] procParams;
                        procParams = new System.Data.SqlClient.SqlParameter[4];

                        procParams[0] = new System.Data.SqlClient.SqlParameter("@Call_Type", System.Data.SqlDbType.BigInt, 1000);
                        procParams[1] = new System.Data.SqlClient.SqlParameter("@User_Role_Id", System.Data.SqlDbType.BigInt, 100);
                        procParams[2] = new System.Data.SqlClient.SqlParameter("@Rights_Id", System.Data.SqlDbType.BigInt, 100);
                        procParams[3] = new System.Data.SqlClient.SqlParameter("@Rights_Type", System.Data.SqlDbType.Char, 1);
                        procParams[0].Value = 2;
                        procParams[1].Value = UserId;
                        procParams[2].Value = _rightIds[i];
                        // Must stay 'U' to match the delete filter above and the type that
                        // getUserRoleRights is given for users.
                        procParams[3].Value = 'U';

                        dbAccess.RunSP("InsUpdUserRoleRights", procParams);
	                }
                    
                }
                catch (Exception ex)
                {
                    appResultSet.success = false;
                    appResultSet.message = ex.Message;
                }
            }
    }
}
