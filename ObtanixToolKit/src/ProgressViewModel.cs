/*
 * Holds progress-dialog state as WPF dependency properties, so views can bind to the message,
 * progress text, range, step, current value and indeterminate flag and be notified when they
 * change. Callers set the range and step, then call PerformStep to advance the value. All access
 * goes through GetValue and SetValue, which must run on the thread that owns this
 * DependencyObject.
 */
using System.Windows;

namespace Obtanix.ToolKit
{
    class ProgressViewModel : DependencyObject
    {
        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }
        /// <summary>
        /// The metadata only supplies a default, here null, so there is no message until one is
        /// set. No change or coercion callbacks are registered.
        /// </summary>
        public static readonly DependencyProperty MessageTextProperty =
            DependencyProperty.Register("MessageText", typeof(string), typeof(ProgressViewModel),
                new UIPropertyMetadata(null));

        public string ProgressText
        {
            get { return (string)GetValue(ProgressTextProperty); }
            set { SetValue(ProgressTextProperty, value); }
        }
        public static readonly DependencyProperty ProgressTextProperty =
            DependencyProperty.Register("ProgressText", typeof(string), typeof(ProgressViewModel),
                new UIPropertyMetadata(null));

        public int ProgressMinimum
        {
            get { return (int)GetValue(ProgressMinimumProperty); }
            set { SetValue(ProgressMinimumProperty, value); }
        }
        /// <summary>
        /// The minimum defaults to 1, not 0. ProgressValue also starts at 1, so a fresh instance
        /// sits at the low end of the range 1..100.
        /// </summary>
        public static readonly DependencyProperty ProgressMinimumProperty =
            DependencyProperty.Register("ProgressMinimum", typeof(int), typeof(ProgressViewModel),
                new UIPropertyMetadata(1));

        public int ProgressMaximum
        {
            get { return (int)GetValue(ProgressMaximumProperty); }
            set { SetValue(ProgressMaximumProperty, value); }
        }
        /// <summary>
        /// The default maximum is 100, paired with the minimum of 1 above.
        /// </summary>
        public static readonly DependencyProperty ProgressMaximumProperty =
            DependencyProperty.Register("ProgressMaximum", typeof(int), typeof(ProgressViewModel),
                new UIPropertyMetadata(100));

        public int ProgressStep
        {
            get { return (int)GetValue(ProgressStepProperty); }
            set { SetValue(ProgressStepProperty, value); }
        }
        /// <summary>
        /// With the default step of 1, reaching the maximum from the default start takes 99 calls
        /// to PerformStep (1 + 99 = 100).
        /// </summary>
        public static readonly DependencyProperty ProgressStepProperty =
            DependencyProperty.Register("ProgressStep", typeof(int), typeof(ProgressViewModel),
                new UIPropertyMetadata(1));

        public int ProgressValue
        {
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(int), typeof(ProgressViewModel),
                new UIPropertyMetadata(1));

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
        /// <summary>
        /// False by default, so the bar shows ProgressValue within the range rather than continuous
        /// activity.
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressViewModel),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Reads and writes through the dependency properties, so bound views see the new value.
        /// For example, value 40 with step 5 becomes 45. The result is not compared with
        /// ProgressMaximum here.
        /// </summary>
        public void PerformStep()
        {
            this.ProgressValue += this.ProgressStep;
        }
    }
}
