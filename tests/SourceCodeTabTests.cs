using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class SourceCodeTabTests : IClassFixture<SiteFixture>
    {
        readonly SiteFixture site;
        public SourceCodeTabTests(SiteFixture site) { this.site = site; }

        string Source(string sample, string ext) => site.Get(sample + "/page/SourceHandler.axd?Ext=" + ext);

        [Fact]
        public void PageShowsTabStripScriptsStyleAndVersion()
        {
            var page = site.Get("2.0/Basic/page/Default.aspx");
            Assert.Contains("<table id=\"SourceTable\">", page);
            Assert.Contains("<td id=\"CssCell\"", page);
            Assert.Contains("onclick=\"ChangeHtmlFile(&#39;vb&#39;)\" src=\"/sfsamplesres//images/vbnet.gif\"", page);
            Assert.Contains("<div id='codediv'", page);
            Assert.Contains("src=\"/sfsamplesres/SourceTabHandler.js\"", page);
            Assert.Contains("SetHtmlFile('Tab');", page);
            Assert.Contains("resizeEventHandler(window,'resize',ChangeSize);", page);
            // samplebrowser.ini: UseGlobalStyleSheet=true, SampleResVirtualDirName=/sfsamplesres
            Assert.Contains("href=\"/sfsamplesres/style.css\"", page);
            Assert.Contains("Sample uses Syncfusion Assemblies Version xxxx , dated yyy EST", page);
        }

        [Fact]
        public void DescriptionHasFlagsSampleTextAndInstallNotes()
        {
            var ajax = Source("1.1/Ajax", "description");
            Assert.StartsWith("ajax$|CssNonExist$|XmlNonExist$|<p>The Ajax sample", ajax);
            Assert.Contains("[Note:]", ajax);
            Assert.DoesNotContain("In our 2.0 samples", ajax);

            // Asked after the Ajax sample: no flag of that request is left over.
            var basic = Source("2.0/Basic", "description");
            Assert.StartsWith("$|$|$|<p>The Basic sample", basic);
            Assert.Contains("(…Web/4.2/2.0 folder)", basic);
        }

        [Fact]
        public void SourcesAreServedByKindAndPathsOutsideAreRefused()
        {
            Assert.Equal("<br><pre>&lt;st:SourceTab id=\"Tab\" runat=\"server\" /&gt;</pre>", Source("2.0/Basic", "aspx"));
            Assert.Contains("class BasicPage", Source("2.0/Basic", "cs"));
            Assert.Contains("Partial Class BasicPage", Source("2.0/Basic", "vb"));
            Assert.Contains("h3 { color: navy; }", Source("2.0/Basic", "css"));
            Assert.Contains("&lt;items&gt;", Source("2.0/Basic", "xml"));

            Assert.Equal("<br>The requested source file could not be found.", Source("2.0/Basic", "/../../../../../web.config"));
            Assert.StartsWith("<br>Could not find file", Source("2.0/Basic", "txt"));
            Assert.Equal("<br>Index was outside the bounds of the array.", Source("1.1/Ajax", "css"));
        }

        [Fact]
        public void BrowserShowsDescriptionAndHidesFlaggedTabs()
        {
            var profile = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var chromium = Process.Start(new ProcessStartInfo("chromium",
                "--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update --disable-sync " +
                "--user-data-dir=" + profile + " --virtual-time-budget=5000 --dump-dom " + SiteFixture.Root + "1.1/Ajax/page/Default.aspx")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            chromium.ErrorDataReceived += (s, e) => { };
            chromium.BeginErrorReadLine();
            var dom = chromium.StandardOutput.ReadToEnd();
            chromium.WaitForExit();
            Directory.Delete(profile, true);

            Assert.Contains("<td id=\"VbCell\" style=\"width: 64px; display: none;\">", dom);
            Assert.Contains("<td id=\"XmlCell\" style=\"display: none;\">", dom);
            Assert.Matches("<div id=\"codediv\"[^>]*><p>The Ajax sample has no style sheet", dom);
        }
    }
}
