/*
 * Help window that can open scrolled to its virtual device section. Contents entries scroll to
 * named elements, and a link opens the driver product page.
 */
using System.Windows;
using MineTec.Services;

namespace MineTec.com.View;

public partial class GuideWindow
{
    public GuideWindow() : this(GuideSection.Top) { }

    public GuideWindow(GuideSection section)
    {
        InitializeComponent();
        WindowAppearance.Apply(this, "\uE897");
        // The scroll waits for Loaded so that layout offsets are valid.
        if (section == GuideSection.VirtualDevice)
            Loaded += (_, _) => ScrollTo(VirtualDeviceSection);
    }

    // Anchors are FrameworkElements; scroll by measuring the element's offset from the top.
    private void ScrollTo(FrameworkElement heading)
    {
        System.Windows.Point pos = heading.TransformToAncestor(Scroller).Transform(new System.Windows.Point(0, 0));
        // Adds the offset to the current scroll position, since the offset is measured from the
        // visible top.
        Scroller.ScrollToVerticalOffset(Scroller.VerticalOffset + pos.Y);
    }

    private void Toc_Click(object sender, RoutedEventArgs e)
    {
        // Entries without a string Tag, or whose name matches no element, do nothing.
        if (sender is FrameworkContentElement h && h.Tag is string name &&
            FindName(name) is FrameworkElement el)
            ScrollTo(el);
    }

    private void VbAudio_Click(object sender, RoutedEventArgs e) =>
        VirtualCableInstaller.OpenProductPage();
}
