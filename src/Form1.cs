/*
 * Fetches a list of videos from either a mylist group or a tag search, depending on which radio
 * button is checked, and then acts on each entry. The actions are downloading the video files in
 * the background, saving thumbnails, or looking each video up on a wiki and writing song credits
 * and lyrics to a text file. All three actions get their list the same way: getTagList or
 * getMylist reads JSON through getHttp, using the cookie container held by Nicovideo. The login
 * button fills that container, so it is meant to run before the list-based actions. Progress and
 * results are shown in the status-strip label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Codeplex.Data;
using NicovideoUtil;
using System.Net;
using System.Text.RegularExpressions;

namespace Mikumiku
{
    public partial class Form1 : Form
    {
        
        public Form1()
        {
            // Builds the designer layout, in which the mylist radio button starts checked.
            InitializeComponent();
        }

        /// <summary>
        /// Fetches the list on the UI thread, then hands the per-video downloads to a
        /// BackgroundWorker.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Turned back on only in RunWorkerCompleted, so a second batch cannot start while one
            // is running.
            button1.Enabled = false;
            VideoItem[] mylist = null;

            if (radioButton2.Checked)
            {
                // getTagList appends "&page=N" to this URL, which works because the URL already
                // carries a query string.
                mylist = getTagList("http://ext.nicovideo.jp/api/search/tag/" + listText.Text + "?mode=watch&order=d&sort=n", Nicovideo.LoginCookie);
            }
            else if (radioButton1.Checked)
            {
                // Here the text box holds the mylist group id, and a single request returns the
                // whole list.
                mylist = getMylist("http://www.nicovideo.jp/api/mylist/list?group_id=" + listText.Text, Nicovideo.LoginCookie);
            }
            else
            {
                MessageBox.Show("エラーです");
            }
            toolStripStatusLabel1.Text = "ダウンロード開始";
            // The worker runs the loop off the UI thread. ReportProgress hands each message to
            // ProgressChanged, which is the only place the label changes during the run.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, ev) =>
            {
                foreach (VideoItem item in mylist)
                {
                    bw.ReportProgress(0, item.VideoId + "のダウンロード開始");
                    WebClient wc = null;
                    try
                    {
                        // A video whose target file already exists is skipped, so a rerun goes on
                        // from where an earlier run left off.
                        if (File.Exists(getFileName(item.VideoId)))
                        {
                            continue;
                        }

                        Console.WriteLine(item.VideoId + "ダウンロード開始");

                        // The media URL comes from FlvInfo and the client from Nicovideo, both
                        // keyed by the same id, before the file is written under getFileName's
                        // name.
                        FlvInfo fi = FlvInfo.Create(item.VideoId);
                        wc = Nicovideo.GetWebClientForFlv(item.VideoId);
                        Console.WriteLine("動画の情報取得完了");

                        wc.DownloadFile(fi.FlvUrl, getFileName(item.VideoId));
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and reported, and the loop moves on, so one bad
                        // video does not end the batch. The finally block still disposes the
                        // client before the continue takes effect.
                        Console.WriteLine(item.VideoId + "のダウンロード中二エラーが発生しました。" + ex.ToString());
                        bw.ReportProgress(0, item.VideoId + "のダウンロード中二エラーが発生しました。");
                        continue;
                    }
                    finally
                    {
                        // wc is still null when the failure happened before GetWebClientForFlv
                        // returned.
                        if (wc != null)
                            wc.Dispose();
                    }
                    // Reached only after a download returns normally; both continue paths skip
                    // this message.
                    bw.ReportProgress(0, item.VideoId + "のダウンロード完了");
                }

            };
            bw.ProgressChanged += (s1, ev1) =>
            {
                toolStripStatusLabel1.Text = (string)ev1.UserState;
            };
            // This must be true before RunWorkerAsync, or ReportProgress throws
            // InvalidOperationException.
            bw.WorkerReportsProgress = true;
            // Runs when the loop ends, whether it finished or threw. ev.Error is not read, so the
            // label shows completion in both cases.
            bw.RunWorkerCompleted += (s, ev) =>
            {
                toolStripStatusLabel1.Text = "動画ダウンロード完了！";
                button1.Enabled = true;
            };
            bw.RunWorkerAsync();

        }

        /// <summary>
        /// Appends the extension straight to the id, with no dot: "nm123" becomes "nm123swf" and
        /// "sm9" becomes "sm9flv". The test is Contains, so "nm" anywhere in the id picks swf. The
        /// name is relative, so files land in the working directory.
        /// </summary>
        public string getFileName(string id)
        {
            if (id.Contains("nm"))
            {
                return id + "swf";
            }
            else
            {
                return id + "flv";
            }
        }

         /// <summary>
         /// Sends the logout request with the shared cookie container, so it targets the session
         /// that login stored there.
         /// </summary>
         public void Logout()
         {
             var logout = (HttpWebRequest)HttpWebRequest.Create("https://secure.nicovideo.jp/secure/logout");
             logout.CookieContainer = Nicovideo.LoginCookie;
             logout.Timeout = 5000;
             logout.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows XP)";
             try
             {
                 logout.GetResponse().Close();
             }
             catch (Exception e)
             {
                 // Any failure, including the 5-second timeout, is rethrown wrapped, with the
                 // original kept as the inner exception.
                 throw new Exception("Error while retrieving watch cookie.", e);
             }
         }

         /// <summary>
         /// Runs on the UI thread. Each video's wiki candidates become one comma-joined line: a
         /// single candidate is written directly, and several open a modal chooser.
         /// </summary>
         private void button3_Click(object sender, EventArgs e)
         {
             StringBuilder mp3list = new StringBuilder();

             VideoItem[] mylist = null;

             if (radioButton2.Checked)
             {
                 mylist = getTagList("http://ext.nicovideo.jp/api/search/tag/" + listText.Text + "?mode=watch&order=d&sort=n", Nicovideo.LoginCookie);
             }
             else if (radioButton1.Checked)
             {
                 mylist = getMylist("http://www.nicovideo.jp/api/mylist/list?group_id=" + listText.Text, Nicovideo.LoginCookie);
             }
             else
             {
                 MessageBox.Show("エラーです");
             }
             
             foreach (VideoItem item in mylist)
             {
                 List<MikuDB> result = getMikuWiki(item.VideoId, item.Title);
                 // getMikuWiki always returns at least one entry, so the else branch always has a
                 // result[0] to read.
                 if (result.Count > 1)
                 {
                     //ここにフォーム出してマイリストビューを置く
                     var lv = new MyListView
                     {
                         GridLines = true,
                         View = View.Details,
                         Dock = DockStyle.Fill,
                     };
                     lv.AddMiku(result);

                     var choiceForm = new Form();
                     choiceForm.Text = item.Title+"("+item.Id+")の正しい情報選んで✕ボタンを押す";
                     var button = new Button
                     {
                         Text = "OK",
                         Location = new Point(0, 0)
                     };
                     button.Click += (se, ev) =>
                     {
                         choiceForm.Close();
                     };
                     choiceForm.Controls.Add(button);
                     choiceForm.Controls.Add(lv);
                     // ShowDialog blocks until the form closes, either through the OK button or
                     // the window's close box. The selection is read after that and before
                     // Dispose.
                     choiceForm.ShowDialog();

                     // If no row is selected, the first candidate is used. The row index maps
                     // straight into result because AddMiku adds rows in list order.
                     int selected = lv.SelectedItems.Count > 0 ? lv.SelectedItems[0].Index : 0;
                     choiceForm.Dispose();
                     Console.WriteLine("選択されたもの"+result[selected]);
                     // Lines end with "\n" alone, not CR LF.
                     mp3list.Append(result[selected].ToString()+"\n");

                 }
                 else
                 {
                     //曲数が１曲以下の場合は単純にそのまま挿入する
                     mp3list.Append(result[0].ToString()+"\n");
                 }

             }

             //.txtに出力する。初回は別として
             StreamWriter sw = new StreamWriter(@".\mp3list.txt", false, System.Text.Encoding.GetEncoding("shift_jis"));
             // The writer opens mp3list.txt in the working directory with append off and Shift_JIS
             // encoding, so each run replaces the previous file.
             sw.Write(mp3list.ToString());
             sw.Close();

         }

         /// <summary>
         /// Chooser list with five columns. The first column shows each row's position, and
         /// FullRowSelect lets a click anywhere on a row select it.
         /// </summary>
         private class MyListView : ListView
         {

             private ColumnHeader index;
             private ColumnHeader title;
             private ColumnHeader music;
             private ColumnHeader lyric;
             private ColumnHeader compose;

             public MyListView()
             {
                 this.FullRowSelect = true;

                 index = new ColumnHeader
                 {
                     Text = "選択"
                 };
                 title = new ColumnHeader
                 {
                     Text = "曲名"
                 };
                 music = new ColumnHeader
                 {
                     Text = "作曲"
                 };
                 lyric = new ColumnHeader
                 {
                     Text = "作詞"
                 };
                 compose = new ColumnHeader
                 {
                     Text = "編曲"
                 };
                 this.Columns.AddRange(new ColumnHeader[] { index, title, music, lyric,compose });
             }

             public void AddMiku(List<MikuDB> db)
             {
                 int i = 0;
                 foreach (MikuDB d in db)
                 {
                     // The first cell is the zero-based position in db, which is the same index
                     // button3_Click uses into its result list.
                     this.Items.Add(new ListViewItem(new string[] { i + "",d.Title, d.MusicBy, d.LyricBy, d.ComposeBy }));
                     i++;
                 }
             }

         }

        /// <summary>
        /// One song candidate taken from a wiki page, or the fallback entry when no page matched.
        /// </summary>
        public class MikuDB
        {
            private string title;

            public string Title
            {
                get { return title; }
                set { title = value; }
            }
            private string videoTitle;

            public string VideoTitle
            {
                get { return videoTitle; }
                set { videoTitle = value; }
            }
            private string id;

            public string Id
            {
                get { return id; }
                set { id = value; }
            }
            private string lyricBy;

            public string LyricBy
            {
                get { return lyricBy; }
                set { lyricBy = value; }
            }
            private string musicBy;

            public string MusicBy
            {
                get { return musicBy; }
                set { musicBy = value; }
            }
            private string composeBy;

            public string ComposeBy
            {
                get { return composeBy; }
                set { composeBy = value; }
            }

            private string vocal;

            public string Vocal
            {
                get { return vocal; }
                set { vocal = value; }
            }
            private string lyric;

            public string Lyric
            {
                get { return lyric; }
                set { lyric = value; }
            }

            public override string ToString()
            {
                // Fields are joined in a fixed order, and unset fields become empty text. For
                // example, a fallback entry with Id "sm9" and title "T" gives "sm9,T,T,,,,,".
                return Id + "," + Title + "," + VideoTitle + "," + MusicBy + "," + LyricBy + "," + ComposeBy + "," + Vocal + "," + Lyric;
            }
        }

        /// <summary>
        /// Walks the tag search page by page and stops once the collected count reaches the "count"
        /// the response reports. For example, a count of 75 stops partway through whatever page
        /// holds the 75th item, and a count of 0 stops after the first page. A page that keeps
        /// failing ends the search with its exception.
        /// </summary>
        private VideoItem[] getTagList(string url, CookieContainer cc)
        {
            List<VideoItem> videoList = new List<VideoItem>();

            int page = 1;
            // One retry budget is shared by every page of this search.
            int retry = 3;
            while (true)
            {
                try
                {
                    string tagListHtml = getHttp(url + "&page=" + page, cc);
                    dynamic tagListDynamicJson = DynamicJson.Parse(tagListHtml);

                    foreach (var item in tagListDynamicJson.list)
                    {
                        VideoItem vi = new VideoItem();
                        vi.VideoId = item.id;
                        vi.Title = item.title;
                        vi.Id = item.id;
                        vi.ThumbUrl = item.thumbnail_url;
                        videoList.Add(vi);

                        // count is read from each page's JSON and compared dynamically, so the
                        // limit follows whatever the latest page reports.
                        if (videoList.Count >= tagListDynamicJson.count)
                        {
                            return videoList.ToArray();
                        }

                    }
                    // An empty list (no match at all) never reaches the check above.
                    if (videoList.Count >= tagListDynamicJson.count)
                    {
                        return videoList.ToArray();
                    }
                    // The page number only advances after a page parses without an exception. A
                    // failure waits 10 seconds and then asks for the same page again, three times
                    // at most in one search.
                    page++;
                    // Pauses one second between pages that succeed.
                    System.Threading.Thread.Sleep(1000*1);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    // Post-decrement: the first three failures take retry from 3 down to 0 and
                    // loop again; the fourth sees 0 and rethrows. getHttp makes up to four
                    // attempts of its own per call, so a page that never answers can be requested
                    // up to 16 times.
                    if (retry-- == 0) throw;
                    System.Threading.Thread.Sleep(1000*10);
                }
            }
        }

        /// <summary>
        /// Makes one request with no paging. Id takes the mylist entry's item_id, while VideoId
        /// takes the video's own id from item_data.
        /// </summary>
        private VideoItem[] getMylist(string url, CookieContainer cc)
        {
            List<VideoItem> videoItems = new List<VideoItem>();
            string mylistHtml = getHttp(url, cc);

            dynamic mylistDynamicJson = DynamicJson.Parse(mylistHtml);

            foreach (var item in mylistDynamicJson.mylistitem)
            {
                VideoItem vi = new VideoItem();
                vi.VideoId = item.item_data.video_id;
                vi.Title = item.item_data.title;
                vi.Id = item.item_id;
                vi.ThumbUrl = item.item_data.thumbnail_url;
                videoItems.Add(vi);
            }
            return videoItems.ToArray();
        }

        /// <summary>
        /// Any failure to get a response waits 10 seconds and calls itself again, three times at
        /// most; then the failure is thrown to the caller. The body is always decoded as UTF-8.
        /// </summary>
        public string getHttp(string url, CookieContainer cc, int retry = 3)
        {
            HttpWebRequest webUrl;
            // A malformed URL throws from new Uri here, outside the try, so it is not retried.
            webUrl = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webUrl.CookieContainer = cc;

            //httpリクエスト
            System.Net.WebResponse objResponse;
            try
            {
                objResponse = webUrl.GetResponse();
            }
            catch (Exception)
            {
                // With the default retry of 3, a call makes up to four attempts before the
                // exception reaches the caller.
                if (retry == 0) throw;
                Console.WriteLine("HTTPの通信に失敗しました。10秒待機します");
                System.Threading.Thread.Sleep(1000 * 10);
                // Each retry builds a fresh request.
                return getHttp(url, cc, retry - 1);//リトライ
            }
            System.IO.Stream objStream = objResponse.GetResponseStream();
            string strResult = "";
            if (objStream != null)
            {
                //response

                System.IO.StreamReader objReader = new System.IO.StreamReader(objStream, Encoding.GetEncoding("UTF-8"));
                strResult = objReader.ReadToEnd();
                objStream.Close();
            }
            // Closing the response and aborting the request release the connection before the text
            // is returned.
            objResponse.Close();
            webUrl.Abort();
            return strResult;
        }

        /// <summary>
        /// Searches the wiki for the video id, follows each result link whose anchor markup
        /// contains "word=" plus the id, and scrapes credits, title and lyrics from each linked
        /// page.
        /// </summary>
        public List<MikuDB> getMikuWiki(string id,string title)
        {
            Console.WriteLine(id + "を検索します");
            //URLを指定し、wikiの検索結果を見に行く
            string searchBody = getHttp("http://www5.atwiki.jp/hmiku/?cmd=search&keyword=" + id, new CookieContainer());

            //aタグを全て抽出する
            Regex reg = new Regex("<a href=\"(?<url>.*?)\".*?>(?<text>.*?)/a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Non-greedy and Singleline, so each match runs from one href to the nearest following
            // "/a>", even across line breaks.
            MatchCollection col = reg.Matches(searchBody);

            List<string> pages = new List<string>();
            foreach (Match m in col)
            {
                //検索結果のhrefを抽出する。なぜかリダイレクト先のリンクがコメントアウトして表示されている
                if (m.Value.Contains("word=" + id))
                {
                    // Groups[1] is the url group, because named groups are numbered in the order
                    // they appear.
                    pages.Add(m.Groups[1].Value);
                }
            }

            //大体、関連動画を抜き出すと0件か１件になるはず

            List<MikuDB> mikuList = new List<MikuDB>();

            foreach (string url in pages)
            {
                MikuDB miku = new MikuDB();

                miku.Id = id;
                miku.Title = title;

                //cgiのエスケープされたのが帰ってくるので戻す
                string detailUrl = Uri.UnescapeDataString(url.Replace("&amp;","&"));
                Console.WriteLine(detailUrl);
                // Each detail page is a separate request with its own empty cookie container.
                // "&amp;" was turned back into "&" before unescaping.
                string detail = getHttp(detailUrl, new CookieContainer());

                // Without Singleline, ".+" stops at the end of the line, so the capture is the
                // rest of that line. Tags are then stripped: "作曲：<a>X</a>" gives "X".
                reg = new Regex("作曲：(?<name>.+)", RegexOptions.IgnoreCase);
                string by = reg.Match(detail).Groups[1].Value;
                if (by != "")
                {
                    miku.MusicBy = Regex.Replace(by, "<([^>]|\n)*>","");
                }else{
                    // A page with no composer line adds no entry.
                    continue;
                }

                reg = new Regex("作詞：(?<name>.+)", RegexOptions.IgnoreCase);
                by = reg.Match(detail).Groups[1].Value;
                if (by != "") miku.LyricBy = Regex.Replace(by, "<([^>]|\n)*>","");

                reg = new Regex("編曲：(?<name>.+)", RegexOptions.IgnoreCase);
                by = reg.Match(detail).Groups[1].Value;
                if (by != "") miku.ComposeBy = Regex.Replace(by, "<([^>]|\n)*>","");

                reg = new Regex("唄：(?<name>.+)", RegexOptions.IgnoreCase);
                by = reg.Match(detail).Groups[1].Value;
                if (by != "") miku.Vocal = Regex.Replace(by, "<([^>]|\n)*>","");

                reg = new Regex("<title>(?<title>.+)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                string treg = reg.Match(detail).Groups[1].Value;

                // The wiki's page-title prefix is removed, so only the song name remains.
                miku.Title = treg.Replace("初音ミク Wiki - ", "");

                // The lyrics are whatever lies between the lyrics heading and the next h3 heading.
                reg = new Regex(">歌詞</h3>(?<name>.+?)<h3", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                treg = reg.Match(detail).Groups[1].Value;

                // "<br />" is swapped for a marker before tags and newlines are removed, so line
                // breaks survive. For example, "a<br />\nb" becomes "a@*BR*@b" and then "a<BR>b".
                treg = Regex.Replace(treg, "<br />", "@*BR*@");
                treg = Regex.Replace(treg, "<([^>]|\n)*>", "");
                treg = treg.Replace("\n", "");
                miku.Lyric = treg.Replace("@*BR*@", "<BR>");
                miku.VideoTitle = title;

                mikuList.Add(miku);

            }

            // When no page survives, one entry carrying only the id and the video title is added,
            // so callers never receive an empty list.
            if (mikuList.Count == 0)
            {
                MikuDB miku = new MikuDB();

                miku.Id = id;
                miku.VideoTitle = title;
                miku.Title = title;

                mikuList.Add(miku);
            }

            return mikuList;
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // The try covers only the setup. An exception inside DoWork arrives as ev.Error in the
            // completion handler, not in this catch.
            try
            {
                toolStripStatusLabel1.Text = "ログイン通信中・・・";
                BackgroundWorker bw = new BackgroundWorker();
                // The boxes are read here, on the UI thread; the login call runs off it so the form
                // stays responsive. The completion handler runs back on the UI thread.
                string mail = idText.Text, password = passText.Text;
                bw.DoWork += (s,ev) =>
                {
                    Nicovideo.LoginToNicovideo(mail, password);
                    
                };
                bw.RunWorkerCompleted += (s,ev) =>
                {
                    toolStripStatusLabel1.Text = ev.Error == null ? "ログイン完了" : "ログイン中二エラーが発生しました。";
                };
                bw.RunWorkerAsync();
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("ログイン中二エラーが発生しました。" + ex.ToString());
                MessageBox.Show("エラーが発生しました、終了します");
                // Ends the whole process with exit code 0.
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Plain holder for one list entry. A tag search sets Id and VideoId to the same value; a
        /// mylist sets Id to the mylist item id.
        /// </summary>
        public class VideoItem
        {
            string videoId;

            public string VideoId
            {
                get { return videoId; }
                set { videoId = value; }
            }
            string id;

            public string Id
            {
                get { return id; }
                set { id = value; }
            }
            string thumbUrl;

            public string ThumbUrl
            {
                get { return thumbUrl; }
                set { thumbUrl = value; }
            }
            string title;

            public string Title
            {
                get { return title; }
                set { title = value; }
            }
        }

        /// <summary>
        /// Runs entirely on the UI thread, so the form does not respond until every thumbnail is
        /// saved.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
           toolStripStatusLabel1.Text = "サムネイルダウンロード開始";
            VideoItem[] mylist = null;
            if (radioButton2.Checked)
            {
                mylist = getTagList("http://ext.nicovideo.jp/api/search/tag/" + listText.Text + "?mode=watch&order=d&sort=n", Nicovideo.LoginCookie);
            }
            else if (radioButton1.Checked)
            {
                mylist = getMylist("http://www.nicovideo.jp/api/mylist/list?group_id=" + listText.Text, Nicovideo.LoginCookie);
            }
            else
            {
                MessageBox.Show("エラーです");
            }

            foreach (VideoItem item in mylist)
            {
                //あるか調べる
                if (File.Exists(item.VideoId + ".jpg"))
                {
                    // Thumbnails are saved as "<VideoId>.jpg" in the working directory, and
                    // existing files are skipped.
                    continue;
                }

                WebClient wc = new WebClient();
                // This call has no catch, so an exception leaves the handler; later items are not
                // fetched and the label keeps the start message.
                wc.DownloadFile(item.ThumbUrl, item.VideoId + ".jpg");
                wc.Dispose();
            }
            toolStripStatusLabel1.Text = "サムネイルダウンロード完了！";
        }


    }
}
