using Newtonsoft.Json.Linq;
using Xunit;

namespace SolneLia.Tests
{
    /// <summary>The read-only reference lists, read from the demo rows (IDs 300-399).</summary>
    public class ReferenceListsTests
    {
        // A list read with $filter must give exactly the row asked for, and that row by key too.
        private static JObject ReadFilteredAndByKey(string set, string filter, long key)
        {
            var list = Api.Send("GET", $"{set}?$filter={filter}&$count=true").Expect(200);
            Assert.Equal(1, (int) list["@odata.count"]);
            Assert.Equal(key, (long) list["value"][0]["ID"]);
            var item = Api.Send("GET", $"{set}({key})").Expect(200);
            Api.Send("GET", $"{set}(399)").Expect(404);
            return item;
        }

        [Fact]
        public void BusinessDetails()
        {
            var json = ReadFilteredAndByKey("BusinessDetails", "STATE eq 'NSW'", 1);
            Assert.Equal("Springfield Eyecare", (string) json["BUSINESS_NAME"]);
            Assert.Equal(1, (int) json["SOFTWARE_TYPE_ID"]);
        }

        [Fact]
        public void DispensersListOnlyUsersOfTypeTwo()
        {
            var json = ReadFilteredAndByKey("Dispensers", "IDENTIFIER eq 'DSP1'", 301);
            Assert.Equal("MAIN", (string) json["BRANCH_IDENTIFIER"]);
            Assert.False((bool) json["INACTIVE"]);
            // User 300 is an optometrist: not a dispenser.
            Api.Send("GET", "Dispensers(300)").Expect(404);
            Assert.Equal(0, (int) Api.Send("GET", "Dispensers?$filter=IDENTIFIER eq 'OPT3'&$count=true").Expect(200)["@odata.count"]);
        }

        [Fact]
        public void FrameConstructions()
        {
            Assert.Equal("Rimless", (string) ReadFilteredAndByKey("FrameConstructions", "IDENTIFIER eq 'RIMLESS'", 301)["NAME"]);
        }

        [Fact]
        public void FrameMaterials()
        {
            Assert.Equal("Metal", (string) ReadFilteredAndByKey("FrameMaterials", "IDENTIFIER eq 'METAL'", 300)["NAME"]);
        }

        [Fact]
        public void HealthFunds()
        {
            var json = ReadFilteredAndByKey("HealthFunds", "IDENTIFIER eq 'NIB'", 301);
            Assert.Equal("nib Health Funds", (string) json["NAME"]);
            Assert.Equal("13 14 63", (string) json["PHONE1"]);
        }

        [Fact]
        public void OrderCancelledReasons()
        {
            Assert.Equal("Wrong prescription", (string) ReadFilteredAndByKey("OrderCancelledReasons", "startswith(REASON, 'Wrong')", 301)["REASON"]);
        }

        [Fact]
        public void RecallTypes()
        {
            var json = ReadFilteredAndByKey("RecallTypes", "NO_MONTHS eq 24", 300);
            Assert.Equal("ROUTINE", (string) json["IDENTIFIER"]);
            Assert.Equal("Routine eye test", (string) json["DESCRIPTION"]);
        }

        [Fact]
        public void Sources()
        {
            Assert.Equal("Referral", (string) ReadFilteredAndByKey("Sources", "NAME eq 'Referral'", 301)["NAME"]);
        }

        [Fact]
        public void SpectacleLensAddonsDescriptions()
        {
            var json = ReadFilteredAndByKey("SpectacleLensAddonsDescriptions", "SINGLE_HEALTH_FUND eq '520'", 300);
            Assert.Equal("540", (string) json["MULTI_HEALTH_FUND"]);
            Assert.Equal("Tint", (string) json["DESCRIPTION"]);
        }

        [Fact]
        public void VoucherTypes()
        {
            var json = ReadFilteredAndByKey("VoucherTypes", "AMOUNT eq 50", 300);
            Assert.Equal("Gift voucher $50", (string) json["VOUCHER_TYPE"]);
        }

        [Fact]
        public void PatientCategories()
        {
            Assert.Equal("Staff member", (string) ReadFilteredAndByKey("PatientCategories", "IDENTIFIER eq 'STAFF'", 301)["NAME"]);
        }
    }
}
