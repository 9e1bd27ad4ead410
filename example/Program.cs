// Creates a role, a user, a category and a product through the business logic layer and prints
// what the listings give back. WHS_CONNECTION_STRING names the database.
using System;
using System.Data;
using System.Linq;
using DORROVIA.WHS.BusinessLogicLayer;
using DORROVIA.WHS.BusinessLogicLayer.admin.catalogue;
using DORROVIA.WHS.BusinessLogicLayer.admin.mastersControl;
using DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement;

// One result set is passed by ref to every call below, so each Report or success check reads
// whatever the most recent call left in it.
var result = new Common.AppResultSet();

void Report(string step)
{
    Console.WriteLine(result.success ? step + ": done" : step + ": failed: " + result.message);
}

void Print(string title, DataTable table)
{
    Console.WriteLine(title + ":");
    foreach (DataRow row in table.Rows)
        Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
}

new bllCreateRole().saveRole(new bllCreateRole.structRole { Name = "Storekeeper", Description = "Runs the store", UserID = 1 }, ref result);
Report("create role");
// Finds the role just saved by its name; LastOrDefault takes the last matching row in the
// listing's order, and gives null when none matches.
DataRow role = new bllRolesListing().getAllRoles(ref result).Tables[0].Select("Name = 'Storekeeper'").LastOrDefault();
// A missing role gives 0, which is then saved as the user's RoleId.
int roleId = role == null ? 0 : Convert.ToInt32(role["Id"]);

new bllCreateUser().saveUser(new bllCreateUser.structUser
{
    FirstName = "Ann", LastName = "Lee", LoginID = "ann", Password = "secret", Email = "ann@example.com",
    RoleId = roleId, Status = 1, LastLoggedIn = DateTime.Now, LogoutTime = DateTime.Now, UserID = 1
}, ref result);
Report("create user");
var users = new bllUserListing();
DataRow user = users.getAllUsers(ref result).Tables[0].Select("LoginId = 'ann'").LastOrDefault();
// If no user with login ann was listed, the null-conditional chain passes null as the id.
users.lockUnlockUser(user?["Id"].ToString(), ref result);
Report("lock user");
// Listed again after the lock call, so the printed rows show the state that call left.
DataSet allUsers = users.getAllUsers(ref result);
if (result.success) Print("users", allUsers.Tables[0]); else Report("list users");

new bllCreateCategory().saveCategory(new bllCreateCategory.structCategory { Name = "Tools", CategoryType = "Main", UserId = 1 }, ref result);
Report("create category");
DataRow category = new bllCreateCategory().getAllCategories(ref result).Tables[0].Select("Name = 'Tools'").LastOrDefault();
int categoryId = category == null ? 0 : Convert.ToInt32(category["Id"]);

var products = new bllCreateProduct();
// The id returned here ties the category link and the image below to this product.
int productId = products.saveProduct(new bllCreateProduct.structProduct { Name = "Hammer", Code = "H-1", SKU = "HAM", Price = 12.50m, UserId = 1 }, ref result);
Report("create product " + productId);
// The category id goes as a string, and is 0 when the Tools category was not found.
products.saveProductCategory(productId, categoryId.ToString(), 1, ref result);
Report("link product to category");
products.saveProductImage(new bllCreateProduct.structProductImages { ProductId = productId, Name = "hammer.png", IsPrimary = "Y" }, ref result);
Report("save primary image");
DataSet inCategory = new bllProductListing().getAllProducts(categoryId, ref result);
if (result.success) Print("products in Tools", inCategory.Tables[0]); else Report("list products");
