/*
 * Checks roles, the rights tree and the rights given to roles and users through the mastersControl
 * and UserManagement business classes. Roles and users come from Make. Rights are saved as
 * comma-separated id lists and read back through the Rights helper, which fails the test if the
 * read itself fails. Several tests show that saving a role's rights also rewrites the rights of
 * the users holding that role.
 */
using System.Data;
using System.Linq;
using DORROVIA.WHS.BusinessLogicLayer;
using DORROVIA.WHS.BusinessLogicLayer.admin.mastersControl;
using DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement;
using Xunit;

namespace WHS.Tests
{
    [Collection("Database")]
    public class RoleAndRightsTests
    {
        readonly bllRolesListing roles = new bllRolesListing();
        readonly bllApplyRights rights = new bllApplyRights();
        Common.AppResultSet result;

        long[] Rights(int id, string type)
        {
            var set = rights.getUserRoleRights(id, type, ref result);
            Make.Ok(result);
            // Sorted so the comparisons don't depend on the order the rows come back in.
            return set.Tables[0].Rows.Cast<DataRow>().Select(r => (long)r["RightsId"]).OrderBy(r => r).ToArray();
        }

        [Fact]
        public void RoleIsSavedEditedAndReadBack()
        {
            int id = Make.Role("Buyer");
            new bllCreateRole().saveRole(new bllCreateRole.structRole { Id = id, Name = "Chief buyer", Description = "buys", UserID = 2 }, ref result);
            Make.Ok(result);
            var row = roles.getRolesDetails(id, ref result).Tables[0].Rows[0];
            // The details give Status as the number 1, while the listing below shows it as the
            // text "Active".
            Assert.Equal(("Chief buyer", "buys", 1), ((string)row["Name"], (string)row["Description"], (int)row["Status"]));
            Assert.Equal("Active", Make.Row(roles.getAllRoles(ref result), "Id", (long)id)["Status"]);
        }

        [Fact]
        public void DeactivatedRoleLeavesTheActiveListOnlyAndTogglesBack()
        {
            int id = Make.Role("Seasonal");
            // Each call flips the status, so one call deactivates the role and a second one
            // reactivates it.
            roles.activeDeactiveRoles(id.ToString(), ref result);
            Make.Ok(result);
            // The role-creation and user-creation classes both list every role, inactive ones
            // included, while the rights screen lists only active roles.
            DataTable all = new bllCreateRole().getAllRoles(ref result);
            Make.Ok(result);
            Assert.Contains(all.Rows.Cast<DataRow>(), r => (long)r["Id"] == id && (int)r["Status"] == 0);
            Assert.Equal(all.Rows.Count, new bllCreateUser().getAllRoles(ref result).Rows.Count);
            Assert.Null(Make.Row(rights.getAllRoles(ref result), "Id", (long)id));
            Assert.Equal("DeActive", Make.Row(roles.getAllRoles(ref result), "Id", (long)id)["Status"]);

            roles.activeDeactiveRoles(id.ToString(), ref result);
            Assert.NotNull(Make.Row(rights.getAllRoles(ref result), "Id", (long)id));
        }

        [Fact]
        public void DeletedRoleIsGone()
        {
            int id = Make.Role("Temporary");
            roles.deleteRoles(id.ToString(), ref result);
            Make.Ok(result);
            Assert.Empty(roles.getRolesDetails(id, ref result).Tables[0].Rows);
        }

        [Fact]
        public void RightsListTheAdminScreensUnderTheirMenus()
        {
            var all = rights.getAllRights(ref result);
            Make.Ok(result);
            // The rights list holds eleven entries. Top-level menus have ParentRightsId 0, and the
            // screens under them point at their menu's Id.
            Assert.Equal(11, all.Tables[0].Rows.Count);
            Assert.Equal(0L, Make.Row(all, "Name", "Catalogue")["ParentRightsId"]);
            Assert.Equal(Make.Row(all, "Name", "Catalogue")["Id"], Make.Row(all, "Name", "Product Listing")["ParentRightsId"]);
        }

        [Fact]
        public void RoleRightsReplaceTheRightsOfItsUsers()
        {
            int roleId = Make.Role("Packer");
            int userId = Make.User("packer1", roleId);
            // Role id 0 gives a user with no role, so the role's rights must not reach this user.
            int otherId = Make.User("other1", 0);
            rights.saveUserRights(userId, "5", ref result);
            rights.saveUserRights(otherId, "6,7", ref result);
            Make.Ok(result);

            // Saving the role's rights replaces its user's rights, so that user's earlier "5" is
            // gone while the other user's "6,7" stays.
            rights.saveRoleRights(roleId, "1,2", ref result);
            Make.Ok(result);
            Assert.Equal(new long[] { 1, 2 }, Rights(roleId, "R"));
            Assert.Equal(new long[] { 1, 2 }, Rights(userId, "U"));
            Assert.Equal(new long[] { 6, 7 }, Rights(otherId, "U"));

            // An empty list clears all of the user's rights.
            rights.saveUserRights(otherId, "", ref result);
            Make.Ok(result);
            Assert.Empty(Rights(otherId, "U"));
        }

        [Fact]
        public void BadRoleRightsChangeNothingAndEmptyOnesClearTheRoleAndItsUsers()
        {
            int roleId = Make.Role("Cleaner");
            int userId = Make.User("cleaner1", roleId);
            rights.saveRoleRights(roleId, "3", ref result);
            Make.Ok(result);

            // A list with a non-numeric entry fails and leaves the role's rights untouched.
            rights.saveRoleRights(roleId, "4,x", ref result);
            Assert.False(result.success);
            Assert.Equal(new long[] { 3 }, Rights(roleId, "R"));

            // An empty list clears both the role and every user holding that role.
            rights.saveRoleRights(roleId, "", ref result);
            Make.Ok(result);
            Assert.Empty(Rights(roleId, "R"));
            Assert.Empty(Rights(userId, "U"));
        }
    }
}
