/*
 * A Windows Forms window for choosing one of nine areas and downloading a firmware package for it.
 * A Download click empties the temp work folder and hands the chosen dlArea to a BackgroundWorker.
 * The worker asks the server for a key, fetches and extracts the zip into the work folder, and
 * decrypts Green_10.hex in place with Arcfour. It then has HEXFile read, validate and convert that
 * file. httpClient and hexFile are built on the same workPath, so the file the worker rewrites is
 * the one HEXFile reads. The worker's result is always a resource string, which the completion
 * handler shows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using obberio.Properties;

namespace obberio
{
    public class MainForm : Form
    {
        /// <summary>
        /// Chooses which of each area's two names fills the combo box, and is passed on to Form3.
        /// </summary>
        public enum LANGAGES
        {
            LANG_JP,
            LANG_EN
        }

        private const string hexFileName = "Green_10.hex";

        private IContainer components = null;
        private ComboBox comboBox_area;
        private Button btn_area;
        private Button btn_download;
        private ProgressBar progressBar1;
        private Label label_status;
        private TextBox textBox_prog;
        private BackgroundWorker backgroundWorker1;

        private LANGAGES lang;
        /// <summary>
        /// One entry per row of the names table; the array index is also the combo box index and
        /// the id sent as "area=" + id.
        /// </summary>
        private dlArea[] areas = new dlArea[9];
        /// <summary>
        /// Deleted at the start of each download, so every run extracts into an empty folder.
        /// </summary>
        private string workPath = Path.Combine(Path.GetTempPath(), "obberio");
        private UpdateHttpClient httpClient;
        private HEXFile hexFile;
        /// <summary>
        /// Each download builds a new ArcfourContext from that run's key before using this cipher.
        /// </summary>
        private ArcfourCipher cipher = new ArcfourCipher();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.comboBox_area = new ComboBox();
            this.btn_area = new Button();
            this.btn_download = new Button();
            this.progressBar1 = new ProgressBar();
            this.label_status = new Label();
            this.textBox_prog = new TextBox();
            this.backgroundWorker1 = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // comboBox_area
            // 
            this.comboBox_area.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_area.Location = new Point(12, 12);
            this.comboBox_area.Name = "comboBox_area";
            this.comboBox_area.Size = new Size(240, 21);
            // 
            // btn_area
            // 
            this.btn_area.Location = new Point(262, 10);
            this.btn_area.Name = "btn_area";
            this.btn_area.Size = new Size(100, 25);
            this.btn_area.Text = "Area table";
            this.btn_area.Click += new EventHandler(this.btn_area_Click);
            // 
            // btn_download
            // 
            this.btn_download.Location = new Point(372, 10);
            this.btn_download.Name = "btn_download";
            this.btn_download.Size = new Size(100, 25);
            this.btn_download.Text = "Download";
            this.btn_download.Click += new EventHandler(this.btn_download_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(12, 45);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(460, 20);
            // 
            // label_status
            // 
            this.label_status.Location = new Point(12, 72);
            this.label_status.Name = "label_status";
            this.label_status.Size = new Size(460, 40);
            // 
            // textBox_prog
            // 
            this.textBox_prog.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.textBox_prog.Location = new Point(12, 118);
            this.textBox_prog.Multiline = true;
            this.textBox_prog.Name = "textBox_prog";
            this.textBox_prog.ReadOnly = true;
            this.textBox_prog.ScrollBars = ScrollBars.Both;
            this.textBox_prog.Size = new Size(460, 230);
            this.textBox_prog.WordWrap = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.ClientSize = new Size(484, 360);
            this.Controls.Add(this.textBox_prog);
            this.Controls.Add(this.label_status);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btn_download);
            this.Controls.Add(this.btn_area);
            this.Controls.Add(this.comboBox_area);
            this.Icon = Resources.AppIcon1;
            this.Name = "MainForm";
            this.Text = "obberio";
            this.ResumeLayout(false);
        }

        public MainForm()
        {
            InitializeComponent();

            // Only a Japanese UI language selects the Japanese names; every other language gets
            // English.
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja")
                lang = LANGAGES.LANG_JP;
            else
                lang = LANGAGES.LANG_EN;

            // Row i holds the Japanese and English names of area i; it needs at least areas.Length
            // (9) rows or the loop throws IndexOutOfRangeException.
            string[,] names = {
                { "日本・アジア", "JP + ASIA" },
                { "北海道・東北", "JP Hokkaido Tohoku" },
                { "関東", "JP Kanto" },
                { "中部", "JP Chubu" },
                { "関西", "JP Kansai" },
                { "中国・四国", "JP Sikoku Chugoku" },
                { "九州・沖縄", "JP Kyusyu Okinawa" },
                { "東日本", "JP East area" },
                { "西日本", "JP West area" } };
            for (int id = 0; id < areas.Length; id++)
            {
                areas[id] = new dlArea();
                // For example, id 3 gets the parameter "area=3", which DoWork extends to
                // "area=3&cmd=key" and "area=3&cmd=zip".
                areas[id].Assign(id, names[id, 0], names[id, 1], "area=" + id);
                comboBox_area.Items.Add(lang == LANGAGES.LANG_JP ? areas[id].name_jp : areas[id].name_en);
            }
            // With a DropDownList style and this preselection, SelectedIndex is a valid index when
            // Download is clicked.
            comboBox_area.SelectedIndex = 0;

            httpClient = new UpdateHttpClient(workPath);
            hexFile = new HEXFile(workPath);
        }

        private void btn_area_Click(object sender, EventArgs e)
        {
            using (Form3 form3 = new Form3(lang))
            {
                form3.ShowDialog(this);
            }
        }

        private void btn_download_Click(object sender, EventArgs e)
        {
            // Re-enabled only in RunWorkerCompleted, so RunWorkerAsync is never called while the
            // worker is busy, which would throw.
            btn_download.Enabled = false;
            progressBar1.Value = 0;
            textBox_prog.Text = "";
            label_status.Text = Resources.NOTICE_Firmware_Download_Start;
            // the package is extracted into an empty work folder
            if (Directory.Exists(workPath))
                Directory.Delete(workPath, true);
            backgroundWorker1.RunWorkerAsync(areas[comboBox_area.SelectedIndex]);
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            dlArea area = (dlArea)e.Argument;
            // A null key ends the run; the tests show null both when no server answers and when
            // the reply header is not "SN\0".
            string key = httpClient.request(area.downloadParam + "&cmd=key");
            if (key == null)
            {
                e.Result = Resources.ERR_Server_Connect;
                return;
            }
            // The worker itself is passed so requestZip can report progress; codes -1 to -4 map to
            // messages, and any other value, such as 0, continues.
            switch (httpClient.requestZip(area.downloadParam + "&cmd=zip", sender))
            {
                case -1: e.Result = Resources.ERR_Server_Connect_Progress; return;
                case -2: e.Result = Resources.ERR_Data_Progress; return;
                case -3: e.Result = Resources.ERR_Failed_Access; return;
                case -4: e.Result = Resources.ERR_SerialNoCheckError; return;
            }

            string hexPath = workPath + "\\" + hexFileName;
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            byte[] data = File.ReadAllBytes(hexPath);
            ArcfourContext ctx = new ArcfourContext();
            // RC4 is symmetric: running the "encrypt" step with the same key turns the downloaded
            // ciphertext back into hex text, which overwrites the file.
            cipher.arcfour_init(ref ctx, ref keyBytes, keyBytes.Length);
            File.WriteAllBytes(hexPath, cipher.arcfour_encrypt(ref ctx, ref data, data.Length));

            if (hexFile.readHEXData() < 0)
            {
                e.Result = Resources.ERR_Firmware_Read;
                return;
            }
            // Any result other than 1 is shown as a decryption error, since a wrong key leaves
            // text that fails validation.
            if (hexFile.validateHexFile() != 1)
            {
                e.Result = Resources.ERR_Decrypt;
                return;
            }
            try
            {
                hexFile.importP24HexFile();
            }
            catch (Exception)
            {
                e.Result = Resources.ERR_Firmware_Convert;
                return;
            }
            e.Result = Resources.NOTICE_Firmware_Download_Complete;
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btn_download.Enabled = true;
            // When DoWork threw, reading e.Result would itself throw, so the exception message is
            // shown and Result is left alone.
            if (e.Error != null)
            {
                label_status.Text = e.Error.Message;
                return;
            }
            label_status.Text = (string)e.Result;
            // The converted rows are shown only on success; any error leaves the text box empty as
            // the click left it.
            if ((string)e.Result == Resources.NOTICE_Firmware_Download_Complete)
                textBox_prog.Text = hexFile.progData;
        }
    }
}
