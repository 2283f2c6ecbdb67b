/*
 * Drives MainForm as a user would. It checks the area list under Japanese and English UI cultures,
 * and runs downloads against Samples.Server or against a port with nothing listening. Download
 * clicks the button and pumps messages until the button is enabled again. The worker's completion
 * handler, which re-enables the button, only runs when the form's message queue is processed.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using obberio.Properties;
using Xunit;

namespace obberio.Tests
{
    public class MainFormTests
    {
        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        // Clicks Download and pumps the window's messages until the worker has finished.
        private static Form Download(int times)
        {
            MainForm form = new MainForm();
            form.Show();
            Button download = (Button)Find(form, "btn_download");
            for (int i = 0; i < times; i++)
            {
                download.PerformClick();
                // After 30 seconds the loop stops even if the button is still disabled, so a stuck
                // download fails the assertions instead of hanging the test.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!download.Enabled && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            return form;
        }

        [Theory]
        [InlineData("ja-JP", "日本・アジア")]
        [InlineData("en-US", "JP + ASIA")]
        public void ListsAreasInTheUiLanguage(string culture, string first)
        {
            // Restored in finally so later tests run under the original culture.
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                using (MainForm form = new MainForm())
                {
                    ComboBox areas = (ComboBox)Find(form, "comboBox_area");
                    Assert.Equal(9, areas.Items.Count);
                    Assert.Equal(first, areas.Items[0]);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }

        [Fact]
        public void DownloadShowsConvertedRows()
        {
            // Shared between the two requests: the key request sets it and the zip request
            // encrypts with it, which works because DoWork always asks for the key first.
            string key = "";
            using (new Samples.Server(body =>
            {
                if (body == "area=0&cmd=key")
                {
                    // 32 hex digits padded with '#' to 256 characters; each download gets a new
                    // key, so the second run only succeeds if it decrypts with its own key.
                    key = Guid.NewGuid().ToString("N").PadRight(256, '#');
                    return Samples.Reply("SN\0", Encoding.ASCII.GetBytes(key));
                }
                // Encrypting with that key yields the bytes that DoWork's decryption turns back
                // into Samples.Hex.
                byte[] hex = Samples.Arcfour(key, Encoding.ASCII.GetBytes(Samples.Hex));
                return Samples.Reply("SN\0", Samples.Zip("Green_10.hex", hex));
            }))
            // a second download starts again from an empty work folder
            using (Form form = Download(2))
            {
                Assert.Equal(Resources.NOTICE_Firmware_Download_Complete, Find(form, "label_status").Text);
                // 100 comes from the progress requestZip reports through the worker.
                Assert.Equal(100, ((ProgressBar)Find(form, "progressBar1")).Value);
                string[] rows = Find(form, "textBox_prog").Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
                Assert.Equal(33, rows.Length);
                Assert.Equal(Samples.Row400, rows[16]);
            }
        }

        [Fact]
        public void DownloadWithoutServerReportsConnectionError()
        {
            // The proxy now points at a port with no listener, so the first request, for the key,
            // fails.
            Samples.NoServer();
            using (Form form = Download(1))
            {
                Assert.Equal(Resources.ERR_Server_Connect, Find(form, "label_status").Text);
                // On failure the text box keeps the empty text set by the click.
                Assert.Equal("", Find(form, "textBox_prog").Text);
            }
        }
    }
}
