/*
 * Exercises two REST classes against a StandIn with a session open. WRestDocumentsSearch adds
 * query terms and checks the ids and version it returns. WRestAppExtension uploads a zip twice,
 * then downloads it to compare bytes. An unknown library or extension surfaces as a WebException
 * from Get.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using weldaVo.iwObjects;
using Xunit;

namespace Work.Tests
{
    public class RestTests
    {
        [Fact]
        public void DocumentsSearchFindsMatchingProfiles()
        {
            using (var standIn = new StandIn())
            using (standIn.Session())
            {
                var search = new WRestDocumentsSearch("ACTIVE");
                search.Query.Add("name", "memo");
                // The name query "memo" matches both versions of document 12, in version order.
                Assert.Equal(new[] { "ACTIVE!12.1", "ACTIVE!12.2" }, search.Get().Items.Select(d => d.Id));

                // Query terms add up: with comments "revised" as well, only version 2 still
                // matches.
                search.Query.Add("comments", "revised");
                Assert.Equal(2, search.Get().Items.Single().Version);

                var unknownLibrary = new WRestDocumentsSearch("NOPE");
                // A library the server doesn't know makes Get throw WebException rather than
                // return an empty list.
                Assert.Throws<WebException>(() => unknownLibrary.Get());
            }
        }

        [Fact]
        public void AppExtensionUploadsAndDownloadsItsPackage()
        {
            using (var standIn = new StandIn())
            using (standIn.Session())
            {
                // The package is a zip whose only entry is a manifest naming the extension.
                var zip = Path.Combine(standIn.Data, "stamp.zip");
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                    using (var writer = new StreamWriter(archive.CreateEntry("manifest.json").Open()))
                        writer.Write("{\"name\":\"stamp\"}");

                var extension = new WRestAppExtension("ACTIVE", "stamp");
                // The first upload creates the extension as enabled, at version 1.
                var put = extension.Put(zip).Item;
                Assert.Equal("stamp", put.Id);
                Assert.Equal("enabled", put.Status);
                Assert.Equal(1, put.Version);
                // Uploading the same package again raises the version to 2 instead of failing.
                Assert.Equal(2, extension.Put(zip).Item.Version);

                var got = extension.Get().Item;
                var copy = Path.Combine(standIn.Data, "copy.zip");
                // DownloadUrl comes from Get, and the downloaded bytes must equal the uploaded
                // zip.
                extension.Download(got.DownloadUrl, copy);
                Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(copy));

                // Get on an extension never uploaded throws WebException.
                Assert.Throws<WebException>(() => new WRestAppExtension("ACTIVE", "missing").Get());
            }
        }
    }
}
