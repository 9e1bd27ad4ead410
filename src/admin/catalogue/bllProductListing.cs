/*
 * Lists all products or the products linked to one category, reads one product and its images, and
 * deletes a product together with its images and category links. Each list row carries the name of
 * the product's primary image, taken from ProductImage rows where IsPrimary is 'Y'. It also
 * carries a stock quantity, with NULL read as 0. Each method sets the caller's result struct to
 * success first and reports database exceptions through it.
 */
using System;

namespace DORROVIA.WHS.BusinessLogicLayer.admin.catalogue
{
    public class bllProductListing
    {
        /// <summary>
        /// Category is the fixed text 'Cat1' on every row, not a value read from the database.
        /// </summary>
        public System.Data.DataSet getAllProducts(ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Code,Name,'Cat1' AS Category,ISNULL(CurrentStock,0) as quantity,Price ";
            // The inner ISNULL does not cover a product with no primary image, because then the
            // subquery returns no row and Image is NULL. With several primary rows, TOP 1 without
            // ORDER BY returns any one of them.
            strSql += " ,(SELECT TOP 1 ISNULL(Name,'') FROM ProductImage WHERE ProductId=Pdt.Id AND IsPrimary='Y') As Image,CreatedOn,ModifiedOn ";
            strSql += " FROM Product pdt";
            strSql += " ORDER BY Name";
            System.Data.DataSet dsProducts = new System.Data.DataSet();
            try
            {
                dsProducts = dbAccess.RunSQLReturnDS(strSql);
              
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsProducts;
        }
        /// <summary>
        /// The join through ProductCategory leaves out products with no link to categoryId.
        /// </summary>
        public System.Data.DataSet getAllProducts(int categoryId, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT pdt.Id,Code,Name,pdt.Description,'Cat1' AS Category,ISNULL(CurrentStock,0) as quantity,Price ";
            strSql += " ,(SELECT TOP 1 ISNULL(Name,'') FROM ProductImage WHERE ProductId=Pdt.Id AND IsPrimary='Y') As Image,pdt.CreatedOn,pdt.ModifiedOn ";
            strSql += " FROM Product pdt";
            strSql += " INNER JOIN ProductCategory PC ON pdt.id=PC.ProductId";
            strSql +=" WHERE PC.CategoryId = "+categoryId;
            strSql += " ORDER BY Name";
            System.Data.DataSet dsProducts = new System.Data.DataSet();
            try
            {
                dsProducts = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsProducts;
        }
        /// <summary>
        /// Unlike the list methods, this query passes Price through ISNULL, so a missing price
        /// reads as 0.
        /// </summary>
        public System.Data.DataSet getProductDetails(int Id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Id,Code,Name,Description,ISNULL(CurrentStock,0) as quantity,ISNULL(Price,0) as Price,(SELECT TOP 1 ISNULL(Name,'') FROM ProductImage WHERE ProductId=Pdt.Id AND IsPrimary='Y') As Image,CreatedOn,ModifiedOn ";
            strSql += " FROM Product pdt";
            strSql += " WHERE Id="+Id;
            System.Data.DataSet dsProducts = new System.Data.DataSet();
            try
            {
                dsProducts = dbAccess.RunSQLReturnDS(strSql);
              
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsProducts;
        }

        /// <summary>
        /// IsImageId chooses the filter. True reads the single image whose own Id equals Id; false
        /// reads all images of the product whose Id equals Id.
        /// </summary>
        public System.Data.DataSet getProductImages(int Id, ref Common.AppResultSet appResultSet, Boolean IsImageId)
        {
            appResultSet.success = true;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            string strSql = "SELECT Name,IsPrimary ";
            strSql += " FROM ProductImage";

            if (IsImageId)
            {
                strSql += " WHERE Id=" + Id;
            }
            else
            {
                strSql += " WHERE ProductId=" + Id;
            }
            System.Data.DataSet dsImages = new System.Data.DataSet();
            try
            {
                dsImages = dbAccess.RunSQLReturnDS(strSql);
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
            return dsImages;
        }
        public void deleteProduct(string id, ref Common.AppResultSet appResultSet)
        {
            appResultSet.success = true;

            long productId;
            if (!long.TryParse(id, out productId))
            {
                appResultSet.success = false;
                appResultSet.message = "Invalid product id.";
                return;
            }

            // The order matters: images and category links are deleted first and the product row
            // last, so rows that refer to the product are gone before the product is.
            string strSql;
            strSql = "DELETE FROM ProductImage WHERE ProductId =" + id;
            string strSql1 = "DELETE FROM ProductCategory WHERE ProductId =" + id;
            string strSql2 = "DELETE FROM Product WHERE Id =" + id;

            DataAccess.DBAccess dbAccess = new DataAccess.DBAccess();
            try
            {
                // One transaction: if the product can't be deleted, it keeps its images and links.
                dbAccess.RunSQL("SET XACT_ABORT ON BEGIN TRANSACTION " + strSql + " " + strSql1 + " " + strSql2 + " COMMIT TRANSACTION");
               
            }
            catch (Exception ex)
            {
                appResultSet.success = false;
                appResultSet.message = ex.Message;
            }
        }
    }
}
