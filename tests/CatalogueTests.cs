/*
 * Drives the catalogue business classes against the shared database. Categories, products, images,
 * category links and stock are created through Make, changed through the create and listing
 * classes, then read back through their getters. Every call overwrites the one result field, so
 * each assertion reads the outcome of the call just before it. Make returns keys as int while the
 * Id columns read back as long, so lookups cast to long before comparing.
 */
using System.Data;
using System.Linq;
using DORROVIA.WHS.BusinessLogicLayer;
using DORROVIA.WHS.BusinessLogicLayer.admin.catalogue;
using DORROVIA.WHS.BusinessLogicLayer.admin.mastersControl;
using Xunit;

namespace WHS.Tests
{
    /// <summary>
    /// Joins the Database collection, so these tests share one server and never run at the same
    /// time as the other classes in it. The connection-string swap and the OrderLine table below
    /// rely on that.
    /// </summary>
    [Collection("Database")]
    public class CatalogueTests
    {
        readonly bllCreateCategory categories = new bllCreateCategory();
        readonly bllCreateProduct products = new bllCreateProduct();
        readonly bllProductListing listing = new bllProductListing();
        Common.AppResultSet result;

        /// <summary>
        /// Returns a product's linked category ids in the order the getter gives them; the tests
        /// compare whole arrays, so both order and count matter.
        /// </summary>
        long[] Links(int productId) =>
            products.getProductCategory(productId, ref result).Tables[0].Rows.Cast<DataRow>().Select(r => (long)r["CategoryId"]).ToArray();

        [Fact]
        public void CategoryIsSavedUnderItsParentAndEdited()
        {
            int parentId = Make.Category("Garden");
            int id = Make.Category("Hoses", parentId);
            // A category made with Make's default parent id of 0 reads back with ParentCategoryId
            // 0, marking it as top-level.
            Assert.Equal(0L, Make.Row(categories.getAllCategories(ref result), "Id", (long)parentId)["ParentCategoryId"]);

            // Setting Id makes saveCategory update the existing row instead of inserting a new
            // one.
            categories.saveCategory(new bllCreateCategory.structCategory { Id = id, Name = "Garden hoses", ParentCategoryId = parentId, UserId = 1 }, ref result);
            Make.Ok(result);
            var row = categories.getCategoryDetails(id, ref result).Tables[0].Rows[0];
            Assert.Equal(("Garden hoses", (long)parentId), ((string)row["Name"], (long)row["ParentCategoryId"]));

            // A category may not be its own parent, and the save fails with this exact message.
            categories.saveCategory(new bllCreateCategory.structCategory { Id = id, Name = "Loop", ParentCategoryId = id }, ref result);
            Assert.Equal((false, "Category and Parent Category can not be same."), (result.success, result.message));
        }

        [Fact]
        public void SeveralCategoriesAreDeletedAtOnce()
        {
            int first = Make.Category("Old 1"), second = Make.Category("Old 2"), kept = Make.Category("Kept");
            // The ids go as one comma-separated string, for example "7,8", and both rows are
            // deleted in one call.
            categories.deleteCategories(first + "," + second, ref result);
            Make.Ok(result);
            var all = categories.getAllCategories(ref result);
            // Row returns null when no row matches, so both deleted ids must be missing while the
            // third row stays.
            Assert.Equal((null, null), (Make.Row(all, "Id", (long)first), Make.Row(all, "Id", (long)second)));
            Assert.NotNull(Make.Row(all, "Id", (long)kept));
        }

        [Fact]
        public void ProductGetsANewKeyAndKeepsItWhenEdited()
        {
            int first = Make.Product("Saw"), second = Make.Product("Drill");
            // New products get increasing keys, so the second one made is larger than the first.
            Assert.True(first > 0 && second > first);

            var edited = new bllCreateProduct.structProduct { Id = first, Name = "Hand saw", Code = "S-1", Price = 20.25m, UserId = 2 };
            // saveProduct returns the product's key; with Id set it edits that row and returns the
            // same key.
            Assert.Equal(first, products.saveProduct(edited, ref result));
            Make.Ok(result);
            var row = listing.getProductDetails(first, ref result).Tables[0].Rows[0];
            Assert.Equal(("Hand saw", 20.25m), ((string)row["Name"], (decimal)row["Price"]));
            // The product getter with "stock" as its third argument also reads back the edited
            // code.
            Assert.Equal("S-1", products.getProductDetails(first, ref result, "stock").Tables[0].Rows[0]["Code"]);
        }

        [Fact]
        public void ImagesAreListedByProductAndByImage()
        {
            int id = Make.Product("Rake");
            // IsPrimary "Yes" is stored as "Y", as the first assertion shows, while "N" is kept as
            // given.
            products.saveProductImage(new bllCreateProduct.structProductImages { ProductId = id, Name = "rake.png", IsPrimary = "Yes" }, ref result);
            products.saveProductImage(new bllCreateProduct.structProductImages { ProductId = id, Name = "rake-side.png", IsPrimary = "N" }, ref result);
            Make.Ok(result);

            Assert.Equal("Y", Make.Row(listing.getProductImages(id, ref result, false), "Name", "rake.png")["IsPrimary"]);
            // The product list's Image column shows the name of the primary image.
            Assert.Equal("rake.png", Make.Row(listing.getAllProducts(ref result), "Id", (long)id)["Image"]);
            // With true the number is read as an image id, not a product id. Ids 1 to 50 are
            // probed, and exactly one must return the side image alone, which holds only while
            // that image's id is at most 50 in the shared database.
            var byImage = Enumerable.Range(1, 50).Select(i => listing.getProductImages(i, ref result, true).Tables[0])
                .Single(t => t.Rows.Count == 1 && (string)t.Rows[0]["Name"] == "rake-side.png");
            Assert.Equal("N", byImage.Rows[0]["IsPrimary"]);
        }

        [Fact]
        public void CategoryLinksAreReplacedAndListTheProduct()
        {
            int id = Make.Product("Shovel");
            int tools = Make.Category("Digging"), sale = Make.Category("Sale"), other = Make.Category("Other");
            // The links are replaced by the given comma-separated category ids, kept in this
            // order.
            products.saveProductCategory(id, tools + "," + sale, 1, ref result);
            Make.Ok(result);
            Assert.Equal(new long[] { tools, sale }, Links(id));
            // getAllProducts with a category id lists only the products linked to that category.
            Assert.NotNull(Make.Row(listing.getAllProducts(tools, ref result), "Id", (long)id));
            Assert.Empty(listing.getAllProducts(other, ref result).Tables[0].Rows);

            // A list with a non-numeric entry such as "x" fails, and the final check shows the
            // earlier links survive it.
            products.saveProductCategory(id, other + ",x", 1, ref result);
            Assert.False(result.success);
            // An empty list succeeds but leaves the existing links as they were, as the last
            // assertion shows.
            products.saveProductCategory(id, "", 1, ref result);
            Make.Ok(result);
            Assert.Equal(new long[] { tools, sale }, Links(id));
        }

        [Fact]
        public void StockIsSavedAndReadBack()
        {
            int id = Make.Product("Ladder");
            // A new product's stock fields read back as text defaults: "0" for the action and for
            // visibility, and "N" for warranty.
            var row = products.getProductDetailsForStock(id, ref result).Tables[0].Rows[0];
            Assert.Equal(("0", "0", "N"), ((string)row["MinimumQuantityAction"], (string)row["Visibility"], (string)row["Warranty"]));

            var stock = new bllCreateProduct.structProductStock { Id = id, CurrentStock = 40, MinimumStock = 5, MinimumQuantityAction = 1, AdminEmail = "a@b.c", Visibility = 1, Warranty = 'Y', WarrantyDetails = "2 years" };
            products.saveProductStock(stock, ref result);
            Make.Ok(result);
            // The numeric stock columns come back as long, while Visibility comes back as the text
            // "1".
            row = products.getProductDetailsForStock(id, ref result).Tables[0].Rows[0];
            Assert.Equal((40L, 5L, "1", "Y", "2 years"), ((long)row["CurrentStock"], (long)row["MinimumStock"], (string)row["Visibility"], (string)row["Warranty"], (string)row["WarrantyDetails"]));
            // The product list's quantity column shows CurrentStock.
            Assert.Equal(40L, Make.Row(listing.getAllProducts(ref result), "Id", (long)id)["quantity"]);
        }

        /// <summary>
        /// Makes a product with one primary image and one link to a new category named after it
        /// plus "s", so a delete has child rows to remove.
        /// </summary>
        int WithImageAndLink(string name)
        {
            int id = Make.Product(name);
            products.saveProductImage(new bllCreateProduct.structProductImages { ProductId = id, Name = name + ".png", IsPrimary = "Y" }, ref result);
            products.saveProductCategory(id, Make.Category(name + "s").ToString(), 1, ref result);
            return id;
        }

        [Fact]
        public void DeletedProductTakesItsImagesAndLinks()
        {
            int id = WithImageAndLink("Bucket");
            // Deleting a product also removes its images and its category links.
            listing.deleteProduct(id.ToString(), ref result);
            Make.Ok(result);
            Assert.Empty(listing.getProductDetails(id, ref result).Tables[0].Rows);
            Assert.Empty(listing.getProductImages(id, ref result, false).Tables[0].Rows);
            Assert.Empty(Links(id));

            int ordered = WithImageAndLink("Mop");
            var db = new DORROVIA.WHS.DataAccess.DBAccess();
            // Creates a table whose foreign key points at Product and gives it a row for the
            // newest product. That is the one just made, because the collection runs its tests one
            // at a time.
            db.RunSQL("CREATE TABLE OrderLine (ProductId BIGINT REFERENCES Product(Id))");
            db.RunSQL("INSERT INTO OrderLine (ProductId) SELECT MAX(Id) FROM Product");
            // The reference blocks the delete, and the image and link checks show that none of the
            // product's rows were removed either.
            listing.deleteProduct(ordered.ToString(), ref result);
            Assert.False(result.success);
            Assert.Single(listing.getProductImages(ordered, ref result, false).Tables[0].Rows);
            Assert.Single(Links(ordered));
        }

        [Fact]
        public void UnreachableDatabaseGivesTheClientsMessage()
        {
            string connection = System.Environment.GetEnvironmentVariable("WHS_CONNECTION_STRING");
            // Points the business layer at port 1 on the local host with a two-second timeout, so
            // the connection fails quickly.
            System.Environment.SetEnvironmentVariable("WHS_CONNECTION_STRING", "Data Source=127.0.0.1,1;User ID=whs;Password=whs;Connect Timeout=2");
            try
            {
                // A failed connection is reported through result instead of being thrown, with a
                // message containing "error".
                new bllRolesListing().getAllRoles(ref result);
                Assert.False(result.success);
                Assert.Contains("error", result.message);
            }
            finally
            {
                // Restores the real connection string even when an assertion fails, since the
                // variable is process-wide and later tests need it.
                System.Environment.SetEnvironmentVariable("WHS_CONNECTION_STRING", connection);
            }
        }
    }
}
