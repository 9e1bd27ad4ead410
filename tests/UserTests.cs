/*
 * Checks user management through the user listing and create classes: creating, editing, toggling,
 * ending sessions and deleting users, then reading them back from the listing or the details. The
 * last test feeds each delete or toggle method id text that is not a list of numbers and expects
 * the matching refusal message.
 */
using System;
using DORROVIA.WHS.BusinessLogicLayer;
using DORROVIA.WHS.BusinessLogicLayer.admin.catalogue;
using DORROVIA.WHS.BusinessLogicLayer.admin.mastersControl;
using DORROVIA.WHS.BusinessLogicLayer.admin.UserManagement;
using Xunit;

namespace WHS.Tests
{
    [Collection("Database")]
    public class UserTests
    {
        readonly bllUserListing listing = new bllUserListing();
        Common.AppResultSet result;

        [Fact]
        public void CreatedUserIsListedWithRoleAndStatusThenEdited()
        {
            int roleId = Make.Role("Clerk");
            int id = Make.User("clerk1", roleId);
            var row = Make.Row(listing.getAllUsers(ref result), "Id", (long)id);
            // The listing joins first and last name with a space, shows status as text and the
            // role by name, and gives Locked as a bool.
            Assert.Equal(("Ann clerk1", "Active", "Clerk", false), ((string)row["Name"], (string)row["Status"], (string)row["Role"], (bool)row["Locked"]));

            var edited = Make.UserFields("clerk1", roleId);
            // Setting Id makes saveUser update this user instead of adding a new one.
            edited.Id = id;
            edited.FirstName = "Anna";
            edited.Status = 0;
            new bllCreateUser().saveUser(edited, ref result);
            Make.Ok(result);
            row = Make.Row(listing.getAllUsers(ref result), "Id", (long)id);
            Assert.Equal(("Anna clerk1", "DeActive"), ((string)row["Name"], (string)row["Status"]));
            Assert.Equal("Anna", new bllCreateUser().getUserDetails(id, ref result).Rows[0]["FirstName"]);
        }

        [Fact]
        public void TogglesFlipEachTime()
        {
            string id = Make.User("toggle1", 0).ToString();
            // Each pass toggles both status and lock once, so the first pass gives deactivated and
            // locked, and the second gives active and unlocked.
            foreach (var expected in new[] { ("DeActive", true), ("Active", false) })
            {
                listing.activeDeactiveUser(id, ref result);
                Make.Ok(result);
                listing.lockUnlockUser(id, ref result);
                Make.Ok(result);
                var row = Make.Row(listing.getAllUsers(ref result), "LoginId", "toggle1");
                Assert.Equal(expected, ((string)row["Status"], (bool)row["Locked"]));
            }
        }

        [Fact]
        public void EndedSessionIsLoggedOut()
        {
            int id = Make.User("session1", 0);
            // One second earlier, so a LogoutTime stamped within the same second still passes.
            DateTime before = DateTime.Now.AddSeconds(-1);
            listing.endUserSession(id.ToString(), ref result);
            Make.Ok(result);
            var details = new bllCreateUser().getUserDetails(id, ref result).Rows[0];
            Assert.False((bool)details["LoggedIn"]);
            Assert.True((DateTime)details["LogoutTime"] >= before);
        }

        [Fact]
        public void DeletedUserIsGone()
        {
            int id = Make.User("gone1", 0);
            listing.deleteUser(id.ToString(), ref result);
            Make.Ok(result);
            Assert.Null(Make.Row(listing.getAllUsers(ref result), "Id", (long)id));
        }

        [Fact]
        public void IdsThatAreNotNumbersAreRefused()
        {
            var roles = new bllRolesListing();
            // Covers spaces, letters, an empty string, null, a trailing semicolon, a bad entry in
            // a list and a bracket; each must give its own class's message.
            var checks = new (Action Call, string Message)[]
            {
                (() => listing.deleteUser("1 OR 1=1", ref result), "Invalid user id."),
                (() => listing.activeDeactiveUser("x", ref result), "Invalid user id."),
                (() => listing.lockUnlockUser("", ref result), "Invalid user id."),
                (() => listing.endUserSession(null, ref result), "Invalid user id."),
                (() => roles.deleteRoles("x", ref result), "Invalid role id."),
                (() => roles.activeDeactiveRoles("1;", ref result), "Invalid role id."),
                (() => new bllCreateCategory().deleteCategories("1,x", ref result), "Invalid category id."),
                (() => new bllProductListing().deleteProduct("1)", ref result), "Invalid product id."),
            };
            foreach (var (call, message) in checks)
            {
                // Reset to success before each call, so the refusal must be written by that call
                // and not left over from the previous one.
                result = new Common.AppResultSet { success = true };
                call();
                Assert.Equal((false, message), (result.success, result.message));
            }
        }
    }
}
