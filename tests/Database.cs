/*
 * Starts one TdsServer for the whole run, loaded from schema.sql next to the test binaries, and
 * points the business layer at it through the WHS_CONNECTION_STRING environment variable. Make
 * then creates rows the way the admin screens do and recovers their keys by looking them up by
 * name in the listings. Every test shares this one database, so names passed to Make must be
 * unique across all tests.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DORROVIA.WHS.BusinessLogicLayer;
using DORROVIA.WHS.BusinessLogicLayer.admin.catalogue;
using DORROVIA.WHS.BusinessLogicLayer.admin.mastersControl;
using DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement;
using SqlServerStandIn;
using Xunit;

namespace WHS.Tests
{
    /// <summary>The SQL Server stand-in with sql/schema.sql, shared by every test class, one class at a time.</summary>
    public sealed class Database : IDisposable
    {
        /// <summary>
        /// Port 0 is passed at start, and the connection string below uses the Port the server
        /// reports.
        /// </summary>
        readonly TdsServer server = new TdsServer(0, Path.Combine(AppContext.BaseDirectory, "schema.sql"));

        public Database()
        {
            // Set in the constructor, so it is in place before any test in the collection runs.
            Environment.SetEnvironmentVariable("WHS_CONNECTION_STRING", $"Data Source=127.0.0.1,{server.Port};User ID=whs;Password=whs;Encrypt=false");
        }

        public void Dispose() => server.Dispose();
    }

    /// <summary>
    /// Every class marked Collection("Database") gets this one fixture instance, created before its
    /// first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }

    /// <summary>Rows made as the admin screens make them, their keys read back through the listings.</summary>
    public static class Make
    {
        public static void Ok(Common.AppResultSet result) => Assert.True(result.success, result.message);

        /// <summary>
        /// SingleOrDefault gives null when nothing matches and throws when two rows match.
        /// object.Equals also needs matching types, so a boxed int never equals a long column
        /// value.
        /// </summary>
        public static DataRow Row(DataSet set, string column, object value) =>
            set.Tables[0].Rows.Cast<DataRow>().SingleOrDefault(r => Equals(r[column], value));

        public static int Role(string name)
        {
            var result = new Common.AppResultSet();
            new bllCreateRole().saveRole(new bllCreateRole.structRole { Name = name, Description = "test", UserID = 1 }, ref result);
            Ok(result);
            return Convert.ToInt32(Row(new bllRolesListing().getAllRoles(ref result), "Name", name)["Id"]);
        }

        public static bllCreateUser.structUser UserFields(string login, int roleId) => new bllCreateUser.structUser
        {
            FirstName = "Ann", LastName = login, LoginID = login, Password = "pw", RoleId = roleId, Status = 1,
            LoggedIn = 1, LastLoggedIn = DateTime.Now, LogoutTime = DateTime.Now, UserID = 1,
        };

        public static int User(string login, int roleId)
        {
            var result = new Common.AppResultSet();
            new bllCreateUser().saveUser(UserFields(login, roleId), ref result);
            Ok(result);
            return Convert.ToInt32(Row(new bllUserListing().getAllUsers(ref result), "LoginId", login)["Id"]);
        }

        public static int Category(string name, int parentId = 0)
        {
            var result = new Common.AppResultSet();
            var category = new bllCreateCategory();
            category.saveCategory(new bllCreateCategory.structCategory { Name = name, CategoryType = "Main", ParentCategoryId = parentId, UserId = 1 }, ref result);
            Ok(result);
            return Convert.ToInt32(Row(category.getAllCategories(ref result), "Name", name)["Id"]);
        }

        public static int Product(string name)
        {
            var result = new Common.AppResultSet();
            int id = new bllCreateProduct().saveProduct(new bllCreateProduct.structProduct { Name = name, Code = name, Price = 12.50m, UserId = 1 }, ref result);
            Ok(result);
            return id;
        }
    }
}
