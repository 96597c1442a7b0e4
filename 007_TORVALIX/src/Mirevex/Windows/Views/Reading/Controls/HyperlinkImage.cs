/*
 * Displays an image with a one-pixel blue border around its render area and opens NavigateUri
 * through the system shell when clicked. Pressing the left button captures the mouse and marks the
 * event handled. Releasing it starts the process and then releases capture.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Controls
{
    public class HyperlinkImage : Image
    {
        /// <summary>
        /// One static pen is shared by every instance.
        /// </summary>
        private static Pen pen = new Pen()
        {
            Brush = Brushes.Blue,
            Thickness = 1
        };

        public HyperlinkImage()
            : base()
        {

        }


        [System.ComponentModel.TypeConverter(typeof(UriTypeConverter))]
        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }
        // Using a DependencyProperty as the backing store for NavigateUri.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkImage), new PropertyMetadata());

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            CaptureMouse();
            args.Handled = true;
            base.OnMouseLeftButtonDown(args);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {
            if (NavigateUri != null)
            {
                // File URIs open by local path and all others by absolute URI. If NavigateUri is
                // null, the click only releases capture.
                Process.Start(NavigateUri.IsFile ? NavigateUri.LocalPath : NavigateUri.AbsoluteUri);
            }
            ReleaseMouseCapture();
            args.Handled = true;
            base.OnMouseLeftButtonUp(args);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // The rectangle starts at (0,0) and spans RenderSize, so the border is drawn over the
            // image's edges.
            dc.DrawRectangle(null, pen, new Rect(RenderSize));
        }
    }
}
