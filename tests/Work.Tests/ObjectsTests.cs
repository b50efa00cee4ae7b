/*
 * Checks object types on their own: the ordering of WDatetimeComparer over documents and
 * workspaces, reading a WIPCOfflineListing with DataContractJsonSerializer, and reading
 * WPluginJsonProfiles with Json.NET, including an entry with missing fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Newtonsoft.Json;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Work.Tests
{
    public class ObjectsTests
    {
        [Fact]
        public void DatetimeComparerPutsNewestFirst()
        {
            var docs = new[]
            {
                new WDocument { Description = "old", EditDate = new DateTime(2026, 1, 1) },
                new WDocument { Description = "new", EditDate = new DateTime(2026, 6, 1) },
                new WDocument { Description = "mid", EditDate = new DateTime(2026, 3, 1) },
            };
            // A negative Compare result puts its first argument earlier, so sorting gives newest
            // first: new, mid, old.
            var comparer = new WDatetimeComparer();
            Array.Sort(docs, comparer);
            Assert.Equal(new[] { "new", "mid", "old" }, docs.Select(d => d.Description));

            // Two checked-out documents go by their checkout dates, not their edit dates.
            var a = new WDocument { IsCheckedOut = true, EditDate = new DateTime(2026, 6, 1), checkout_date = new DateTime(2026, 1, 1) };
            // b has the earlier edit date but the later checkout date, so b sorts first, which
            // shows that checkout dates decide here.
            var b = new WDocument { IsCheckedOut = true, EditDate = new DateTime(2026, 1, 1), checkout_date = new DateTime(2026, 6, 1) };
            Assert.True(comparer.Compare(b, a) < 0);

            var older = new WWorkspace { ActivityDate = new DateTime(2025, 1, 1) };
            var newer = new WWorkspace { ActivityDate = new DateTime(2026, 1, 1) };
            Assert.True(comparer.Compare(newer, older) < 0);
            // The older workspace still sorts ahead of document a, whose dates are all later, so
            // across these types the order is not by date alone.
            Assert.True(comparer.Compare(older, a) < 0);
        }

        [Fact]
        public void OfflineListingReadsItsMessage()
        {
            // The C# literal "\\\\" becomes the JSON escape "\\", which reads as a single
            // backslash, so the path comes out as C:\Work\a.docx. activity_type 0 reads as
            // OfflineListing.
            var json = "{\"type_full_name\":\"weldaVo.iwObjects.WIPCOfflineListing\",\"activity_type\":0,\"file\":{\"path\":\"C:\\\\Work\\\\a.docx\"}}";
            var serializer = new DataContractJsonSerializer(typeof(WIPCOfflineListing));
            var listing = (WIPCOfflineListing)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
            Assert.Equal(@"C:\Work\a.docx", listing.File.Path);
            Assert.Equal(WIPCActivityType.OfflineListing, listing.ActivityType);
        }

        [Fact]
        public void PluginJsonProfileReadsServerData()
        {
            var json = @"{""data"":[{""app-extensions-id"":""ext1"",""name"":""Stamp"",""version"":3,""status "":""enabled"",
                ""last_file_updated_date"":""2026-11-02T10:00:00Z"",""download_url"":""http://127.0.0.1/x.zip""},{""name"":""Bare""}]}";
            // The second entry has only a name, so its date keeps the DateTime default, MinValue.
            // ToUniversalTime makes the first entry's check independent of the DateTimeKind the
            // parser assigns to the trailing "Z".
            var profiles = JsonConvert.DeserializeObject<WPluginJsonProfiles>(json).Data;
            Assert.Equal(2, profiles.Length);
            Assert.Equal("ext1", profiles[0].Id);
            Assert.Equal(3, profiles[0].Version);
            Assert.Equal("enabled", profiles[0].Status);
            Assert.Equal(new DateTime(2026, 11, 2, 10, 0, 0, DateTimeKind.Utc), profiles[0].LastFileUpdatedDate.ToUniversalTime());
            Assert.Equal("http://127.0.0.1/x.zip", profiles[0].DownloadUrl);
            Assert.Equal(DateTime.MinValue, profiles[1].LastFileUpdatedDate);
        }
    }
}
