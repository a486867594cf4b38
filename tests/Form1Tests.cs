using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NicovideoUtil;
using StandIn;
using Xunit;

namespace Mikumiku.Tests
{
    /// <summary>
    /// Runs the jobs through Form1 as a user does, against the stand-in for the video site and the wiki, each test
    /// in a new working folder.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        private static readonly NicoStandIn standIn = new NicoStandIn(0);
        private const string Mylist = "http://www.nicovideo.jp/api/mylist/list?group_id=1";
        private readonly string home = Environment.CurrentDirectory;
        private readonly Form1 form = new Form1();
        private readonly List<string> statuses = new List<string>();

        public Form1Tests()
        {
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", standIn.Port);
            // A new container so that no session cookie from an earlier test reaches this one;
            // each test starts logged out.
            Nicovideo.LoginCookie = new CookieContainer();
            // Files are written and checked by relative names, so each test's output lands in its
            // own empty folder.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            form.Show();
            // Click waits only for the last status, so the ones in between are kept here for the
            // asserts.
            Status.TextChanged += (s, e) => statuses.Add(Status.Text);
        }

        public void Dispose()
        {
            form.Dispose();
            Environment.CurrentDirectory = home;
        }

        private ToolStripItem Status
        {
            get { return ((StatusStrip)Find("statusStrip1")).Items["toolStripStatusLabel1"]; }
        }

        private Control Find(string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        private void Click(string button, string lastStatus)
        {
            ((Button)Find(button)).PerformClick();
            // Waits up to 60 seconds for the final status and pumps messages meanwhile so the form
            // can update it; on timeout the failure shows the status it stopped at.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (Status.Text != lastStatus)
            {
                Assert.True(DateTime.Now < end, "status: " + Status.Text);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void Login(string password = "mikumiku39")
        {
            Find("idText").Text = "miku@example.com";
            Find("passText").Text = password;
            Click("button4", "ログイン完了");
        }

        private void ChooseList(string text, string radioButton)
        {
            Find("listText").Text = text;
            ((RadioButton)Find(radioButton)).Checked = true;
        }

        private static byte[] Data(string folder, string file)
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", folder, file));
        }

        [Fact]
        public void FileNameIsTheIdWithSwfForNmAndFlvForTheRest()
        {
            Assert.Equal("sm9flv", form.getFileName("sm9"));
            Assert.Equal("nm5swf", form.getFileName("nm5"));
        }

        [Fact]
        public void OnlyTheRightPairLogsIn()
        {
            Login("wrong");
            Assert.Contains("NOAUTH", form.getHttp(Mylist, Nicovideo.LoginCookie));
            Login();
            Assert.Contains("\"status\":\"ok\"", form.getHttp(Mylist, Nicovideo.LoginCookie));
        }

        [Fact]
        public void DownloadSavesTheMylistsVideosSkippingTheGoneOneAndThoseThere()
        {
            Login();
            File.WriteAllText("sm77flv", "kept");
            ChooseList("1", "radioButton1");
            Click("button1", "動画ダウンロード完了！");
            Assert.Equal(Data("video", "sm9"), File.ReadAllBytes("sm9flv"));
            Assert.Contains("sm40のダウンロード中二エラーが発生しました。", statuses);
            Assert.False(File.Exists("sm40flv"));
            Assert.Equal(Data("video", "nm5"), File.ReadAllBytes("nm5swf"));
            Assert.Equal("kept", File.ReadAllText("sm77flv"));
            Assert.Throws<WebException>(() => form.getHttp("http://www.nicovideo.jp/api/mylist/nothing", Nicovideo.LoginCookie));
        }

        [Fact]
        public void DownloadFromATagSearchTakesBothPagesAndStopsAtTheCountEvenWithNoMatch()
        {
            Login();
            ChooseList("初音ミク", "radioButton2");
            Click("button1", "動画ダウンロード完了！");
            Assert.Equal(4, statuses.Count(s => s.EndsWith("のダウンロード開始")));
            Assert.Equal(new[] { "nm5swf", "sm77flv", "sm9flv" }, Directory.GetFiles(".").Select(Path.GetFileName).OrderBy(f => f));
            ChooseList("no-such-tag", "radioButton2");
            Click("button1", "動画ダウンロード完了！");
            // A tag with no match starts no download, so the count stays at 4.
            Assert.Equal(4, statuses.Count(s => s.EndsWith("のダウンロード開始")));
        }

        [Fact]
        public void ThumbnailsAreSavedUnderTheVideoId()
        {
            Login();
            ChooseList("1", "radioButton1");
            Click("button2", "サムネイルダウンロード完了！");
            foreach (string id in new[] { "sm9", "sm40", "nm5", "sm77" })
            {
                Assert.Equal(Data("thumb", id + ".jpg"), File.ReadAllBytes(id + ".jpg"));
            }
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            Login();
            Assert.NotNull(FlvInfo.Create("sm9").FlvUrl);
            form.Logout();
            Assert.Null(FlvInfo.Create("sm9").FlvUrl);
        }

        [Fact]
        public void Id3TagsWriteTheChosenPageOrElseThePlaceholderForEachVideo()
        {
            ChooseList("初音ミク", "radioButton2");
            // The click returns only after the choice window closes, so this timer, ticking in
            // that window's message loop, picks the second entry and closes it.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form choice = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (choice == null) return;
                timer.Stop();
                choice.Controls.OfType<ListView>().Single().Items[1].Selected = true;
                choice.Close();
            };
            timer.Start();
            ((Button)Find("button3")).PerformClick();
            timer.Dispose();
            // Videos with no chosen page get the placeholder: the title twice and empty fields
            // after it.
            Assert.Equal(new[]
            {
                "sm9,春の歌,ミクの歌ってみた,ミクP,ミクP,ミクP,初音ミク,桜が咲いた<BR>春が来た<BR>歌おうよ",
                "nm5,ループの歌 (リミックス),ミクのループ,ループP,ループP,リミックスP,初音ミク,回る回る<BR>もっと回る",
                "sm40,消えた動画,消えた動画,,,,,",
                "sm77,ミクのインスト,ミクのインスト,,,,,",
            }, File.ReadAllLines("mp3list.txt", Encoding.GetEncoding("shift_jis")));
        }
    }
}
