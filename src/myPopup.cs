/*
 * Defines a plain record for a download area and a dialog that lists areas in a read-only grid.
 * The dialog fills its rows in the constructor, in Japanese for LANG_JP and in English for every
 * other language, and closes with DialogResult.OK when its button is clicked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace obberio
{
    /// <summary>
    /// Holds one area's numeric id, Japanese and English names and download parameter; Assign
    /// overwrites all four fields in one call.
    /// </summary>
    public class dlArea
    {
        public int AreaId;
        public string name_jp;
        public string name_en;
        public string downloadParam;
        public void Assign(int nid, string sjp, string sen,string sdl)
        {
            AreaId = nid;
            name_jp = sjp;
            name_en = sen;
            downloadParam = sdl;
        }

    }

    /// <summary>
    /// Read-only listing dialog; the user can neither edit, add, delete nor sort rows, and the only
    /// action is the OK button.
    /// </summary>
    public class Form3 : Form
    {
        private IContainer components = null;
        private Button form3_btn_ok;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private DataGridView dataGridView1;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, then applies text, size and placement from the form's resources,
        /// so visible labels and column headers come from there rather than from this code.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form3));
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            this.form3_btn_ok = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.dataGridView1 = new DataGridView();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column3 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // form3_btn_ok
            // 
            resources.ApplyResources(this.form3_btn_ok, "form3_btn_ok");
            this.form3_btn_ok.Name = "form3_btn_ok";
            this.form3_btn_ok.UseVisualStyleBackColor = true;
            this.form3_btn_ok.Click += new EventHandler(this.form3_btn_ok_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = Color.Red;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = Color.Red;
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.Column1,
            this.Column3,
            this.Column2});
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 21;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle1.Font = new Font("MS UI Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.Column3.DefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(this.Column3, "Column3");
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            this.Column3.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.Column2, "Column2");
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Form3
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.form3_btn_ok);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form3";
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Each row holds three cells: an area label, an approximate duration in hours, and what
        /// the area covers. Values fill the grid columns in their added order, Column1, Column3,
        /// Column2, not in name order.
        /// </summary>
        public Form3(MainForm.LANGAGES lang)
        {
            InitializeComponent();

            switch (lang)
            {
                case MainForm.LANGAGES.LANG_JP:
                    {
                        dataGridView1.Rows.Add("日本・アジア", "約8時間", "日本＋アジア");
                        // Blank rows only separate groups: the combined region first, then the
                        // single regions, then the eastern and western groupings.
                        dataGridView1.Rows.Add("", "", "");
                        dataGridView1.Rows.Add("北海道・東北", "約2時間", "北海道, 青森県, 岩手県, 宮城県, 秋田県, 山形県, 福島県");
                        dataGridView1.Rows.Add("関東", "約3時間", "茨城県, 栃木県, 群馬県, 埼玉県, 千葉県, 東京都, 神奈川県");
                        dataGridView1.Rows.Add("中部", "約2時間", "新潟県, 富山県, 石川県, 福井県, 山梨県, 長野県, 岐阜県, 静岡県, 愛知県, 三重県");
                        dataGridView1.Rows.Add("関西", "約2時間", "滋賀県, 京都府, 大阪府, 兵庫県, 奈良県, 和歌山県");
                        dataGridView1.Rows.Add("中国・四国", "約1時間", "鳥取県, 島根県, 岡山県, 広島県, 山口県, 徳島県, 香川県, 愛媛県, 高知県");
                        dataGridView1.Rows.Add("九州・沖縄", "約1時間", "福岡県, 佐賀県, 長崎県, 熊本県, 大分県, 宮崎県, 鹿児島県, 沖縄県");
                        dataGridView1.Rows.Add("", "", "");
                        dataGridView1.Rows.Add("東日本", "約3時間", "北海道・東北・関東");
                        dataGridView1.Rows.Add("西日本", "約4時間", "中部・関西・中国・四国・九州・沖縄");
                        break;
                    }
                // Any language other than LANG_JP, not just English, gets the English rows.
                default:
                    {
                        dataGridView1.Rows.Add("JP + ASIA", "8hours", "Japan and Asia");
                        dataGridView1.Rows.Add("", "", "");
                        dataGridView1.Rows.Add("JP Hokkaido Tohoku", "2Hours", "Japan: Hokkaido, Aomori, Iwate, Miyagi, Akita, Yamagata, Fukusima");
                        dataGridView1.Rows.Add("JP Kanto", "3Hours", "Japan: Ibaraki, Tochigi, Gunma, Saitama, Chiba, Tokyo, Kanagawa");
                        dataGridView1.Rows.Add("JP Chubu", "2Hours", "Japan: Niigata, Toyama, Ishikawa, Fukui, Yamanashi, Nagano, Gifu, Shizuoka, Aichi, Mie");
                        dataGridView1.Rows.Add("JP Kansai", "2Hours", "Japan: Shiga, Kyoto, Osaka, Hyougo, Nara, Wakayama");
                        dataGridView1.Rows.Add("JP Sikoku Chugoku", "1Hour", "Japan: Tottori, Simane, Okayama, Hiroshima, Yamaguchi, Tokushima, Kagawa, Ehime, Kouchi");
                        dataGridView1.Rows.Add("JP Kyusyu Okinawa", "1Hour", "Japan: Fukuoka, Saga, Nagasaki, Kumamoto, Oita, Miyazaki, Kagoshima, Okinawa");
                        dataGridView1.Rows.Add("", "", "");
                        dataGridView1.Rows.Add("JP East area", "3Hours", "Japan: Hokkaido, Tohoku, Kanto area");
                        dataGridView1.Rows.Add("JP West area", "4Hours", "Japan: Chubu, Kansai, Chugoku, Shikoku, Kyosyu, Okinawa area");
                        break;

                    }
            }
        }

        /// <summary>
        /// Setting DialogResult lets a caller of ShowDialog see OK; Close then ends the modal loop.
        /// </summary>
        private void form3_btn_ok_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Close();

        }

    }



}
