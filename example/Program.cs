using System;
using System.Windows.Forms;
using MHook;

namespace MHookExample
{
    static class Program
    {
        /// <summary>
        /// Shows a HotkeyGrabber and a button that starts and stops it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            HotkeyGrabber grabber = new HotkeyGrabber();
            Button button = new Button();
            grabber.Text = "Press the button to grab a hotkey";
            button.Text = "Grab";
            // Places the button directly below the grabber, so the two controls do not overlap on
            // the form.
            button.Top = grabber.Bottom;
            button.Click += delegate
            {
                // One button toggles the grab; stopping shows the grabbed hotkey in the form
                // caption as hexadecimal.
                if (grabber.isRunning)
                {
                    grabber.Stop();
                    form.Text = "0x" + grabber.Hotkey.ToString("X");
                }
                else
                    grabber.Start();
            };
            form.Controls.Add(grabber);
            form.Controls.Add(button);
            Application.Run(form);
        }
    }
}
