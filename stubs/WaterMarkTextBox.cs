// Stand-in for wmgCMS.WaterMarkTextBox, a control from outside this project: a TextBox that shows
// WaterMarkText in WaterMarkColor while it is empty and has no focus. Only what Form_main uses.
using System.Drawing;
using System.Windows.Forms;

namespace wmgCMS
{
    public class WaterMarkTextBox : TextBox
    {
        private readonly Label waterMark = new Label();

        public WaterMarkTextBox()
        {
            waterMark.AutoSize = false;
            waterMark.Dock = DockStyle.Fill;
            waterMark.BackColor = Color.Transparent;
            waterMark.Click += (sender, e) => Focus();
            Controls.Add(waterMark);
        }

        public string WaterMarkText
        {
            get { return waterMark.Text; }
            set { waterMark.Text = value; }
        }

        public Color WaterMarkColor
        {
            get { return waterMark.ForeColor; }
            set { waterMark.ForeColor = value; }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            ShowWaterMark();
            base.OnTextChanged(e);
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            ShowWaterMark();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            ShowWaterMark();
        }

        protected override void OnFontChanged(System.EventArgs e)
        {
            waterMark.Font = Font;
            base.OnFontChanged(e);
        }

        private void ShowWaterMark()
        {
            waterMark.Visible = Text.Length == 0 && !Focused;
        }
    }
}
