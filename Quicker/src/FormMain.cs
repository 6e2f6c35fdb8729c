/*
 * Runs as a resident tray application: the constructor loads Settings, builds a small topmost
 * one-line input window and a tray menu, creates the window handle and registers a global hot key
 * bound to that handle. When Windows delivers WM_HOTKEY to WndProc, the input is shown and
 * focused, optionally over a full-screen gray backdrop. Enter posts the text through TwitterClient
 * and hides the window on success, while Escape or the close button only hides it. The Settings
 * instance is shared with FormSettings, and after that dialog returns OK the hot key is
 * unregistered and registered again from the updated values.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Quicker
{
    /// <summary>
    /// 常駐し、ホットキーで1行の入力欄を表示してTwitterに投稿するフォーム
    /// </summary>
    public partial class FormMain : Form
    {
        /// <summary>
        /// Message number Windows posts to the registering window when its hot key is pressed;
        /// WndProc compares against it.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// One id serves both RegisterHotKey and UnregisterHotKey, so re-registering must
        /// unregister this id first.
        /// </summary>
        private const int HotKeyId = 1;
        /// <summary>
        /// Modifier bits for RegisterHotKey, OR-ed together in registerHotKey.
        /// </summary>
        private const int MOD_ALT = 1;
        private const int MOD_CONTROL = 2;
        private const int MOD_SHIFT = 4;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private Settings Settings;
        /// <summary>
        /// Internal, and read by FormTests for its text and screen position; docked to fill, it
        /// sets the window's height through ClientSize below.
        /// </summary>
        internal TextBox TextStatus = new TextBox { Dock = DockStyle.Fill };
        private NotifyIcon Notify = new NotifyIcon { Icon = SystemIcons.Application, Text = "Quicker" };

        /// <summary>
        /// 画面全体を覆う灰色の背景
        /// </summary>
        private Form Back = new Form { FormBorderStyle = FormBorderStyle.None, BackColor = Color.Gray, ShowInTaskbar = false,
            TopMost = true, StartPosition = FormStartPosition.Manual, Bounds = Screen.PrimaryScreen.Bounds };

        public FormMain()
        {
            this.Settings = new Settings("Quicker");
            this.Settings.load();

            this.Text = "Quicker";
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.TextStatus.KeyDown += this.TextStatus_KeyDown;
            this.Controls.Add(this.TextStatus);
            // Height comes from the text box, so the window is 400 pixels wide and exactly one
            // text line tall.
            this.ClientSize = new Size(400, this.TextStatus.Height);
            this.FormClosing += this.FormMain_FormClosing;

            this.Notify.ContextMenu = new ContextMenu(new[] {
                new MenuItem("設定(&S)...", this.MenuSettings_Click),
                new MenuItem("終了(&X)", this.MenuExit_Click) });
            this.Notify.Visible = true;

            // ホットキーを受け取るウィンドウハンドルを作る
            this.CreateHandle();
            // Registration happens while the form stays hidden; it is shown only when the hot key
            // arrives.
            this.registerHotKey();
        }

        private void registerHotKey()
        {
            // Combines the saved flags; for example, Ctrl and Shift on and Alt off gives 0 | 2 | 4
            // = 6.
            int modifiers = (this.Settings.Alt ? MOD_ALT : 0) | (this.Settings.Ctrl ? MOD_CONTROL : 0) | (this.Settings.Shift ? MOD_SHIFT : 0);
            // Settings.Key holds a Keys name such as "Q", as FormSettings writes it from
            // KeyCode.ToString(), so Enum.Parse turns it back into the virtual-key code.
            Keys key = (Keys)Enum.Parse(typeof(Keys), this.Settings.Key);
            RegisterHotKey(this.Handle, HotKeyId, modifiers, (int)key);
        }

        protected override void WndProc(ref Message m)
        {
            // Only WM_HOTKEY gets extra handling; every message, this one included, still goes on
            // to base.WndProc.
            if (m.Msg == WM_HOTKEY)
            {
                this.showInput();
            }
            base.WndProc(ref m);
        }

        private void showInput()
        {
            // The backdrop is shown first, so the input window, shown after it, comes up in front.
            if (this.Settings.Grayback)
            {
                this.Back.Show();
            }
            this.Show();
            // Activate and Focus send keyboard input to the text box, so typing can start right
            // after the hot key.
            this.Activate();
            this.TextStatus.Focus();
        }

        private void hideInput()
        {
            // Hiding rather than closing keeps the form, its handle and the hot key registration
            // alive for the next press.
            this.Hide();
            this.Back.Hide();
        }

        private void TextStatus_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Keeps Enter from reaching the text box as typed input.
                e.SuppressKeyPress = true;
                // A client is built for each post from the current Settings, so account changes
                // saved in FormSettings apply on the next Enter.
                var client = new Twitter.TwitterClient(this.Settings.Acount, this.Settings.Password, "Quicker");
                // On failure the text stays in the box, so it can be sent again.
                if (client.UpdateStatus(this.TextStatus.Text))
                {
                    this.TextStatus.Clear();
                    this.hideInput();
                }
                else
                {
                    MessageBox.Show(this, "投稿できませんでした。", "Quicker", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                this.hideInput();
            }
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 閉じるボタンでは隠すだけにして常駐を続ける
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Only a user close is cancelled; other reasons, such as Application.Exit or
                // Windows shutdown, still close the form.
                e.Cancel = true;
                this.hideInput();
            }
        }

        private void MenuSettings_Click(object sender, EventArgs e)
        {
            using (var f = new FormSettings(this.Settings))
            {
                // FormSettings saves Settings itself before returning OK; the hot key is
                // re-registered only in that case, so Cancel leaves the current one active.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // 新しいホットキーをすぐに使えるようにする
                    UnregisterHotKey(this.Handle, HotKeyId);
                    this.registerHotKey();
                }
            }
        }

        private void MenuExit_Click(object sender, EventArgs e)
        {
            // Releases the hot key and hides the tray icon before exiting, so the icon does not
            // linger in the notification area.
            UnregisterHotKey(this.Handle, HotKeyId);
            this.Notify.Visible = false;
            Application.Exit();
        }
    }
}
