using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MHook
{
    public class HotkeyGrabber : UserControl
    {
        private IContainer components;
        private Label lblKeys;

        protected KeyboardHook kbH;
        protected MouseHook mH;
        protected List<HKMOD> modifiers;
        protected uint currentKey;
        protected uint hotkeyValue;
        protected bool lastMouse;
        private bool isHovering;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // the hooks are global, so they must not outlive the control
            if (disposing && isRunning)
            {
                Stop();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblKeys = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblKeys
            // 
            this.lblKeys.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblKeys.Location = new System.Drawing.Point(0, 0);
            this.lblKeys.Margin = new System.Windows.Forms.Padding(0);
            this.lblKeys.Name = "lblKeys";
            this.lblKeys.Size = new System.Drawing.Size(309, 38);
            this.lblKeys.TabIndex = 0;
            this.lblKeys.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblKeys.MouseLeave += new System.EventHandler(this.mouseLeave);
            this.lblKeys.Click += new System.EventHandler(this.lblKeys_Click);
            this.lblKeys.MouseEnter += new System.EventHandler(this.mouseEnter);
            // 
            // HotkeyGrabber
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblKeys);
            this.DoubleBuffered = true;
            this.Name = "HotkeyGrabber";
            this.Size = new System.Drawing.Size(309, 38);
            this.Load += new System.EventHandler(this.ctlLoad);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Constructs the object. Equivalent to a form's new() function.
        /// </summary>
        public HotkeyGrabber()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts grabbing hotkeys. Displays "Press hotkeys...".
        /// Not guaranteed to work unless the control is added to a form.
        /// </summary>
        public void Start()
        {
            // Start must come after the Load event. modifiers and both hooks are created there,
            // and before that they are null.
            currentKey = 0;
            modifiers.Clear();
            lastMouse = false;
            hotkeyValue = 0;
            kbH.Hook();
            mH.Hook();
            lblKeys.Text = "Press hotkeys...";
        }

        /// <summary>
        /// Stops grabbing hotkeys. Display is not reverted.
        /// </summary>
        public void Stop()
        {
            kbH.Unhook();
            mH.Unhook();
        }

        /// <summary>
        /// Gets whether the hotkey grabber is running (whether the hotkeys are being grabbed).
        /// </summary>
        public bool isRunning
        {
            get
            {
                // The hooks exist only after Load, so this reads false until then.
                return kbH != null && mH != null && (kbH.IsHooked || mH.IsHooked);
            }
        }

        /// <summary>
        /// The label is given the control's font so that a font set on the control also applies to
        /// the shown text.
        /// </summary>
        private void ctlLoad(object sender, EventArgs e)
        {
            lblKeys.Font = this.Font;
            kbH = new KeyboardHook();
            kbH.KeyDown += new KBEventHandler(kbH_KeyDown);
            kbH.KeyUp += new KBEventHandler(kbH_KeyUp);
            mH = new MouseHook();
            mH.MouseButtonDown += new MouseHookEventHandler(mH_MouseButtonDown);
            mH.MouseButtonUp += new MouseHookEventHandler(mH_MouseButtonUp);
            mH.MouseWheelDown += new MouseHookEventHandler(mH_MouseWheelDown);
            mH.MouseWheelUp += new MouseHookEventHandler(mH_MouseWheelUp);
            modifiers = new List<HKMOD>();
        }

        /// <summary>
        /// Wheel events set the key but are never cleared on release, since no wheel-up event
        /// follows.
        /// </summary>
        private bool mH_MouseWheelUp(MouseHookEventArgs e)
        {
            currentKey = (uint)HKMOUSE.SCROLLUP;
            updateDisplay();
            return false;
        }

        private bool mH_MouseWheelDown(MouseHookEventArgs e)
        {
            currentKey = (uint)HKMOUSE.SCROLLDOWN;
            updateDisplay();
            return false;
        }

        /// <summary>
        /// currentKey is cleared only when the last recorded key was a mouse button. Releasing an
        /// ignored click leaves a keyboard key in place.
        /// </summary>
        private bool mH_MouseButtonUp(MouseHookEventArgs e)
        {
            if (lastMouse)
            {
                currentKey = 0;
                lastMouse = false;
            }
            return true;
        }

        /// <summary>
        /// Mouse buttons are recorded only while the pointer is over the label, so clicks elsewhere
        /// on the screen never change the hotkey.
        /// </summary>
        private bool mH_MouseButtonDown(MouseHookEventArgs e)
        {
            if (isHovering)
            {
                switch (e.button)
                {
                    case Hook.MouseButton.Left:
                        if (hotkeyValue == 0)
                            // prevent dropping a single left click, so we can still change this
                            // hotkey's value
                            return true;
                        currentKey = (uint)HKMOUSE.LEFT;
                        break;
                    case Hook.MouseButton.Right:
                        if (hotkeyValue == 0)
                            // Prevent dropping a single right-click, so we can still access a
                            // context menu.
                            return true;
                        currentKey = (uint)HKMOUSE.RIGHT;
                        break;
                    case Hook.MouseButton.Middle:
                        currentKey = (uint)HKMOUSE.MIDDLE;
                        break;
                    // A negative xbutton leaves currentKey as it was, but the display is still
                    // refreshed and lastMouse is still set below.
                    case Hook.MouseButton.XButton:
                        if (e.xbutton >= 0)
                            currentKey = (uint)((uint)HKMOUSE.XBUT1 + e.xbutton);
                        break;

                }
                updateDisplay();
                // This marks currentKey as coming from the mouse, so the next button release
                // clears it. A keyboard key is left alone by mouse releases.
                lastMouse = true;
            }
            return true;
        }

        private bool kbH_KeyUp(System.Windows.Forms.Keys key)
        {
            // delete released modifiers from the modifiers list
            // if we don't do this, hotkeys will just go high
            // as new keys and modifiers are added (1+1 != 2)
            HKMOD mod = HotkeyManager.checkModifiers((uint)key);
            if (mod != 0)
            {
                if (modifiers.Contains(mod))
                    // remove the modifier from the list
                    modifiers.Remove(mod);
            }
            else
            {
                // releasing a non-modifier key clears the current key
                currentKey = 0;
            }
            return false;
        }

        private bool kbH_KeyDown(System.Windows.Forms.Keys key)
        {
            uint k = (uint)key;

            HKMOD mod = HotkeyManager.checkModifiers(k);
            if (mod != 0)
            {
                // if the modifier isn't already in our modifiers list, add it and update display
                if (!modifiers.Contains(mod))
                {
                    modifiers.Add(mod);
                    updateDisplay();
                }
            }
            else
            {
                // Auto-repeat of a non-modifier key just assigns the same value again.
                currentKey = k;
                updateDisplay();
            }
            return false;
        }

        /// <summary>
        /// This rebuilds the text and hotkeyValue from scratch each time. The value is the sum of
        /// every held modifier plus currentKey, so a modifier left in the list would be counted
        /// again.
        /// </summary>
        private void updateDisplay()
        {
            lblKeys.Text = "";
            hotkeyValue = 0;
            // Output + Update hotkeyValue
            // add mods
            foreach (HKMOD m in modifiers)
            {
                lblKeys.Text += m.ToString() + " + ";
                hotkeyValue += (uint)m;
            }
            // add key
            if (currentKey != 0)
            {
                // Values below MOUSE are keyboard Keys codes. Values above MOUSEX010 are extra
                // buttons, shown as their offset from MOUSEX010.
                if (currentKey < (uint)HKMOUSE.MOUSE)
                    // just append the key
                    lblKeys.Text += ((Keys)currentKey).ToString();
                else if (currentKey > (uint)HKMOUSE.MOUSEX010)
                    // extra buttons, skip the enum and just show the numeric value
                    lblKeys.Text += "MouseX" + (currentKey - (uint)HKMOUSE.MOUSEX010).ToString();
                else
                    // another enum value, cast it
                    lblKeys.Text += "Mouse" + ((HKMOUSE)currentKey).ToString();

                hotkeyValue += currentKey;
            }
        }

        /// <summary>
        /// Gets the hotkey's current value.
        /// </summary>
        public uint Hotkey
        {
            get { return hotkeyValue; }
        }
        /// <summary>
        /// Gets or sets the displayed text of the control, NOT the hotkey grabber.
        /// </summary>
        public override string Text
        {
            get
            {
                return lblKeys.Text;
            }
            // This changes only the label. Hotkey keeps its last computed value.
            set
            {
                lblKeys.Text = value;
            }
        }

        private void lblKeys_Click(object sender, EventArgs e)
        {
        }

        private void mouseLeave(object sender, EventArgs e)
        {
            isHovering = false;
        }

        private void mouseEnter(object sender, EventArgs e)
        {
            isHovering = true;
        }
    }
}
