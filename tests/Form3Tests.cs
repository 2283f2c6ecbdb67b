/*
 * Opens Form3 in each language and checks its grid. It has eleven rows, and the area, time and
 * regions cells of the first row are localized. The "Area" column header is English in both
 * languages. Clicking form3_btn_ok must leave DialogResult as OK.
 */
using System.Windows.Forms;
using Xunit;

namespace obberio.Tests
{
    public class Form3Tests
    {
        [Theory]
        [InlineData(MainForm.LANGAGES.LANG_JP, "日本・アジア", "約8時間", "日本＋アジア")]
        [InlineData(MainForm.LANGAGES.LANG_EN, "JP + ASIA", "8hours", "Japan and Asia")]
        public void ListsTheAreaTableAndClosesOnOk(MainForm.LANGAGES lang, string area, string time, string regions)
        {
            using (Form3 form = new Form3(lang))
            {
                form.Show();
                DataGridView grid = (DataGridView)form.Controls.Find("dataGridView1", true)[0];
                Assert.Equal(11, grid.Rows.Count);
                Assert.Equal(new object[] { area, time, regions },
                    new[] { grid[0, 0].Value, grid[1, 0].Value, grid[2, 0].Value });
                Assert.Equal("Area", grid.Columns[0].HeaderText);

                ((Button)form.Controls.Find("form3_btn_ok", true)[0]).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
        }
    }
}
