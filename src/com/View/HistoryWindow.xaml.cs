/*
 * Shows the meeting's captured lines live and keeps the empty-state text and the button states in
 * step with that shared collection. The constructor binds the list straight to the view model's
 * entries and listens for changes until the window closes; each change refreshes the empty state
 * and follows new lines only if the reader is already at the bottom. Copy, Save and Clear all act
 * on the transcript through the view model. Summarize awaits a summary from the view model and
 * shows it in a panel that Copy and Save then use. The _summarizing flag links Summarize_Click and
 * UpdateEmpty, so the button stays off while a request runs.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using MineTec.Localization;
using MineTec.ViewModels;

namespace MineTec.com.View
{
    /// <summary>
    /// The meeting transcript viewer: the line-by-line written record, with a scrollbar.
    /// Summarize asks once, on demand, for a summary of the lines the user can already see.
    /// The result shows above the record, with Copy and Save beside it. The transcript itself
    /// is never altered.
    /// </summary>
    public partial class HistoryWindow : Window
    {
        private readonly MainViewModel _vm;
        /// <summary>
        /// True only while one summary request is in flight; UpdateEmpty reads it to keep Summarize
        /// disabled, and Summarize_Click reads it to drop a second click.
        /// </summary>
        private bool _summarizing;

        public HistoryWindow(MainViewModel vm)
        {
            InitializeComponent();
            WindowAppearance.Apply(this, "\uE8A5");

            _vm = vm;
            // Binding to the live collection itself means adds and removes show up without copying
            // or refreshing the list.
            Lines.ItemsSource = vm.Meeting.Entries;

            // Watch the meeting for its whole life: new lines land here as they are captured,
            // and Clear (the main window's button) empties it from behind this open window.
            vm.Meeting.Entries.CollectionChanged += OnLinesChanged;
            // The meeting outlives this window, so without this the collection would keep the
            // closed window alive and keep calling its handler.
            Closed += (_, _) => vm.Meeting.Entries.CollectionChanged -= OnLinesChanged;

            // Waits for Loaded because the list's ScrollViewer and item containers only exist once
            // the template is applied and laid out.
            Loaded += (_, _) =>
            {
                UpdateEmpty();
                ScrollToEnd();
            };
        }

        private void OnLinesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs for every kind of change, so a reset from Clear in the main window also brings
            // back the empty-state text.
            UpdateEmpty();
            // A summary of lines that are now gone no longer applies, so it is hidden and emptied.
            if (_vm.Meeting.IsEmpty)
            {
                SummaryPanel.Visibility = Visibility.Collapsed;
                SummaryText.Text = "";
            }
            // Follow the newest line, but only when already at the bottom — never yank a
            // reader away from a line they are re-reading somewhere in the middle.
            if (e.Action == NotifyCollectionChangedAction.Add && IsAtBottom())
                ScrollToEnd();
        }

        private void UpdateEmpty()
        {
            bool empty = _vm.Meeting.IsEmpty;
            EmptyText.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
            Lines.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
            // Copy, Save and Clear need at least one line; Summarize also waits for any running
            // request to finish.
            CopyButton.IsEnabled = SaveButton.IsEnabled = ClearButton.IsEnabled = !empty;
            SummarizeButton.IsEnabled = !empty && !_summarizing;
        }

        private bool IsAtBottom()
        {
            var host = FindScrollViewer(Lines);
            // A 4-pixel tolerance absorbs rounding: with ScrollableHeight 500, an offset of 497
            // still counts as the bottom. With no viewer found yet, it counts as the bottom, so
            // new lines are still followed.
            return host is null || host.VerticalOffset >= host.ScrollableHeight - 4;
        }

        private void ScrollToEnd()
        {
            // Guard needed because ^1 on an empty collection would throw.
            if (_vm.Meeting.Entries.Count > 0)
                Lines.ScrollIntoView(_vm.Meeting.Entries[^1]);
        }

        /// <summary>
        /// Depth-first search that checks root itself first and returns the first ScrollViewer
        /// found, or null if the subtree has none.
        /// </summary>
        private static ScrollViewer? FindScrollViewer(DependencyObject root)
        {
            if (root is ScrollViewer sv) return sv;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var found = FindScrollViewer(VisualTreeHelper.GetChild(root, i));
                if (found is not null) return found;
            }
            return null;
        }

        // --- actions ---------------------------------------------------------

        private void Copy_Click(object? sender, RoutedEventArgs e)
        {
            CopyText(_vm.MeetingText());
        }

        private void CopySummary_Click(object? sender, RoutedEventArgs e)
        {
            CopyText(SummaryText.Text);
        }

        private void CopyText(string text)
        {
            // Blank text, such as an empty summary, does nothing and leaves the footer unchanged.
            if (string.IsNullOrWhiteSpace(text)) return;
            try
            {
                Clipboard.SetText(text);
                FooterStatus.Text = Loc.T("Hist_Copied");
            }
            catch // clipboard can be locked by another process — say so, quietly
            {
                FooterStatus.Text = Loc.T("Hist_CopyFailed");
            }
        }

        private void Save_Click(object? sender, RoutedEventArgs e)
        {
            // The invariant culture keeps the stamp's digits and separators the same on every
            // locale; the time uses a hyphen because a colon is not allowed in Windows file names.
            var dialog = new SaveFileDialog
            {
                FileName = "Meeting " + DateTime.Now.ToString("yyyy-MM-dd HH-mm",
                    System.Globalization.CultureInfo.InvariantCulture),
                Filter = Loc.T("Hist_FilterTxt") + "|*.txt|" + Loc.T("Hist_FilterSrt") + "|*.srt",
                DefaultExt = ".txt",
                AddExtension = true,
                OverwritePrompt = true
            };
            // ShowDialog returns false or null on cancel or close, and nothing is written.
            if (dialog.ShowDialog(this) != true) return;
            try
            {
                // FilterIndex counts from 1, so 2 is the subtitle filter; a typed name ending in
                // .srt also picks subtitles even under the text filter.
                bool srt = dialog.FilterIndex == 2
                    || dialog.FileName.EndsWith(".srt", StringComparison.OrdinalIgnoreCase);
                string text = srt ? _vm.MeetingSrt() : _vm.MeetingText();
                // A summary, when there is one, leads a plain save too: it is the takeaway.
                // An SRT file stays pure subtitle format — a label at 0.0s would lie about it.
                if (!srt && !string.IsNullOrWhiteSpace(SummaryText.Text))
                    text = Loc.T("Sum_Title") + Environment.NewLine
                         + SummaryText.Text.Trim() + Environment.NewLine
                         + Environment.NewLine + text;
                // Replaces the whole file; UTF8Encoding(true) writes a byte order mark so editors
                // read the text as UTF-8.
                System.IO.File.WriteAllText(dialog.FileName, text, new System.Text.UTF8Encoding(true));
                FooterStatus.Text = Loc.T("Hist_Saved", System.IO.Path.GetFileName(dialog.FileName));
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                // Only file-system and permission errors are caught here; anything else still
                // propagates.
                MessageBox.Show(this, Loc.T("Hist_SaveFailed"), Loc.T("Hist_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Clear_Click(object? sender, RoutedEventArgs e)
        {
            // Ask first: clearing empties the whole record, and No is the default answer.
            var answer = MessageBox.Show(this,
                Loc.T("Hist_ClearConfirm"),
                Loc.T("Hist_Title"), MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No);
            if (answer != MessageBoxResult.Yes) return;
            _vm.Meeting.Clear();
            // The summary described the cleared lines, so it is hidden and emptied; Copy and Save
            // then stop using it.
            SummaryPanel.Visibility = Visibility.Collapsed;
            SummaryText.Text = "";
            FooterStatus.Text = "";
            UpdateEmpty();
        }

        /// <summary>
        /// Asks for a summary of what the window already shows and displays the result above
        /// the record with Copy and Save. One request at a time: Summarize is disabled until
        /// the answer lands (or fails).
        /// </summary>
        private async void Summarize_Click(object? sender, RoutedEventArgs e)
        {
            if (_summarizing) return;
            _summarizing = true;
            // With _summarizing already true, this disables Summarize before the first await.
            UpdateEmpty();
            FooterStatus.Text = Loc.T("Sum_Working");
            try
            {
                // A null text means the request failed; failure may carry a reason to show.
                var (text, failure) = await _vm.SummarizeMeetingAsync();
                if (text is not null)
                {
                    SummaryText.Text = text;
                    SummaryPanel.Visibility = Visibility.Visible;
                    FooterStatus.Text = "";
                }
                else
                {
                    // Falls back to the generic wording when no reason came back.
                    FooterStatus.Text = failure ?? Loc.T("Sum_Failed");
                }
            }
            finally
            {
                _summarizing = false;
                // The window may have closed during the await; once it is no longer loaded, the
                // controls are left alone.
                if (IsLoaded) UpdateEmpty();
            }
        }
    }
}
