using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Mitano.Controls
{
    /// <summary>
    /// Notification window that appears from the bottom right corner of the screen.
    /// Stacks if more than one is shown.  The user moves them off by clicking the
    /// small X at the top right.  The message remains visible as long as the mouse
    /// is over it.
    /// </summary>
    public class FormNotify : System.Windows.Forms.Form
    {
        /// <summary>
        /// Timer for window animation and duration.
        /// </summary>
        private System.Windows.Forms.Timer timer;

        /// <summary>
        /// Number of seconds to remain on screen after fully opening.  See remarks.
        /// </summary>
        ///
        /// <remarks>
        /// <para>
        /// The window won't close while the mouse hovers over it.
        /// As seen by the user, the fading actually begins after the mouse moves
        /// off of it.
        /// </para>
        /// </remarks>
        internal int duration;

        /// <summary>
        /// Used by derived classes for the top of the window as it animates open.
        /// </summary>
        internal int startTop;

        /// <summary>
        /// Used by derived classes for the point for the top of the window as it remains open.
        /// </summary>
        internal int finalTop;

        /// <summary>
        /// Used by derived classes for the height of the window when it is fully open.
        /// </summary>
        internal int finalHeight;

        /// <summary>
        /// True if closing.
        /// </summary>
        private bool closing;

        /// <summary>
        /// All notifications currently on screen.
        /// </summary>
        private static List<FormNotify> showing;

        /// <summary>
        /// Sent when the window's position or size is about to change.
        /// </summary>
        private const int WM_WINDOWPOSCHANGING = 0x0046;

        /// <summary>
        /// Restrict the size.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;

        /// <summary>
        /// Lock to ensure the list is accessed by one thread at a time.
        /// </summary>

        private static Object lockShowing = new Object();

        private System.ComponentModel.IContainer components;
        private TextBox textBox1;
        private PictureBox pictureBox1;
        private Control control;
        private Panel panel1;
        private ImageList imageList1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Create.
        /// </summary>
        public FormNotify()
        {
            InitializeComponent();

            // The list is shared by all instances and created lazily by the first one.
            if (showing == null)
            {
                showing = new List<FormNotify>();
            }
        }

        /// <summary>
        /// Restrict to minimum size.
        /// </summary>
        /// <param name="m">Windows message.</param>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_WINDOWPOSCHANGING)
            {
                // Height is forced so the bottom edge stays at startTop; every move or resize
                // while animating grows the window upward from that line, e.g. startTop 1040 and y
                // 1000 gives height 40.
                WindowPos pos = (WindowPos)m.GetLParam(typeof(WindowPos));
                pos.height = startTop - pos.y;
                Marshal.StructureToPtr(pos, m.LParam, true);
            }

            // The minimum track size is overwritten after the default handler has filled the
            // structure, so these values win over the defaults.
            base.WndProc(ref m);

            if (m.Msg == WM_GETMINMAXINFO)
            {
                MinMaxInfo info = (MinMaxInfo)m.GetLParam(typeof(MinMaxInfo));
                info.ptMinTrackSize.x = this.MinimumSize.Width;
                info.ptMinTrackSize.y = this.MinimumSize.Height;
                Marshal.StructureToPtr(info, m.LParam, true);
            }
        }

        /// <summary>
        /// Show a window with custom contents.  The control passed is displayed
        /// within the window.  It will automatically stack if there are other messages
        /// on screen.
        /// </summary>
        /// <param name="Control">The custom control.</param>
        /// <param name="Duration">True if to remain at least this many seconds.  See remarks.</param>
        /// <remarks>
        /// <para>
        /// The window won't close while the mouse hovers over it.
        /// As seen by the user, the fading actually begins after the mouse moves
        /// off of it.
        /// </para>
        /// <para>
        /// This method uses a lock to ensure only one window is set up at a time.
        /// </para>
        /// </remarks>
        public void Show(System.Windows.Forms.Control Control, int Duration)
        {
            // Setting up inside the lock keeps two windows from reading the stack and claiming the
            // same slot; Show itself runs outside it.
            lock (lockShowing)
            {
                initPlacement();

                textBox1.Visible = false;

                control = Control;

                // The caller's control takes the message box's place and fills the panel.
                panel1.Controls.Add(control);

                control.Dock = DockStyle.Fill;

                duration = Duration;

                initOpening();
            }

            base.Show();
        }

        /// <summary>
        /// Show a window with a single standard message.  It will automatically stack if there are other messages
        /// on screen.
        /// </summary>
        /// <param name="Message">Message to display</param>
        /// <param name="Duration">True if to remain at least this many seconds.  See remarks.</param>
        /// <remarks>
        /// <para>
        /// The window won't close while the mouse hovers over it.
        /// As seen by the user, the fading actually begins after the mouse moves
        /// off of it.
        /// </para>
        /// <para>
        /// This method uses a lock to ensure only one window is set up at a time.
        /// </para>
        /// </remarks>
        public void Show(string Message, int Duration)
        {
            lock (lockShowing)
            {
                initPlacement();

                // A control left from an earlier custom Show on this instance is removed so only
                // the text shows.
                if (control != null)
                {
                    panel1.Controls.Remove(control);
                }
                control = null;

                textBox1.Visible = true;
                textBox1.Text = Message;

                duration = Duration;

                initOpening();
            }

            base.Show();
        }

        /// <summary>
        /// Initialize non-view particulars.
        /// </summary>
        private void initPlacement()
        {
            setupIcons();

            this.TopMost = true;

            // Stacking starts at the bottom of the primary screen's working area and moves above
            // every window already showing. A window shown again leaves its old place first.
            startTop = Screen.PrimaryScreen.WorkingArea.Bottom;
            showing.Remove(this);

            foreach (FormNotify n in showing)
            {
                // Each window at or above the current start pushes the new one 5 pixels above its
                // top, e.g. a window with finalTop 940 gives startTop 935.
                if (n.finalTop <= startTop)
                {
                    startTop = n.finalTop - 5;
                }
            }

            this.Top = startTop;

            // The window joins the stack before its final top is fixed, so a later window set up
            // under the same lock sees it.
            showing.Add(this);

            // finalTop is taken while the window still has its designed height; e.g. startTop 935
            // and height 100 gives 835.
            finalTop = this.Top - this.Height;

            finalHeight = this.Height;

            closing = false;
        }

        /// <summary>
        /// Initialize view particulars.
        /// </summary>
        private void initOpening()
        {
            // Index 0 is the plain close image added by setupIcons; index 1 is the highlighted
            // one.
            pictureBox1.Image = imageList1.Images[0];

            timer = new System.Windows.Forms.Timer();
            timer.Interval = 10;
            timer.Tick += new EventHandler(timer_TickOpening);

            this.Left = Screen.PrimaryScreen.WorkingArea.Right - this.Width;
            // Left is set so the right edge meets the working area's right edge. WndProc keeps the
            // height at 0 as the animation starts; where no WM_WINDOWPOSCHANGING comes (Mono on X11)
            // the window starts just tall enough for its controls, its lower part below the working
            // area. The opening animation grows it to finalHeight.
            this.Height = 30;

            timer.Start();
        }

        /// <summary>
        /// Set up the two close button images.
        /// </summary>

        private void setupIcons()
        {
            string hex =
"42 4D 9E 02 00 00 00 00 00 00 36 00 00 00 28 00 00 00 0E 00 00 00 0E 00 00 00 01 00 18 00 00 00 00 00 68 02 00 00 00 00 00 00 00 00 00 00 00 00 00 00 " +
"00 00 00 00 00 00 FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE " +
"FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC FE FC FC " +
"FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC D7 EA EE D7 EA EE FE " +
"FC FC FE FC FC FE FC FC FE FC FC D7 EA EE D7 EA EE FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC 32 27 22 7C 62 56 DC DB D9 FE FC FC FE FC " +
"FC DC DB D9 7C 62 56 32 27 22 FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC B0 BE C2 31 27 22 7A 61 56 DC DB D9 DC DB D9 7A 61 56 31 27 " +
"22 B0 BE C2 FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC FE FC FC B0 BF C2 30 26 22 77 5F 55 77 5F 55 30 26 22 B0 BF C2 FE FC FC FE FC " +
"FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC FE FC FC DB DB D9 74 5E 54 74 5E 54 DB DB D9 FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC 00 00 FE " +
"FC FC FE FC FC FE FC FC FE FC FC DA DA D9 71 5D 53 2D 25 21 2D 25 21 71 5D 53 DA DA D9 FE FC FC FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC " +
"FC DA DA D9 6F 5B 53 2C 24 21 B0 BF C2 B0 BF C2 2C 24 21 6F 5B 53 DA DA D9 FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC 1B 17 15 1B 17 15 " +
"B1 BF C2 FE FC FC FE FC FC B0 BF C2 1B 17 15 1B 17 15 FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE " +
"FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC " +
"FE FC FC FE FC FC FE FC FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC " +
"FC FE FC FC 00 00 FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC FE FC FC 00 00 ";

            var bytes1 = StringToByteArray(hex);

            string hex2 =
"42 4D 9E 02 00 00 00 00 00 00 36 00 00 00 28 00 00 00 0E 00 00 00 0E 00 00 00 01 00 18 00 00 00 00 00 68 02 00 00 00 00 00 00 00 00 00 00 00 00 00 00 " +
"00 00 00 00 00 00 B5 C5 D6 76 7B AE 39 33 86 39 33 86 39 33 86 39 33 86 39 32 86 39 33 86 39 33 86 39 32 86 39 33 86 39 33 86 76 7B AE B4 C5 D7 00 00 78 " +
"7D B1 6A 68 C9 8A 8A F4 8A 8A F4 8A 8A F4 8A 8A F4 8A 8A F4 8A 8A F4 8A 8A F4 8A 8A F4 8A 8A F4 8A 8A F4 6A 68 C9 78 7D B1 00 00 3D 38 8B 57 57 E0 57 57 E0 57 57 " +
"E0 57 57 E0 57 57 E0 57 57 E0 57 57 E0 57 57 E0 57 57 E0 57 57 E0 57 57 E0 3D 38 8B 00 00 40 3A 8E 4E 4E DC 3C 3C B6 30 30 9C 30 30 9C 3C 3C B6 4E 4E DC 4E " +
"4E DC 3C 3C B6 30 30 9C 30 30 9C 3C 3C B6 4E 4E DC 40 3A 8E 00 00 42 3D 92 46 46 D9 2B 2B 9A FF FF FF FF FF FF 55 55 AE 36 36 B4 36 36 B4 55 55 AE FF FF FF " +
"FF FF FF 2B 2B 9A 46 46 D9 42 3D 92 00 00 45 3F 96 40 40 D6 31 31 B2 52 52 AD FF FF FF FF FF FF 52 52 AD 52 52 AD FF FF FF FF FF FF 52 52 AD 31 31 B2 40 40 " +
"D6 45 3F 96 00 00 48 42 9B 3E 3E D6 3E 3E D6 30 30 B2 51 51 AD FF FF FF FF FF FF FF FF FF FF FF FF 51 51 AD 30 30 B2 3E 3E D6 3E 3E D6 48 42 9B 00 00 4B 45 " +
"9E 3E 3E D6 3E 3E D6 3E 3E D6 30 30 B2 51 51 AD FF FF FF FF FF FF 51 51 AD 30 30 B2 3E 3E D6 3E 3E D6 3E 3E D6 4B 45 9E 00 00 4E 47 A2 84 84 F7 84 84 F7 66 " +
"66 CB 74 74 BD FF FF FF FF FF FF FF FF FF FF FF FF 74 74 BD 66 66 CB 84 84 F7 84 84 F7 4E 47 A2 00 00 50 4A A6 93 93 FA 71 71 CE 7B 7B BF FF FF FF FF FF FF " +
"7B 7B BF 7B 7B BF FF FF FF FF FF FF 7B 7B BF 71 71 CE 93 93 FA 50 4A A6 00 00 53 4C A9 A1 A1 FC 62 62 B0 FF FF FF FF FF FF 81 81 C0 7C 7C CF 7C 7C CF 81 81 C0 " +
"FF FF FF FF FF FF 62 62 B0 A1 A1 FC 53 4C A9 00 00 54 4E AC A8 A8 FE 82 82 D1 67 67 B1 67 67 B1 82 82 D1 A8 A8 FE A8 A8 FE 82 82 D1 67 67 B1 67 67 B1 82 82 D1 " +
"A8 A8 FE 54 4E AC 00 00 8A 8F C8 8A 87 DE AD AD FF AD AD FF AD AD FF AD AD FF AD AD FF AD AD FF AD AD FF AD AD FF AD AD FF AD AD FF 8A 87 DE 89 8E C8 00 00 " +
"C2 CE E3 8C 8F C9 59 51 B0 59 51 B0 59 51 B0 59 51 B0 59 51 B0 59 51 B0 59 51 B0 59 51 B0 59 51 B0 59 51 B0 8C 8F C9 C0 CE E2 00 00 00 ";

            var bytes2 = StringToByteArray(hex2);

            // Both images are appended on every Show, so repeated Show calls on one instance grow
            // the list while indices 0 and 1 stay the first pair.
            imageList1.Images.Add(Image.FromStream(new System.IO.MemoryStream(bytes1)));
            imageList1.Images.Add(Image.FromStream(new System.IO.MemoryStream(bytes2)));
        }

        /// <summary>
        /// Animate opening.
        /// </summary>
        /// <param name="sender">Control responsible.</param>
        /// <param name="e">Event args</param>
        private void timer_TickOpening(Object sender, EventArgs e)
        {
            // Each 10 ms tick raises the top and adds height by 2 pixels, keeping the bottom edge
            // fixed until the final top is reached.
            this.Top = this.Top - 2;

            this.Height = this.Height + 2;

            if (this.Top > finalTop)
                return;

            // The last step can overshoot by up to a pixel, so top and height snap to their final
            // values.
            this.Top = finalTop;

            this.Height = finalHeight;

            timer.Stop();
            timer.Tick -= new EventHandler(timer_TickOpening);

            // A duration of 0 or less leaves the timer stopped, so the window stays until closed
            // by the user or by code.
            if (duration > 0)
            {
                // The seconds become the first interval; e.g. 5 gives 5000 ms before the hover
                // check begins.
                timer.Interval = duration * 1000;
                timer.Tick += new EventHandler(timer_TickDuration);
                timer.Start();
            }
        }

        /// <summary>
        /// If the window is not auto-closing, then as soon as the duration period
        /// has passed, this starts testing to see if the mouse is over it.
        /// If it is, the message remains in place.  Once the mouse is moved off
        /// of it, the message fades away.
        /// </summary>
        /// <param name="sender">Control responsible.</param>
        /// <param name="e">Event args</param>
        private void timer_TickDuration(Object sender, EventArgs e)
        {
            if (closing)
                return;

            // The timer keeps running; the handler switches to 50 ms hover polling without
            // restarting.
            timer.Tick -= new EventHandler(timer_TickDuration);
            timer.Interval = 50;
            timer.Tick += new EventHandler(timer_TickFading);
        }

        /// <summary>
        /// Test for the mouse being over the window.  Fade away when not.
        /// </summary>
        /// <param name="sender">Control responsible.</param>
        /// <param name="e">Event args</param>
        private void timer_TickFading(Object sender, EventArgs e)
        {
            if (closing)
                return;

            // Hovering restores full opacity, so fading starts again from the beginning once the
            // mouse leaves.
            if (this.Bounds.Contains(Control.MousePosition))
            {
                Opacity = 1.0;
                return;
            }

            if (Opacity <= 0.0)
            {
                timer.Stop();
                Close();
                return;
            }

            // Opacity drops by 0.05 every 50 ms, about a second from 1.0 to the 0 that closes the
            // window.
            Opacity -= 0.05;
        }

        /// <summary>
        /// Show the highlighted close image while the mouse is over it.
        /// </summary>
        private void pictureBox1_MouseEnter(object sender, EventArgs e)
        {
            if (closing)
                return;

            pictureBox1.Image = imageList1.Images[1];
        }

        /// <summary>
        /// Show the plain close image once the mouse leaves it.
        /// </summary>
        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            if (closing)
                return;

            pictureBox1.Image = imageList1.Images[0];
        }

        /// <summary>
        /// If the user clicks the close image picture box, close immediately.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // The flag stops the image handlers from acting while the window closes, and the
            // timer, which may still be opening or waiting, is released.
            closing = true;
            timer.Dispose();
            Close();
        }

        /// <summary>
        /// Synchronize the click on this window with the C# OnClick method.
        /// </summary>
        /// <param name="sender">Control responsible.</param>
        /// <param name="e">Event args</param>
        private void handleClick(Object sender, EventArgs e)
        {
            // Clicks on the panel are passed on as clicks on the form, so form Click subscribers
            // also see clicks on the message area.
            this.OnClick(e);
        }

        /// <summary>
        /// On closing, remove this from the stacking list, so other windows
        /// can occupy its spot above the bottom right corner.
        /// </summary>
        /// <param name="sender">Control responsible.</param>
        /// <param name="e">Event args</param>
        private void FormNotify_FormClosing(object sender, FormClosingEventArgs e)
        {
            lock (lockShowing)
            {
                // Removing the window lets later windows reuse its slot; windows still showing do
                // not move.
                showing.Remove(this);
            }
        }

        #region Initialize GUI

        /// <summary>
        /// Initialize GUI.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panel1 = new Panel();
            imageList1 = new ImageList(components);
            pictureBox1 = new PictureBox();
            textBox1 = new TextBox();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = SystemColors.Info;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(textBox1);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(260, 100);
            panel1.TabIndex = 0;
            panel1.Click += new EventHandler(handleClick);
            // 
            // imageList1
            // 
            imageList1.ColorDepth = ColorDepth.Depth8Bit;
            imageList1.ImageSize = new Size(16, 16);
            imageList1.TransparentColor = Color.Transparent;
            // 
            // pictureBox1
            // 
            pictureBox1.Cursor = Cursors.Hand;
            pictureBox1.Location = new Point(239, 7);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(16, 16);
            pictureBox1.TabIndex = 2;
            pictureBox1.TabStop = false;
            pictureBox1.MouseLeave += new EventHandler(pictureBox1_MouseLeave);
            pictureBox1.Click += new EventHandler(pictureBox1_Click);
            pictureBox1.MouseEnter += new EventHandler(pictureBox1_MouseEnter);
            // 
            // textBox1
            // 
            textBox1.BackColor = SystemColors.Info;
            textBox1.BorderStyle = BorderStyle.None;
            textBox1.Cursor = Cursors.Default;
            textBox1.Dock = DockStyle.Bottom;
            textBox1.Location = new Point(0, 27);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.Size = new Size(258, 71);
            textBox1.TabIndex = 4;
            textBox1.TabStop = false;
            textBox1.Text = "This is the message";
            textBox1.TextAlign = HorizontalAlignment.Center;
            // 
            // FormNotify
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(260, 100);
            Controls.Add(pictureBox1);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormNotify";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.Manual;
            Text = "Notification";
            FormClosing += new FormClosingEventHandler(FormNotify_FormClosing);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Convert between byte array and standard binary string format.
        /// </summary>
        /// <param name="hex">Standard binary string format.  Two hex digits and one space per byte.</param>
        /// <returns>Byte array.</returns>
        public static byte[] StringToByteArray(string hex)
        {
            // Each byte takes three characters, two hex digits and a space, so the string must end
            // with a space or the last byte is dropped.
            int NumberChars = hex.Length / 3;
            byte[] bytes = new byte[NumberChars];
            for (int i = 0; i < NumberChars; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 3, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Field order and int sizes follow the Win32 MINMAXINFO layout that the marshaller copies
        /// to and from the message.
        /// </summary>
        private struct MinMaxInfo
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        private struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Field order matches the Win32 WINDOWPOS layout; the two handles stay pointer-sized.
        /// </summary>
        private struct WindowPos
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int width;
            public int height;
            public uint flags;
        }
    }
}
