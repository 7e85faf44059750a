/*
 * Keeps a borderless WinForms form holding a WebBrowser positioned exactly over a WPF element. The
 * class is its own IWin32Window, returning the WPF window's handle, so the form is shown as owned
 * by that window and stays above it. Owner and element events re-run SetPosition to track moves
 * and resizes.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace VLauncher
{
    /// <summary>
    /// WinForms WebBrowser 를 WPF 창의 placementTarget 영역 위에 띄우는 창
    /// </summary>
    public class WebBrowserOverlayWF : System.Windows.Forms.IWin32Window
    {
        private Window _owner;
        private FrameworkElement _placementTarget;
        private System.Windows.Forms.Form _form;

        public System.Windows.Forms.WebBrowser WebBrowser;

        // 오버레이 창의 소유자(WPF 창) 핸들
        IntPtr System.Windows.Forms.IWin32Window.Handle
        {
            // Computed on each access; it is valid once the window is loaded, which is when the
            // form is shown.
            get { return new WindowInteropHelper(_owner).Handle; }
        }

        public WebBrowserOverlayWF(FrameworkElement placementTarget)
        {
            _placementTarget = placementTarget;
            // The element must already sit inside a Window; otherwise _owner is null and the event
            // hookups below throw.
            _owner = Window.GetWindow(placementTarget);

            WebBrowser = new System.Windows.Forms.WebBrowser();
            WebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;

            _form = new System.Windows.Forms.Form();
            _form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            _form.ShowInTaskbar = false;
            // Manual start position stops WinForms from overriding the bounds set by SetPosition.
            _form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            _form.Controls.Add(WebBrowser);

            // 창이 뜨면 같이 뜨고, 움직이면 따라가고, 닫히면 같이 닫힌다
            _owner.Loaded += delegate { _form.Show(this); SetPosition(); };
            _owner.LocationChanged += delegate { SetPosition(); };
            _placementTarget.SizeChanged += delegate { SetPosition(); };
            // Closing the WPF window also closes the overlay form.
            _owner.Closed += delegate { _form.Close(); };
        }

        private void SetPosition()
        {
            PresentationSource source = PresentationSource.FromVisual(_placementTarget);
            // The element has no presentation source before it is connected to a shown window.
            if (source == null)
            {
                return;
            }

            Matrix toDevice = source.CompositionTarget.TransformToDevice;
            Point topLeft = _placementTarget.PointToScreen(new Point(0, 0));
            // PointToScreen already returns device pixels, but ActualWidth and ActualHeight are in
            // device-independent units, so they are scaled; at 150% a 400×300 element becomes
            // 600×450.
            Vector size = toDevice.Transform(new Vector(_placementTarget.ActualWidth, _placementTarget.ActualHeight));

            // Casts truncate fractional pixels.
            _form.SetBounds((int)topLeft.X, (int)topLeft.Y, (int)size.X, (int)size.Y);
        }
    }
}
