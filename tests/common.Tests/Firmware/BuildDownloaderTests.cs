using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BuildServerStandIn;
using common.Properties;
using common.Utilities;
using Xunit;

namespace common.Tests.Firmware
{
    public class BuildDownloaderTests
    {
        [Fact]
        public async Task TheLastBuildsArtifactsAreListedAndAnImageFetched()
        {
            using (var server = new BuildServer())
            {
                var image = GsBin.Image("GS01 SIL2-GS01-3.6.0.0-FullDiag", "3.6.0.0");
                // The first build holds a FullDiag image too, of an older version, so the later
                // lookups show that only the last build's artifacts count.
                server.AddBuild("GS01", ("out/GS01-SIL2-FullDiag.gsbin", GsBin.File(GsBin.Image("old", "3.5.0.0"))));
                server.AddBuild("GS01", ("out/GS01-SIL2.gsbin", GsBin.File(GsBin.Image("GS01 SIL2-GS01-3.6.0.0", "3.6.0.0"))),
                    ("out/GS01-SIL2-FullDiag.gsbin", GsBin.File(image)), ("build.log", Encoding.ASCII.GetBytes("ok")));

                // The pattern drops build.log; the two images come back in the order they were
                // added to the build.
                var urls = await BuildDownloader.GetArtifactsAsync(server.JobUrl("GS01").ToString(), new Regex(@"\.gsbin$"));
                Assert.Equal(new[] { "out/GS01-SIL2.gsbin", "out/GS01-SIL2-FullDiag.gsbin" },
                    urls.Select(url => new Uri(server.JobUrl("GS01"), "lastSuccessfulBuild/artifact/").MakeRelativeUri(url).ToString()));

                // A second job that the /GS01/ pattern must leave out of the list.
                server.AddBuild("Tools");
                var buildServer = CommonSettings.Default.BuildServer;
                CommonSettings.Default.BuildServer = server.Url.ToString();
                try
                {
                    Assert.Equal(new[] { server.JobUrl("GS01").ToString() }, await BuildDownloader.ListJobsAsync(new Regex("/GS01/")));

                    // a job's firmware found by its path on the server of the settings, by the default "FullDiag" selector
                    var fullDiag = await BuildDownloader.GetDownloadUrlAsync("GS01/lastSuccessfulBuild/");
                    Assert.Equal(urls.Single(url => url.AbsolutePath.Contains("FullDiag")), fullDiag);
                    // No artifact matches "Rev2"; ThrowsAsync checks the exact type, so the
                    // failure must be a plain Exception.
                    await Assert.ThrowsAsync<Exception>(() => BuildDownloader.GetDownloadUrlAsync("GS01/lastSuccessfulBuild/", "Rev2"));

                    var firmware = new FirmwareInfo();
                    await firmware.DownloadFirmwareAsync(fullDiag);
                    Assert.Equal("GS01 SIL2-GS01-3.6.0.0-FullDiag", firmware.Version);
                    // Bytes is the bare image, without the .gsbin length prefix and the trailing
                    // CRC.
                    Assert.Equal(image, firmware.Bytes);
                }
                finally
                {
                    CommonSettings.Default.BuildServer = buildServer;
                }
            }
        }

        [Fact]
        public async Task APromotedBuildsArtifactsAreFound()
        {
            using (var server = new BuildServer())
            {
                server.AddBuild("GS01", ("GS01-a.gsbin", new byte[1]));
                server.AddBuild("GS01", ("GS01-b.gsbin", new byte[1]));
                server.AddBuild("GS01", ("GS01-c.gsbin", new byte[1]));
                // Build 2 of 3 gets the Release promotion, so the artifacts found must not be
                // those of the last build.
                server.Promote("GS01", "Release", 2);

                var promotions = await BuildDownloader.ListPromotionsForJobAsync(server.JobUrl("GS01").ToString());
                var urls = await BuildDownloader.GetArtifactsAsync(promotions.Single());

                // A promotion's artifacts are addressed through its build number rather than
                // through lastSuccessfulBuild.
                Assert.Equal(new[] { new Uri(server.BuildUrl("GS01", 2), "artifact/GS01-b.gsbin") }, urls);
            }
        }
    }
}
