/*
 * Shows a document's properties page in a resizable window that hosts a WebBrowser control. The
 * constructor stores an auth token as an HttpOnly cookie for the server URL before anything loads.
 * Load then restores the saved position and size, pulls the window back inside the working area of
 * its screen, and only after that navigates to the stored URI. FormClosing writes the position and
 * normal-state size back to application settings, so the next dialog reopens where this one
 * closed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using iManage10.Properties;
using iManage10;

namespace iManage10
{
    public partial class DocPropertiesDlg : Form
    {
        private const int INTERNET_COOKIE_HTTPONLY = 0x2000;

        private Uri dialogURI{ get; set;}
        public DocPropertiesDlg(string title, string server_url, string uriString, string token)
        {
            InitializeComponent();
            // The cookie is set through WinINet, whose cookie store the WebBrowser control uses,
            // so it must be in place before Navigate runs in Load; the HttpOnly flag keeps it out
            // of page script.
            InternetSetCookieEx(server_url, null, "X-Auth-Token=" + token,
                INTERNET_COOKIE_HTTPONLY, 0);
            dialogURI = new Uri(uriString);
            Text = title;
        }
        private void DocPropertiesDlg_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
                Text = Resources.MenuDocPropsTooltip;
            Location = Settings.Default.DocPropertiesLocation;
            Size = Settings.Default.DocPropertiesSize;
            Rectangle screenRect = Screen.GetWorkingArea(this.DesktopBounds);
            // Each axis is shifted back by its overhang. For example, with a working area whose
            // right edge is 1920 and a window at Left 1800 with width 454, Right is 2254, so Left
            // drops by 334 to 1466. A window wider or taller than the area is then shrunk to fit.
            if (!screenRect.Contains(this.DesktopBounds))
            {
                if (DesktopBounds.Left < screenRect.Left)
                {
                    this.Left += screenRect.Left - DesktopBounds.Left;
                    this.Width = DesktopBounds.Width;
                }
                else if (DesktopBounds.Right > screenRect.Right)
                {
                    this.Left -= DesktopBounds.Right - screenRect.Right;
                    this.Width = DesktopBounds.Width;
                }
                if (DesktopBounds.Bottom > screenRect.Bottom)
                {
                    this.Top -= DesktopBounds.Bottom - screenRect.Bottom;
                    this.Height = DesktopBounds.Height;
                }
                else if (DesktopBounds.Top < screenRect.Top)
                {
                    this.Top += screenRect.Top - DesktopBounds.Top;
                    this.Height = DesktopBounds.Height;
                }
                if (this.Size.Width > screenRect.Width)
                {
                    this.Size = new Size(screenRect.Width, this.Size.Height);
                }
                if (this.Height > screenRect.Height)
                {
                    this.Size= new Size(this.Size.Width, screenRect.Height);
                }
            }
            webBrowser.Navigate(dialogURI);
        }

        private void DocPropertiesDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            Settings.Default.DocPropertiesLocation = Location;
            // When the window is maximized or minimized, RestoreBounds gives its normal-state
            // size, so closing while maximized does not save the full-screen size.
            if (this.WindowState == FormWindowState.Normal)
            {
                Settings.Default.DocPropertiesSize = Size;
            }
            else
            {
                Settings.Default.DocPropertiesSize = this.RestoreBounds.Size;
            }
            Settings.Default.Save();
        }

        [DllImport("wininet.dll", EntryPoint = "InternetSetCookieEx")]
        private static extern InternetCookieState InternetSetCookieEx(string lpszURL, string lpszCookieName, string lpszCookieData, int dwFlags, int dwReserved);
    }
}
