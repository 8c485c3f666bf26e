/*
 * Tests user records through the API and the database: reading by list and key, creating,
 * patching, and the refusals. Created users are checked in the database for several things. The
 * password must be encrypted and decrypt back with UserCipher. FULL_NAME must be joined from the
 * trimmed names. The access rows must match the access templates of the user's type.
 */
using System.Linq;
using Common.Utils;
using Xunit;

namespace SolneLia.Tests
{
    public class UsersTests
    {
        // The key pair UserController stores USERS.PASSWORD with.
        private static readonly Encryption UserCipher = new Encryption("<encryption-key>", "<encryption-password>");

        /// <summary>
        /// Creates a user of the given type with the fields the create rules require, deriving
        /// USERNAME from the identifier, so U3CREATE logs in as U3CREATE_LOGIN. GIVEN_NAME is sent
        /// padded, and the tests expect it stored as "Uma".
        /// </summary>
        private static long CreateUser(string identifier, int userType)
        {
            var json = Api.Send("POST", "User", new
            {
                IDENTIFIER = identifier,
                USERNAME = identifier + "_LOGIN",
                PASSWORD = "first-secret",
                GIVEN_NAME = " Uma ",
                SURNAME = "User",
                EMAIL_ADDRESS = "uma@example.com",
                USER_TYPE = userType
            }).Expect(201);
            return (long) json["ID"];
        }

        [Fact]
        public void UsersListAndByKey()
        {
            // The filter on USERNAME OPTOM must match exactly one user, key 300, and key 399 is
            // expected to have no row.
            var list = Api.Send("GET", "Users?$filter=USERNAME eq 'OPTOM'").Expect(200);
            Assert.Single(list["value"]);
            Assert.Equal(300, (long) list["value"][0]["ID"]);
            var json = Api.Send("GET", "Users(301)").Expect(200);
            Assert.Equal("DSP1", (string) json["IDENTIFIER"]);
            Assert.Equal(2, (int) json["USER_TYPE"]);
            Api.Send("GET", "Users(399)").Expect(404);
        }

        [Fact]
        public void UserCreatedWithEncryptedPasswordAndAccessFromTheTemplatesOfItsType()
        {
            long id = CreateUser("U3CREATE", 2);

            var json = Api.Send("GET", $"Users({id})").Expect(200);
            Assert.Equal("U3CREATE_LOGIN", (string) json["USERNAME"]);
            Assert.Equal("Uma", (string) json["GIVEN_NAME"]);
            Assert.Equal("uma@example.com", (string) json["EMAIL_ADDRESS"]);
            Assert.Equal("DEMO", (string) json["USER_ADDED"]);
            using (var db = Api.Db())
            {
                var user = db.USERS.Find(id);
                Assert.NotEqual("first-secret", user.PASSWORD);
                // The stored password differs from the plain text yet decrypts back to it with the
                // same key pair, so it is stored encrypted and reversible.
                Assert.Equal("first-secret", UserCipher.Decrypt(user.PASSWORD));
                // FULL_NAME joins the trimmed given name and the surname with one space: " Uma "
                // and "User" give "Uma User".
                Assert.Equal("Uma User", user.FULL_NAME);

                // Both sides become screen-code-to-access maps, so the comparison ignores row
                // order. NotEmpty comes first so that two empty maps can't pass as equal.
                var access = db.USERACCESSes.Where(a => a.USERID == id).ToDictionary(a => a.SCREENCODE, a => a.ACCESS);
                var templates = db.USER_ACCESS_TEMPLATES.Where(t => t.USER_TYPE == 2).ToDictionary(t => t.SCREENCODE, t => t.ACCESS);
                Assert.NotEmpty(access);
                Assert.Equal(templates, access);
            }
        }

        [Fact]
        public void UserPatchChangesTheFieldsSentAndReEncryptsOnlyASentPassword()
        {
            long id = CreateUser("U3PATCH", 1);
            // The encrypted value is captured before any PATCH so it can be compared afterward.
            string stored;
            using (var db = Api.Db())
                stored = db.USERS.Find(id).PASSWORD;

            Assert.Equal(id, (long) Api.Send("PATCH", $"User({id})", new { SURNAME = "Renamed" }).Expect(202)["ID"]);
            using (var db = Api.Db())
            {
                var user = db.USERS.Find(id);
                Assert.Equal("Renamed", user.SURNAME);
                Assert.Equal("Uma", user.GIVEN_NAME);
                // A PATCH without PASSWORD leaves the stored cipher text exactly as it was.
                Assert.Equal(stored, user.PASSWORD);
                Assert.Equal("DEMO", user.USER_EDITED);
            }

            Api.Send("PATCH", $"User({id})", new { PASSWORD = "second-secret" }).Expect(202);
            using (var db = Api.Db())
                Assert.Equal("second-secret", UserCipher.Decrypt(db.USERS.Find(id).PASSWORD));

            Api.Send("PATCH", "User(399)", new { SURNAME = "Nobody" }).Expect(404);
        }

        [Fact]
        public void UserWithARequiredFieldMissingOrAValueNotAllowedIsRefused()
        {
            var missing = Api.Send("POST", "User", new { IDENTIFIER = "U3BAD", USERNAME = "U3BAD", PASSWORD = "x", SURNAME = "Bad", USER_TYPE = 2 }).Expect(400);
            Assert.Equal("201", (string) missing["error"]["code"]);
            // The error message names the missing field.
            Assert.Contains("GIVEN_NAME", (string) missing["error"]["message"]);

            // USER_TYPE must be one of StaticReferenceIdController.GetUserTypes.
            Api.Send("POST", "User", new { IDENTIFIER = "U3BAD", USERNAME = "U3BAD", PASSWORD = "x", GIVEN_NAME = "B", SURNAME = "Bad", USER_TYPE = 9 }).Expect(400);
            // An IDENTIFIER already used.
            Api.Send("POST", "User", new { IDENTIFIER = "OPT1", USERNAME = "U3BAD", PASSWORD = "x", GIVEN_NAME = "B", SURNAME = "Bad", USER_TYPE = 2 }).Expect(400);
            // A PATCH that empties a required field.
            Api.Send("PATCH", "User(301)", new { SURNAME = "" }).Expect(400);

            // None of the refused creates, which all used USERNAME U3BAD, may have left a row
            // behind.
            using (var db = Api.Db())
                Assert.False(db.USERS.Any(u => u.USERNAME == "U3BAD"));
        }
    }
}
