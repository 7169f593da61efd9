/*
 * Gives a WPF window a generated icon and a dark title bar through the desktop window manager. In
 * High Contrast mode it uses system brushes and the default caption colours instead. Apply sets
 * the icon right away, but the title bar must wait for SourceInitialized, when the window handle
 * exists. A WindowTracker per window then listens for system parameter changes and redraws both
 * parts, until Closed removes its handlers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MineTec.com.View
{
    /// <summary>
    /// Paints a window's icon and its title bar, and repaints them when High Contrast is switched.
    /// </summary>
    internal static class WindowAppearance
    {
        // DWMWINDOWATTRIBUTE values.
        private const int UseImmersiveDarkMode = 20;
        private const int CaptionColorAttribute = 35;
        private const int TextColorAttribute = 36;

        // DWMWA_CAPTION_COLOR and DWMWA_TEXT_COLOR accept this marker in place of a colour to use the system default.
        private const int DefaultColor = -1;

        // Dark caption colour.
        private static readonly Color CaptionColor = Color.FromRgb(0x40, 0x40, 0x40);

        // Colour of the icon glyph.
        private static readonly Color AccentColor = Color.FromRgb(0xFF, 0xD9, 0x66);

        [DllImport("dwmapi.dll", ExactSpelling = true)]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int valueSize);

        /// <summary>
        /// Can be called before the window is shown, since only the icon is set now and the title
        /// bar follows on SourceInitialized.
        /// </summary>
        public static void Apply(Window window, string glyph)
        {
            var tracker = new WindowTracker(window, glyph);

            window.Icon = CreateIcon(glyph);
            window.SourceInitialized += tracker.OnSourceInitialized;
            window.Closed += tracker.OnClosed;
        }

        private static void ApplyTitleBar(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            var highContrast = SystemParameters.HighContrast;

            // In High Contrast, Windows keeps full control of the caption.
            SetAttribute(handle, UseImmersiveDarkMode, highContrast ? 0 : 1);
            SetAttribute(handle, CaptionColorAttribute, highContrast ? DefaultColor : ToColorRef(CaptionColor));
            SetAttribute(handle, TextColorAttribute, highContrast ? DefaultColor : ToColorRef(Colors.White));
        }

        private static ImageSource CreateIcon(string glyph)
        {
            var highContrast = SystemParameters.HighContrast;
            // High Contrast swaps the fixed colours for the system window and text brushes, so the
            // icon follows the active theme.
            var tileBrush = highContrast ? SystemColors.WindowBrush : new SolidColorBrush(CaptionColor);
            var glyphBrush = highContrast ? SystemColors.WindowTextBrush : new SolidColorBrush(AccentColor);

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                // Drawn on a 32-unit square with 6-unit corner radii.
                context.DrawRoundedRectangle(tileBrush, null, new Rect(0, 0, 32, 32), 6, 6);

                var glyphText = new FormattedText(glyph, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe MDL2 Assets"), 20, glyphBrush, 2);
                // Centers the glyph. Example: a glyph 20 units wide starts at x = (32 - 20) / 2 =
                // 6.
                context.DrawText(glyphText, new Point((32 - glyphText.Width) / 2, (32 - glyphText.Height) / 2));
            }

            // The 32-unit drawing is rendered at 192 DPI into 64 pixels, so each unit becomes two
            // pixels. This matches the pixelsPerDip of 2 passed to FormattedText.
            var bitmap = new RenderTargetBitmap(64, 64, 96 * 2, 96 * 2, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // Both the bitmap and the frame are frozen, so the icon can be shared and read across
            // threads.
            bitmap.Freeze();

            var frame = BitmapFrame.Create(bitmap);
            frame.Freeze();
            return frame;
        }

        /// <summary>
        /// Packs the colour as red in the low byte, then green, then blue. Example: White gives
        /// 0xFFFFFF, and CaptionColor gives 0x404040.
        /// </summary>
        private static int ToColorRef(Color color) => color.R | (color.G << 8) | (color.B << 16);

        /// <summary>
        /// The return code of DwmSetWindowAttribute is dropped, so a rejected attribute leaves the
        /// title bar unchanged without any error.
        /// </summary>
        private static void SetAttribute(IntPtr handle, int attribute, int value)
            => DwmSetWindowAttribute(handle, attribute, ref value, Marshal.SizeOf(typeof(int)));

        /// <summary>
        /// Keeps the window and glyph together so that Refresh can rebuild the icon later.
        /// </summary>
        private sealed class WindowTracker
        {
            private readonly Window window;
            private readonly string glyph;

            public WindowTracker(Window window, string glyph)
            {
                this.window = window;
                this.glyph = glyph;
            }

            public void OnSourceInitialized(object sender, EventArgs e)
            {
                ApplyTitleBar(window);

                // Follow High Contrast being switched on or off while the window is open.
                SystemParameters.StaticPropertyChanged += OnSystemParametersChanged;
            }

            public void OnClosed(object sender, EventArgs e)
            {
                // Removes every handler this tracker added, so a closed window is no longer
                // referenced from the static event.
                SystemParameters.StaticPropertyChanged -= OnSystemParametersChanged;

                window.SourceInitialized -= OnSourceInitialized;
                window.Closed -= OnClosed;
            }

            private void OnSystemParametersChanged(object sender, PropertyChangedEventArgs e)
            {
                // A null or empty property name signals that any parameter may have changed, so it
                // also triggers a refresh.
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != nameof(SystemParameters.HighContrast))
                    return;

                // The event can be raised off the UI thread. The refresh is then posted to the
                // window's dispatcher, and skipped once that dispatcher is shutting down.
                if (!window.Dispatcher.CheckAccess())
                {
                    if (!window.Dispatcher.HasShutdownStarted)
                        window.Dispatcher.BeginInvoke(new Action(Refresh));
                    return;
                }

                Refresh();
            }

            private void Refresh()
            {
                // Skips windows that are not loaded, so the title bar is not written before a
                // handle is ready.
                if (!window.IsLoaded)
                    return;

                window.Icon = CreateIcon(glyph);
                ApplyTitleBar(window);
            }
        }
    }
}
