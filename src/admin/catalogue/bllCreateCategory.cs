/*
 * Reads the category list and single categories, deletes a batch of categories, and saves one
 * category through InsertUpdateCategory. The list query returns each category's parent and level,
 * with NULLs mapped to 0, so a caller can arrange the rows by parent. deleteCategories checks each
 * comma-separated part before it builds one IN list. saveCategory refuses a category whose parent
 * is itself before it calls the procedure. Each method sets the caller's result struct to success
 * first and reports a failure through it.
 */
using System;

namespace DORROVIA.WHS.BusinessLogicLayer.admin.catalogue
{
    public class bllCreateCategory
    {
        public struct structCategory
        {
            /// <summary>
            /// An Id of 0 skips the self-parent check in saveCategory. Any Id is sent to the
            /// procedure as it is.
            /// </summary>
            public int Id;
            public string Name;
            public string Description;
            public string Note;
            public string CategoryType;
            public int ParentCategoryId;
            public string CategoryLevel;
            public int UserId;
        }

        /// <summary>
        /// ISNULL maps a missing ParentCategoryId and CategoryLevel to 0, so categories without a
        /// parent come back with ParentCategoryId 0.
        /// </summary>
        public System.Data.DataSet getAllCategories(ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Name,CategoryType,ISNULL(ParentCategoryId,0) AS ParentCategoryId,ISNULL(CategoryLevel,0) AS CategoryLevel FROM Category";
            strSql += " ORDER BY Name";
            System.Data.DataSet dsCategories = new System.Data.DataSet();
            try
            {
                dsCategories = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsCategories;
        }
        /// <summary>
        /// Because id is an int, the WHERE clause stays numeric. CategoryLevel is not selected
        /// here, unlike in getAllCategories.
        /// </summary>
        public System.Data.DataSet getCategoryDetails(int id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Name,Description,Note,CategoryType,ISNULL(ParentCategoryId,0) AS ParentCategoryId FROM Category";
            strSql += " WHERE id=" + id;
            System.Data.DataSet dsCategories = new System.Data.DataSet();
            try
            {
                dsCategories = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsCategories;
        }
        /// <summary>
        /// ids is a comma-separated list such as "4,9,12". Every part is checked before any SQL
        /// runs, so one bad part means nothing is deleted.
        /// </summary>
        public void deleteCategories(string ids, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            // A null becomes an empty string, whose single empty part fails TryParse. So a null or
            // empty list, or one such as "4,9," with a trailing comma, is reported as invalid.
            foreach (string idPart in (ids ?? string.Empty).Split(','))
            {
                long categoryId;
                if (!long.TryParse(idPart, out categoryId))
                {
                    appResultSet.success = false;
                    appResultSet.message = "Invalid category id.";
                    return;
                }
            }

            // All listed rows are removed in one statement, so they are deleted together, or not
            // at all if the statement fails.
            string strSql = "DELETE FROM Category WHERE Id IN (" + ids + ")";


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
       
        public void saveCategory(structCategory structCat, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;
            // Only a direct self-reference is caught. For example, Id 5 with parent 5 is refused,
            // but a loop such as 5 under 7 and 7 under 5 is not checked here.
            if (structCat.Id != 0 && structCat.Id == structCat.ParentCategoryId)
            {
                appResultSet.success = false;
                appResultSet.message = "Category and Parent Category can not be same.";
                return;
            }
            try
            {
                DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
                System.Data.SqlClient.SqlParameter[] procParams;
                procParams = new System.Data.SqlClient.SqlParameter[8];
                procParams[0] = new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.BigInt, 1000);
                procParams[0].Value = structCat.Id;
                // Name, Description, Note and Category_Type are each capped at 50 characters by
                // their parameter size; longer text is cut before it is sent.
                procParams[1] = new System.Data.SqlClient.SqlParameter("@Name", System.Data.SqlDbType.VarChar, 50);
                procParams[1].Value = structCat.Name;
                procParams[2] = new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.VarChar, 50);
                procParams[2].Value = structCat.Description;
                procParams[3] = new System.Data.SqlClient.SqlParameter("@Note", System.Data.SqlDbType.VarChar, 50);
                procParams[3].Value = structCat.Note;
                procParams[4] = new System.Data.SqlClient.SqlParameter("@Category_Type", System.Data.SqlDbType.VarChar, 50);
                procParams[4].Value = structCat.CategoryType;
                procParams[5] = new System.Data.SqlClient.SqlParameter("@Parent_Category_Id", System.Data.SqlDbType.BigInt, 1000);
                procParams[5].Value = structCat.ParentCategoryId;
                // CategoryLevel is sent as text, although getAllCategories reads it back with a
                // numeric default of 0.
                procParams[6] = new System.Data.SqlClient.SqlParameter("@Category_Level", System.Data.SqlDbType.VarChar, 100);
                procParams[6].Value = structCat.CategoryLevel;
                procParams[7] = new System.Data.SqlClient.SqlParameter("@User_Id", System.Data.SqlDbType.BigInt, 1000);
                procParams[7].Value = structCat.UserId;

               // Nothing is read back from the procedure, so the Id of a newly created category
               // does not reach the caller.
               dbAccess.RunSP("InsertUpdateCategory", procParams);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
    }
}
