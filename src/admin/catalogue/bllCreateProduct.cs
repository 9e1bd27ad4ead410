/*
 * Saves and reads catalogue products, their images, their category links and their stock settings.
 * Each public method sets the caller's AppResultSet to success and builds parameters from a struct
 * or its arguments. It then runs a stored procedure or SQL text through a new DBAccess. On any
 * exception it records the failure and message instead of throwing, and a read returns its empty
 * DataSet. saveProductImage and saveProductCategory take a product id, which for a new product is
 * known only from the value saveProduct returns.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using static DORROVIA.WHS.BusinessLogicLayer.Common;


namespace DORROVIA.WHS.BusinessLogicLayer.admin.catalogue 
{
    public class bllCreateProduct
    {
        /// <summary>
        /// Carries the product fields that saveProduct copies into InsUpdProduct parameters. An Id
        /// of 0 makes saveProduct read the new id from the procedure's output parameter.
        /// DiscountOverwrite and DiscountStackable go into two-character parameters, and
        /// ApplicableDiscountType goes into a one-character parameter.
        /// </summary>
        public struct structProduct
        {
            public int CallType;
            public int mode;
            public int Id;
            public string Name;            
            public string SKU;
            public string Code;
            public string Description;
            public string Note;
            public string MetaKeyword;
            public string MetaTitle;
            public string MetaDescription;
            public decimal Price;
            public decimal CostPrice;
            public string DiscountOverwrite;            
            public decimal ApplicableDiscount;
            public string ApplicableDiscountType;
            public string DiscountStackable;
            public int DiscountId;
            public int UserId;
            public int Product_no; 

        }
        public struct structProductImages
        {
            public int CallType;
            public int Id;
            public string Name;
            public int ProductId;
            public string IsPrimary;
        }
        /// <summary>
        /// Used to save product images
        /// </summary>
        /// <param name="structImage"></param>
        /// <param name="appResultSet"></param>
        public void saveProductImage(structProductImages structImage, ref AppResultSet appResultSet)
        {
            appResultSet.success = true;
            try
            {
                DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
                SqlParameter[] objMyParams = new SqlParameter[5];

                objMyParams[0] = new SqlParameter("@Call_Type", SqlDbType.Int, 8);
                objMyParams[1] = new SqlParameter("@Id", SqlDbType.BigInt, 8);
                objMyParams[2] = new SqlParameter("@Product_Id", SqlDbType.BigInt, 8);
                objMyParams[3] = new SqlParameter("@File_Name", SqlDbType.VarChar, 100);                
                objMyParams[4] = new SqlParameter("@IS_Primary", SqlDbType.VarChar, 1);

                objMyParams[0].Value = structImage.CallType;
                objMyParams[1].Value = structImage.Id;
                objMyParams[2].Value = structImage.ProductId;
                objMyParams[3].Value = structImage.Name;
                objMyParams[4].Value = structImage.IsPrimary;

                // CallType is passed through unchanged, and InsUpdProductImage decides from it
                // what to do. No output parameter is read, so the caller does not learn the id of
                // a new image row.
                objDBAccess.RunSP("InsUpdProductImage", objMyParams);
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
        /// <summary>
        /// Used For Save/Update product
        /// </summary>
        /// <param name="structProduct"></param>
        public int saveProduct(structProduct structProduct, ref AppResultSet appResultSet)
        {
            appResultSet.success = true;

            // Stays 0 if anything throws, so a failed save returns 0. Callers tell failure apart
            // by appResultSet.success.
            int productid = 0;
            try
            {
                DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
                // There are 20 slots, and values are assigned by index. Slot 18 is the output
                // @Product_Id and slot 19 is @Applicable_Discount_Type, so any new parameter must
                // keep these positions in step with the value assignments below.
                SqlParameter[] objMyParams = new SqlParameter[20];

                objMyParams[0] = new SqlParameter("@Call_Type", SqlDbType.Int, 8);
                objMyParams[1] = new SqlParameter("@Mode", SqlDbType.Int, 8);
                objMyParams[2] = new SqlParameter("@Id", SqlDbType.BigInt, 8);
                objMyParams[3] = new SqlParameter("@Product_Name", SqlDbType.VarChar, 100);               
                objMyParams[4] = new SqlParameter("@SKU", SqlDbType.VarChar, 100);
                objMyParams[5] = new SqlParameter("@Code", SqlDbType.VarChar, 100);
                objMyParams[6] = new SqlParameter("@Description", SqlDbType.VarChar, 200);
                objMyParams[7] = new SqlParameter("@Note", SqlDbType.VarChar, 200);
                objMyParams[8] = new SqlParameter("@Meta_Title", SqlDbType.VarChar, 100);
                objMyParams[9] = new SqlParameter("@Meta_Keyword", SqlDbType.VarChar, 100);
                objMyParams[10] = new SqlParameter("@Meta_Description", SqlDbType.VarChar, 100);                
                objMyParams[11] = new SqlParameter("@Price", SqlDbType.Decimal);
                objMyParams[12] = new SqlParameter("@Cost_Price", SqlDbType.Decimal);
                objMyParams[13] = new SqlParameter("@Discount_Overwrite", SqlDbType.VarChar, 2);
                objMyParams[14] = new SqlParameter("@Applicable_Discount", SqlDbType.Decimal);
                objMyParams[15] = new SqlParameter("@Discount_Stackable", SqlDbType.VarChar, 2);
                objMyParams[16] = new SqlParameter("@Discount_Id", SqlDbType.BigInt, 8);
                objMyParams[17] = new SqlParameter("@CreatedBy_Id", SqlDbType.BigInt, 8);
                objMyParams[18] = new SqlParameter("@Product_Id", SqlDbType.BigInt, 8);

                // Marked as output, so InsUpdProduct writes the new product id into
                // objMyParams[18].Value during RunSP. No input value is ever assigned to it.
                objMyParams[18].Direction = ParameterDirection.Output;
                objMyParams[19] = new SqlParameter("@Applicable_Discount_Type", SqlDbType.Char, 1);

                objMyParams[0].Value = structProduct.CallType;
                objMyParams[1].Value = structProduct.mode;
                objMyParams[2].Value = structProduct.Id;
                objMyParams[3].Value = structProduct.Name;                
                objMyParams[4].Value = structProduct.SKU;
                objMyParams[5].Value = structProduct.Code;
                objMyParams[6].Value = structProduct.Description;
                objMyParams[7].Value = structProduct.Note;
                objMyParams[8].Value = structProduct.MetaTitle;
                objMyParams[9].Value = structProduct.MetaKeyword;
                objMyParams[10].Value = structProduct.MetaDescription;                
                objMyParams[11].Value = structProduct.Price;
                objMyParams[12].Value = structProduct.CostPrice;
                objMyParams[13].Value = structProduct.DiscountOverwrite;
                objMyParams[14].Value = structProduct.ApplicableDiscount;
                objMyParams[15].Value = structProduct.DiscountStackable;
                objMyParams[16].Value = structProduct.DiscountId;
                objMyParams[17].Value = structProduct.UserId;
                objMyParams[19].Value = structProduct.ApplicableDiscountType;

                objDBAccess.RunSP("InsUpdProduct", objMyParams);

                // An Id of 0 means a new product. For example, if the procedure sets @Product_Id
                // to 57, the method returns 57. For an existing product with Id 12, the output is
                // ignored and 12 is returned. If the output comes back as DBNull, ToString gives
                // an empty string, Convert.ToInt32 throws, and the catch reports failure with 0
                // returned.
                if (structProduct.Id == 0)
                {
                    productid = Convert.ToInt32(objMyParams[18].Value.ToString());
                }
                else
                {
                    productid = structProduct.Id;
                }
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return productid;
        }
        /// <summary>
        /// Used for save product category
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="categoryIds"></param>
        /// <param name="userId"></param>
        /// <param name="appResultSet"></param>
        public void saveProductCategory(int productId, string categoryIds, int userId, ref AppResultSet appResultSet)
        {
            appResultSet.success = true;
            try
            {
                DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
               
                // Every id is converted before the delete, so a non-numeric id changes nothing. An
                // empty list gives no ids, and the product keeps its links.
                int[] category = Array.ConvertAll(categoryIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), Convert.ToInt32);

                if (category.Length > 0)
                {
                    // Deletes every existing link for the product before the inserts, so the list
                    // replaces the old links rather than adding to them. The int productId is
                    // written straight into the SQL text.
                    string sqlStr = "DELETE FROM ProductCategory WHERE ProductId=" + productId;
                    objDBAccess.RunSQL(sqlStr);
                }


                // Each id is sent in the order given, and duplicates are sent again.
                for (int i = 0; i < category.Length; i++)
                {
                    SqlParameter[] objMyParams = new SqlParameter[4];

                    objMyParams[0] = new SqlParameter("@Call_Type", SqlDbType.Int, 8);
                    objMyParams[1] = new SqlParameter("@Product_Id", SqlDbType.BigInt, 100);
                    objMyParams[2] = new SqlParameter("@Category_Id", SqlDbType.BigInt, 100);
                    objMyParams[3] = new SqlParameter("@User_Id", SqlDbType.BigInt, 100);                   

                    // Call type 2 is sent for every link row. What it selects is decided by
                    // InsertUpdateProductCategory.
                    objMyParams[0].Value = 2;
                    objMyParams[1].Value = productId;
                    objMyParams[2].Value = category[i];
                    objMyParams[3].Value = userId;

                    objDBAccess.RunSP("InsertUpdateProductCategory", objMyParams);
                }

            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            
        }
        /// <summary>
        /// Used for get product category
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="appResultSet"></param>
        /// <returns></returns>
        public DataSet getProductCategory(int productId, ref AppResultSet appResultSet)
        {
            appResultSet.success = true;
            DataSet ds = new DataSet();
            try
            {
                DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();

                string strSQLGet = "SELECT CategoryId FROM ProductCategory WHERE ProductId=" + productId;
                ds = objDBAccess.RunSQLReturnDS(strSQLGet);

            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return ds;
        }
        /// <summary>
        /// Used fro get product details
        /// </summary>
        /// <param name="id"></param>
        /// <param name="appResultSet"></param>
        /// <param name="screen"></param>
        /// <returns></returns>
        public DataSet getProductDetails(int id, ref AppResultSet appResultSet,string screen)
        {
            appResultSet.success = true;
            SqlParameter[] objMyParams = new SqlParameter[2];
            objMyParams[0] = new SqlParameter("@ID", id);
            objMyParams[1] = new SqlParameter("@screen", screen);
            DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
            DataSet ProductDs = new DataSet();
            try
            {
                ProductDs = objDBAccess.RunSPReturnDataSet("FetchDetailProduct", objMyParams);
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return ProductDs;
        }


        /// <summary>
        /// Get product detail for update stock
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="appResultSet"></param>
        /// <returns></returns>
        public DataSet getProductDetailsForStock(int Id, ref AppResultSet appResultSet)
        {
            appResultSet.success = true;
            // ISNULL fills in '0' for MinimumQuantityAction and Visibility and 'N' for Warranty
            // when the stored value is null, so readers of those three columns never see DBNull.
            // AdminEmail, WarrantyDetails and the date columns are returned as stored.
            string strSQL = "SELECT Id,Code,Name,CurrentStock,MinimumStock,ISNULL(MinimumQuantityAction,'0') AS MinimumQuantityAction,AdminEmail";
            strSQL = strSQL + ",ISNULL(Visibility,'0') AS Visibility,ISNULL(Warranty,'N') AS Warranty,WarrantyDetails,CreatedOn,ModifiedOn ";
            strSQL = strSQL+" FROM Product";
            // Id is an int, so the text ends like "WHERE Id=42". A missing product gives an empty
            // result rather than an error.
            strSQL = strSQL + " WHERE Id=" + Id;

            DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
            DataSet dsProduct = new DataSet();
            try
            {
                dsProduct = objDBAccess.RunSQLReturnDS(strSQL);
                
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsProduct;

        }
        /// <summary>
        /// Get product stock details
        /// </summary>
        public struct structProductStock
        {
            public int CallType;
            public int Id;
            public int CurrentStock;
            public int MinimumStock;
            public int MinimumQuantityAction;
            public string AdminEmail;
            public int Visibility;
            public char Warranty;
            public string WarrantyDetails;
        }
        /// <summary>
        /// update product stock
        /// </summary>
        /// <param name="structStock"></param>
        /// <param name="appResultSet"></param>
        public void saveProductStock(structProductStock structStock, ref AppResultSet appResultSet)
        {
            // CurrentStock and MinimumStock are int but are sent as BigInt parameters. CallType is
            // passed unchanged, and InsUpdProductStore decides from it what to do. Like the other
            // saves, it returns nothing and reports its outcome only through appResultSet.
            appResultSet.success = true;
            try
            {
                DataAccess.DBAccess objDBAccess = new DataAccess.DBAccess();
                SqlParameter[] objMyParams = new SqlParameter[9];

                objMyParams[0] = new SqlParameter("@Call_Type", SqlDbType.Int, 8);
                objMyParams[1] = new SqlParameter("@Id", SqlDbType.BigInt, 8);
                objMyParams[2] = new SqlParameter("@Current_Stock", SqlDbType.BigInt, 8);
                objMyParams[3] = new SqlParameter("@Minimum_Stock", SqlDbType.BigInt, 100);
                objMyParams[4] = new SqlParameter("@Minimum_Quantity_Action", SqlDbType.VarChar, 100);
                objMyParams[5] = new SqlParameter("@Admin_Email", SqlDbType.VarChar, 100);
                objMyParams[6] = new SqlParameter("@Visibility", SqlDbType.VarChar, 100);
                objMyParams[7] = new SqlParameter("@Warranty", SqlDbType.Char, 1);
                objMyParams[8] = new SqlParameter("@Warranty_Details", SqlDbType.VarChar, 500);
                objMyParams[0].Value = structStock.CallType;
                objMyParams[1].Value = structStock.Id;
                objMyParams[2].Value = structStock.CurrentStock;
                objMyParams[3].Value = structStock.MinimumStock;
                objMyParams[4].Value = structStock.MinimumQuantityAction;
                objMyParams[5].Value = structStock.AdminEmail;
                objMyParams[6].Value = structStock.Visibility;
                objMyParams[7].Value = structStock.Warranty;
                objMyParams[8].Value = structStock.WarrantyDetails;

                objDBAccess.RunSP("InsUpdProductStore", objMyParams);
            }

            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }

    }

}
