/*
 * Fixes the text each licence and user entry shows. It also fixes which fields make two entries
 * equal, because expanded and selected state are found by looking up the newly built objects in
 * dictionaries keyed by the old ones.
 */
using System.Collections.Generic;
using SoftwareManager.TabControl.Tabs;
using Xunit;

namespace SoftwareManager.Tests
{
    /// <summary>
    /// The licence tree is rebuilt from fresh LicenseData and User objects on every refresh.
    /// </summary>
    public class LicenseTreeTests
    {
        [Fact]
        public void TextsShowEachKindOfEntry()
        {
            // The number shown is Count minus Used: 10 - 3 gives 7.
            Assert.Equal("Mill - 7/10 Licenses", new LicenseData { Name = "Mill", Count = 10, Used = 3 }.ToString());

            // A dummy user shows three spaces even though its names are set.
            Assert.Equal("   ", new User { UserName = "ann", ComputerName = "pc1", IsDummy = true }.ToString());
            // A virtual client with a non-empty IP address shows the address instead of the name.
            // The reservation suffix is left out even though IsReservation is true.
            Assert.Equal("10.0.0.9 (Virtual Client)", new User { UserName = "ann", ComputerName = "pc1", IPAddress = "10.0.0.9", IsVirtual = true, IsReservation = true }.ToString());
            // An empty IP address makes a virtual client fall back to the user name.
            Assert.Equal("ann (Virtual Client)", new User { UserName = "ann", ComputerName = "pc1", IPAddress = "", IsVirtual = true }.ToString());
            Assert.Equal("ann on pc1 (Using Reservation)", new User { UserName = "ann", ComputerName = "pc1", IPAddress = "", IsReservation = true }.ToString());
            // An empty computer name drops the " on ..." part.
            Assert.Equal("Reservation (Using Reservation)", new User { UserName = "Reservation", ComputerName = "", IPAddress = "", IsReservation = true }.ToString());
            Assert.Equal("ann on pc1", new User { UserName = "ann", ComputerName = "pc1", IPAddress = "" }.ToString());
        }

        [Fact]
        public void ExpansionAndSelectionCarryOverToTheRebuiltEntries()
        {
            var expanded = new Dictionary<LicenseData, bool> { { new LicenseData { Name = "Mill", Count = 10, Used = 3 }, true } };
            var selected = new Dictionary<User, bool> { { new User { UserName = "ann", ComputerName = "pc1", IPAddress = "" }, true } };

            // New usage, the same licence.
            Assert.True(expanded.ContainsKey(new LicenseData { Name = "Mill", Count = 10, Used = 5 }));
            // A different Count or Name gives a different key. Equality and hashing depend on Name
            // and Count and ignore Used, so a change in usage keeps a licence expanded.
            Assert.False(expanded.ContainsKey(new LicenseData { Name = "Mill", Count = 12, Used = 3 }));
            Assert.False(expanded.ContainsKey(new LicenseData { Name = "Lathe", Count = 10, Used = 3 }));

            // Now through a reservation, the same user on the same computer.
            Assert.True(selected.ContainsKey(new User { UserName = "ann", ComputerName = "pc1", IPAddress = "10.0.0.9", IsReservation = true }));
            // User equality covers UserName and ComputerName and ignores IPAddress and
            // IsReservation. A different computer makes a different user.
            Assert.False(selected.ContainsKey(new User { UserName = "ann", ComputerName = "pc2", IPAddress = "" }));
        }
    }
}
