/*
 * Edits the Settings object passed in by FormMain. The constructor lays out label and control
 * pairs in a two-column table and copies the current values into the controls. The hot key box
 * takes its value from the next key pressed rather than from typed text. OK first checks the typed
 * account with TwitterClient, and only if that succeeds are the values written back into the
 * shared Settings, saved, and DialogResult set to OK; a failed check keeps the dialog open with
 * nothing changed.
 */
using System;
using System.Windows.Forms;

namespace Quicker
{
    /// <summary>
    /// ホットキーとアカウントの設定ダイアログ
    /// </summary>
    public partial class FormSettings : Form
    {
        private Settings Settings;
        /// <summary>
        /// ReadOnly, so its text changes only through TextKey_KeyDown.
        /// </summary>
        internal TextBox TextKey = new TextBox { ReadOnly = true };
        internal CheckBox CheckShift = new CheckBox { Text = "Shift" };
        internal CheckBox CheckCtrl = new CheckBox { Text = "Ctrl" };
        internal CheckBox CheckAlt = new CheckBox { Text = "Alt" };
        internal CheckBox CheckGrayback = new CheckBox { Text = "灰色の背景で表示する", AutoSize = true };
        internal TextBox TextAcount = new TextBox();
        internal TextBox TextPassword = new TextBox { UseSystemPasswordChar = true };
        /// <summary>
        /// Unlike ButtonCancel, OK has no preset DialogResult, so the dialog stays open until
        /// ButtonOk_Click sets one after the account check.
        /// </summary>
        internal Button ButtonOk = new Button { Text = "OK" };
        private Button ButtonCancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel };
        /// <summary>
        /// With two columns, each addRow call fills one row: the label on the left, the control on
        /// the right.
        /// </summary>
        private TableLayoutPanel Table = new TableLayoutPanel { AutoSize = true, ColumnCount = 2 };

        public FormSettings(Settings settings)
        {
            this.Settings = settings;

            this.Text = "Quicker の設定";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Enter clicks ButtonOk, and Escape clicks ButtonCancel, whose Cancel result closes
            // the dialog without saving.
            this.AcceptButton = this.ButtonOk;
            this.CancelButton = this.ButtonCancel;

            this.TextKey.KeyDown += this.TextKey_KeyDown;
            this.ButtonOk.Click += this.ButtonOk_Click;

            this.addRow("ホットキー", this.TextKey);
            // Empty labels keep the check boxes in the right-hand column, under the key box.
            this.addRow("", this.CheckShift);
            this.addRow("", this.CheckCtrl);
            this.addRow("", this.CheckAlt);
            this.addRow("", this.CheckGrayback);
            this.addRow("アカウント", this.TextAcount);
            this.addRow("パスワード", this.TextPassword);
            // The two buttons fill the next row's cells directly, OK on the left and Cancel on the
            // right.
            this.Table.Controls.Add(this.ButtonOk);
            this.Table.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.Table);

            // 現在の設定を表示する
            this.TextKey.Text = settings.Key;
            this.CheckShift.Checked = settings.Shift;
            this.CheckCtrl.Checked = settings.Ctrl;
            this.CheckAlt.Checked = settings.Alt;
            this.CheckGrayback.Checked = settings.Grayback;
            this.TextAcount.Text = settings.Acount;
            this.TextPassword.Text = settings.Password;
        }

        private void addRow(string label, Control control)
        {
            // Anchoring only to the left with AutoSize keeps each label at its text width,
            // centered vertically in its cell.
            this.Table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            this.Table.Controls.Add(control);
        }

        private void TextKey_KeyDown(object sender, KeyEventArgs e)
        {
            // 押されたキーの名前をホットキーにする
            this.TextKey.Text = e.KeyCode.ToString();
            // Suppressing the press keeps the character out of the box; pressing F5 shows "F5",
            // and pressing Shift alone gives "ShiftKey".
            e.SuppressKeyPress = true;
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            // The typed credentials are tested before anything is stored; on failure the method
            // returns with the dialog open and Settings untouched.
            if (!new Twitter.TwitterClient(this.TextAcount.Text, this.TextPassword.Text).CanConnect())
            {
                MessageBox.Show(this, "アカウントに接続できませんでした。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.Settings.Key = this.TextKey.Text;
            this.Settings.Shift = this.CheckShift.Checked;
            this.Settings.Ctrl = this.CheckCtrl.Checked;
            this.Settings.Alt = this.CheckAlt.Checked;
            this.Settings.Grayback = this.CheckGrayback.Checked;
            this.Settings.Acount = this.TextAcount.Text;
            this.Settings.Password = this.TextPassword.Text;
            // Values go into the shared Settings object before saving, so FormMain sees them at
            // once through the same instance.
            this.Settings.save();
            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
