using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MHook.Tests
{
    /// <summary>
    /// The control's jobs on a shown form, with input given on the X display by xdotool.
    /// </summary>
    public class HotkeyGrabberTests : IDisposable
    {
        /// <summary>
        /// The form is placed at (200, 200) so that screen point (10, 10) used by the mouse test
        /// lies outside it.
        /// </summary>
        private readonly Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(200, 200) };
        /// <summary>
        /// Filling the form keeps the control's centre on the form, where the pointer is moved.
        /// </summary>
        private readonly HotkeyGrabber grabber = new HotkeyGrabber { Dock = DockStyle.Fill };

        public HotkeyGrabberTests()
        {
            form.Controls.Add(grabber);
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private void start()
        {
            form.Show();
            grabber.Start();
        }

        private static void xdotool(string args)
        {
            // Waits for xdotool to exit so the input has been sent before messages are pumped.
            Process.Start("xdotool", args).WaitForExit();
        }

        /// <summary>
        /// Pumps messages until the control shows the text, or for at most the given time.
        /// </summary>
        private void pump(int milliseconds, string text = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Without a text it waits the full time unless the caption is null.
            while (grabber.Text != text && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private void expect(string text)
        {
            pump(5000, text);
            Assert.Equal(text, grabber.Text);
        }

        /// <summary>
        /// Gives input that must change nothing the time to reach the control.
        /// </summary>
        private void assertUnchanged(string text, uint hotkey)
        {
            // Input that must change nothing cannot be awaited, so a fixed half second is pumped
            // before checking.
            pump(500);
            Assert.Equal(text, grabber.Text);
            Assert.Equal(hotkey, grabber.Hotkey);
        }

        private void pointAt(Point point)
        {
            xdotool("mousemove " + point.X + " " + point.Y);
            // Lets the pointer move arrive before the clicks that follow.
            pump(300);
        }

        [Fact]
        public void KeyboardHotkeyShowsModifiersInOrderAndSumsTheValue()
        {
            start();
            Assert.Equal("Press hotkeys...", grabber.Text);
            xdotool("keydown ctrl keydown shift key a keyup shift keyup ctrl");
            expect("CTRL + SHIFT + A");
            // The value is the Keys modifier flags OR'd with the key code.
            Assert.Equal((uint)(Keys.Control | Keys.Shift | Keys.A), grabber.Hotkey);
        }

        [Fact]
        public void MouseButtonsAreRecordedOnlyOverTheControl()
        {
            start();
            pointAt(grabber.PointToScreen(new Point(grabber.Width / 2, grabber.Height / 2)));
            // A bare left click over the control is expected to leave caption and hotkey as they
            // were.
            xdotool("click 1");
            assertUnchanged("Press hotkeys...", 0);
            xdotool("keydown ctrl click 2");
            expect("CTRL + MouseMIDDLE");
            // Ctrl is still held for this left click and released only after it.
            xdotool("click 1 keyup ctrl");
            expect("CTRL + MouseLEFT");
            // Ctrl is already up, so no modifier is expected; button 8 is expected to arrive as
            // the first X button.
            xdotool("click 8");
            expect("MouseX1");
            // This point is outside the form, so the middle click that follows must not be
            // recorded.
            pointAt(new Point(10, 10));
            xdotool("click 2");
            assertUnchanged("MouseX1", (uint)HKMOUSE.XBUT1);
        }

        [Fact]
        public void WheelIsRecordedUpAndDown()
        {
            start();
            xdotool("click 4");
            expect("MouseSCROLLUP");
            xdotool("click 5");
            expect("MouseSCROLLDOWN");
        }

        [Fact]
        public void StopUnhooksAndInputAfterItChangesNothing()
        {
            Assert.False(grabber.isRunning);
            start();
            Assert.True(grabber.isRunning);
            grabber.Stop();
            Assert.False(grabber.isRunning);
            xdotool("key b");
            assertUnchanged("Press hotkeys...", 0);
            grabber.Start();
            // Disposing the form while grabbing is expected to end the grab as well.
            form.Dispose();
            Assert.False(grabber.isRunning);
        }

        [Fact]
        public void TextChangesOnlyTheCaption()
        {
            start();
            xdotool("key a");
            expect("A");
            grabber.Text = "Caption";
            Assert.Equal("Caption", grabber.Text);
            // Setting the text replaces only the caption; the grabbed hotkey is kept.
            Assert.Equal((uint)Keys.A, grabber.Hotkey);
        }

        [Theory]
        [InlineData(Keys.LShiftKey, HKMOD.SHIFT)]
        [InlineData(Keys.RShiftKey, HKMOD.SHIFT)]
        [InlineData(Keys.ShiftKey, HKMOD.SHIFT)]
        [InlineData(Keys.LControlKey, HKMOD.CTRL)]
        [InlineData(Keys.RControlKey, HKMOD.CTRL)]
        [InlineData(Keys.ControlKey, HKMOD.CTRL)]
        [InlineData(Keys.LMenu, HKMOD.ALT)]
        [InlineData(Keys.RMenu, HKMOD.ALT)]
        [InlineData(Keys.Menu, HKMOD.ALT)]
        [InlineData(Keys.LWin, HKMOD.WIN)]
        [InlineData(Keys.RWin, HKMOD.WIN)]
        [InlineData(Keys.A, (HKMOD)0)]
        public void CheckModifiersMapsModifierKeysAndNothingElse(Keys key, HKMOD expected)
        {
            Assert.Equal(expected, HotkeyManager.checkModifiers((uint)key));
        }
    }
}
