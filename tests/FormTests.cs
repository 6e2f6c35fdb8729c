/*
 * UI tests that drive the real forms. One presses the global hot key and types into FormMain with
 * xdotool; the other fills FormSettings fields directly and clicks OK. Both start the StandIn
 * server first, and pumpUntil runs the message loop by hand, since no Application.Run is active.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Quicker;
using Xunit;

namespace Tests
{
    public class FormTests
    {
        private static void pumpUntil(Func<bool> condition)
        {
            // Polls every 20 ms for at most 10 seconds and calls DoEvents, so WM_HOTKEY and key
            // messages get handled; the asserts that follow decide the result.
            for (var watch = Stopwatch.StartNew(); !condition() && watch.ElapsedMilliseconds < 10000; Thread.Sleep(20))
            {
                Application.DoEvents();
            }
        }

        private static void xdotool(string args)
        {
            // Waits for xdotool to exit, so each key sequence is sent before the next step.
            Process.Start("xdotool", args).WaitForExit();
        }

        [Fact]
        public void HotKeyShowsInputAndEnterPostsIt()
        {
            StandIn.Start();
            var s = new Settings("Quicker");
            s.load();
            s.Acount = StandIn.Acount;
            s.Password = StandIn.Password;
            // Saved before FormMain is created, because its constructor loads Settings from disk.
            s.save();

            var f = new FormMain();
            // Ctrl+Shift+Q is the default hot key that SettingsTests expects from empty settings.
            xdotool("key ctrl+shift+q");
            pumpUntil(() => f.Visible);
            Assert.True(f.Visible);
            // ウィンドウマネージャーがないので、キーはポインターの下のウィンドウに届く
            var box = f.TextStatus.RectangleToScreen(f.TextStatus.ClientRectangle);
            xdotool($"mousemove {box.X + box.Width / 2} {box.Y + box.Height / 2} type \"posted from FormMain\"");
            xdotool("key Return");
            pumpUntil(() => !f.Visible);
            Assert.False(f.Visible);
            Assert.Equal("", f.TextStatus.Text);
            Assert.Contains(StandIn.Acount + ": posted from FormMain", TwitterStandIn.Program.Statuses);
        }

        [Fact]
        public void SettingsOkWithRightAccountSaves()
        {
            StandIn.Start();
            var s = SettingsTests.Create();
            var f = new FormSettings(s);
            f.TextKey.Text = "W";
            f.CheckCtrl.Checked = f.CheckAlt.Checked = f.CheckGrayback.Checked = true;
            f.TextAcount.Text = StandIn.Acount;
            f.TextPassword.Text = StandIn.Password;
            f.Show();
            f.ButtonOk.PerformClick();
            // Order follows SettingsTests.Load: key, Shift, Ctrl, Alt, Grayback, account,
            // password.
            Assert.Equal(new object[] { "W", false, true, true, true, StandIn.Acount, StandIn.Password }, SettingsTests.Load(s));
        }
    }
}
