/*
 * Tests for the start-up resources and for sign-in. They cover the static reference answer, the
 * branch list and its edits, and how credentials and each user's access list decide between 200
 * and 401. Api.Client builds clients from a user name and password, or from null for no
 * credentials. Api.AddApiUser seeds a user and its access entries before the request is sent.
 */
using System.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    /// <summary>
    /// The exact version strings are pinned, so any change to them in the service must be matched
    /// here.
    /// </summary>
    public class StaticReferenceTests
    {
        [Fact]
        public void StaticReferenceGivesVersionsAndTheDatabaseProgramVersion()
        {
            var json = Api.Send("GET", "StaticReference").Expect(200);
            Assert.Equal("Lanlazo Touch API", (string) json["NAME"]);
            Assert.Equal("2.12.19", (string) json["API_VERSION"]);
            Assert.Equal("4.2.0", (string) json["OT_VERSION"]);
            Assert.Equal("4.0.0", (string) json["MIN_OT_VERSION"]);
            // The publisher is checked only for being present.
            Assert.False(string.IsNullOrEmpty((string) json["PUBLISHER"]));
        }
    }

    public class BranchTests
    {
        [Fact]
        public void BranchesListWithQueryOptions()
        {
            // A filter, a sort and a count go in one query; the count shows that the filter
            // matched a single branch.
            var json = Api.Send("GET", "Branches?$filter=IDENTIFIER eq 'EAST'&$orderby=NAME desc&$count=true").Expect(200);
            Assert.Equal(1, (int) json["@odata.count"]);
            Assert.Equal("Eastside Optometry", (string) json["value"][0]["NAME"]);
        }

        [Fact]
        public void BranchByKey()
        {
            var json = Api.Send("GET", "Branches(2)").Expect(200);
            Assert.Equal("EAST", (string) json["IDENTIFIER"]);
            Api.Send("GET", "Branches(999)").Expect(404);
        }

        [Fact]
        public void BranchPatchChangesOnlyTheFieldsSent()
        {
            // Edits go to the singular Branch set and reads to Branches; PATCH answers 202 with
            // the branch ID.
            var json = Api.Send("PATCH", "Branch(1)", new { PHONE = "02 9999 1234" }).Expect(202);
            Assert.Equal(1, (int) json["ID"]);
            using (var db = Api.Db())
            {
                var branch = db.BRANCHes.Find(1L);
                Assert.Equal("02 9999 1234", branch.PHONE);
                // NAME was not sent, so it keeps its seeded value.
                Assert.Equal("Main Street Optometry", branch.NAME);
            }
        }

        [Fact]
        public void BranchPatchWithEmptyNameIsRefused()
        {
            var json = Api.Send("PATCH", "Branch(1)", new { NAME = "" }).Expect(400);
            // An empty required field is refused with code 201, the same code a PUT missing a
            // required field gets in the stock item tests.
            Assert.Equal("201", (string) json["error"]["code"]);
        }
    }

    public class AuthenticationTests
    {
        [Fact]
        public void MissingOrWrongCredentialsAnswer401()
        {
            // A request with no credentials at all gives code 100.
            Assert.Equal("100", (string) Api.Send("GET", "Branches", client: Api.Client(null)).Expect(401)["error"]["code"]);
            Api.Send("GET", "Branches", client: Api.Client("NOBODY", "x")).Expect(401);
            // A wrong password is refused even for StaticReference, which needs no access entry.
            Api.Send("GET", "StaticReference", client: Api.Client(Api.User, "wrong")).Expect(401);
        }

        [Fact]
        public void DisabledUserAnswers401()
        {
            Api.AddApiUser("SLEEPER", "pw", false, new API_ACCESS_LIST { RESOURCE_CODE = "001", SET_READ = true });
            // The user holds read access to resource 001, so the 102 comes from the user being
            // disabled (the false argument).
            Assert.Equal("102", (string) Api.Send("GET", "Branches", client: Api.Client("SLEEPER", "pw")).Expect(401)["error"]["code"]);
        }

        [Fact]
        public void ResourceMissingFromAccessListOrWithFlagOffAnswers401()
        {
            // READER has an entry for 001 with SET_READ left unset, which gives 103; STRANGER has
            // no entries at all.
            Api.AddApiUser("READER", "pw", true, new API_ACCESS_LIST { RESOURCE_CODE = "001" });
            Api.AddApiUser("STRANGER", "pw", true);
            Assert.Equal("103", (string) Api.Send("GET", "Branches", client: Api.Client("READER", "pw")).Expect(401)["error"]["code"]);
            Api.Send("GET", "Branches", client: Api.Client("STRANGER", "pw")).Expect(401);
            // Resource 000 needs no entry in the access list.
            Api.Send("GET", "StaticReference", client: Api.Client("STRANGER", "pw")).Expect(200);
        }

        [Fact]
        public void UserNameMatchesWhateverItsCase()
        {
            // Both letter cases reach the same user with the same password.
            Api.Send("GET", "Branches", client: Api.Client("demo", Api.Password)).Expect(200);
            Api.Send("GET", "Branches", client: Api.Client("Demo", Api.Password)).Expect(200);
        }
    }
}
