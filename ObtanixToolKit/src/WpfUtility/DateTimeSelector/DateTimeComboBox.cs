/*
 * An editable combo box whose only item is a Calendar, so the drop-down shows the calendar. The
 * chosen value lives in a nullable field and is shown as text in the date format and time format
 * joined by a space. A value comes either from a calendar date, which keeps the current time of
 * day, or from text typed and committed with Enter. Both paths go through Select, which stores the
 * value, redraws the text and raises DateTimeSelected. FormatListConverter and its two subclasses
 * give the property grid fixed lists of formats, and the first entry of each list is the control's
 * default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.DateTimeSelector
{
    /// <summary>
    /// A date and time shown in the date and time formats chosen, to be typed (Enter commits) or
    /// picked from a calendar that drops down (the time of day is kept). A committed value raises
    /// DateTimeSelected; opening or closing the drop-down raises DropDownOpenChanged.
    /// </summary>
    public class DateTimeComboBox : ComboBox
    {
        public static readonly RoutedEvent DateTimeSelectedEvent = EventManager.RegisterRoutedEvent(
            "DateTimeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DateTimeComboBox));

        public static readonly RoutedEvent DropDownOpenChangedEvent = EventManager.RegisterRoutedEvent(
            "DropDownOpenChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DateTimeComboBox));

        private readonly System.Windows.Controls.Calendar _calendar = new System.Windows.Controls.Calendar();
        private DateTime? _selectedDateTime;
        /// <summary>
        /// A new control therefore formats as "yyyy-MM-dd HH:mm:ss" until either format is set.
        /// </summary>
        private string _dateFormat = DateFormatConverter.SupportedDateFormats[0];
        private string _timeFormat = TimeFormatConverter.SupportedTimeFormats[0];

        public DateTimeComboBox()
        {
            // Editable so text can be typed. The calendar is added as the single item so that it
            // renders inside the drop-down.
            IsEditable = true;
            Items.Add(_calendar);
            _calendar.SelectedDatesChanged += CalendarSelectedDatesChanged;
            DropDownOpened += (sender, e) => RaiseEvent(new RoutedEventArgs(DropDownOpenChangedEvent, this));
            DropDownClosed += (sender, e) => RaiseEvent(new RoutedEventArgs(DropDownOpenChangedEvent, this));
        }

        public event RoutedEventHandler DateTimeSelected
        {
            add { AddHandler(DateTimeSelectedEvent, value); }
            remove { RemoveHandler(DateTimeSelectedEvent, value); }
        }

        public event RoutedEventHandler DropDownOpenChanged
        {
            add { AddHandler(DropDownOpenChangedEvent, value); }
            remove { RemoveHandler(DropDownOpenChangedEvent, value); }
        }

        public string DateFormat
        {
            get { return _dateFormat; }
            // Changing a format redraws the text at once. The string is not checked against the
            // supported lists here.
            set { _dateFormat = value; ShowSelected(); }
        }

        public string TimeFormat
        {
            get { return _timeFormat; }
            set { _timeFormat = value; ShowSelected(); }
        }

        public bool ReadOnly
        {
            get { return IsReadOnly; }
            set
            {
                IsReadOnly = value;
                // Read-only also disables the calendar. CalendarSelectedDatesChanged and OnKeyDown
                // both ignore input while read-only.
                _calendar.IsEnabled = !value;
            }
        }

        public DateTime? SelectedDateTime
        {
            get { return _selectedDateTime; }
            set
            {
                // Setting the property only shows the value and raises no event; only Select
                // raises DateTimeSelected.
                _selectedDateTime = value;
                ShowSelected();
            }
        }

        private string Format
        {
            get { return _dateFormat + " " + _timeFormat; }
        }

        private void ShowSelected()
        {
            // A null value shows as empty text. Formatting uses the current culture, which affects
            // the "tt" designator and separators.
            Text = _selectedDateTime.HasValue ? _selectedDateTime.Value.ToString(Format, CultureInfo.CurrentCulture) : string.Empty;
        }

        private void Select(DateTime value)
        {
            SelectedDateTime = value;
            RaiseEvent(new RoutedEventArgs(DateTimeSelectedEvent, this));
        }

        private void CalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared calendar selection, with SelectedDate null, changes nothing.
            if (ReadOnly || !_calendar.SelectedDate.HasValue)
            {
                return;
            }
            // With 14:30 currently held, picking a day gives that day at 14:30. With no value
            // held, it gives midnight.
            TimeSpan timeOfDay = _selectedDateTime.HasValue ? _selectedDateTime.Value.TimeOfDay : TimeSpan.Zero;
            IsDropDownOpen = false;
            Select(_calendar.SelectedDate.Value.Date + timeOfDay);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base ComboBox handles the key first, so its own keyboard behaviour is kept.
            base.OnKeyDown(e);
            DateTime value;
            if (e.Key == Key.Enter && !ReadOnly)
            {
                // The exact displayed format is tried first, then any form the current culture
                // parses. If both fail, the text is reset to the stored value. Enter is marked
                // handled either way.
                if (DateTime.TryParseExact(Text, Format, CultureInfo.CurrentCulture, DateTimeStyles.None, out value)
                    || DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                {
                    Select(value);
                }
                else
                {
                    ShowSelected();
                }
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A list of formats offered in the property grid; only they can be chosen.
    /// </summary>
    public abstract class FormatListConverter : System.ComponentModel.StringConverter
    {
        private readonly string[] _formats;

        protected FormatListConverter(string[] formats)
        {
            _formats = formats;
        }

        /// <summary>
        /// Supported and exclusive together make the grid offer a drop-down list that allows only
        /// these strings.
        /// </summary>
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(_formats);
        }
    }

    /// <summary>
    /// The date formats a date and time can be shown in.
    /// </summary>
    public class DateFormatConverter : FormatListConverter
    {
        /// <summary>
        /// The first entry is the control's default date format, so the order matters.
        /// </summary>
        public static readonly string[] SupportedDateFormats = { "yyyy-MM-dd", "dd.MM.yyyy", "MM/dd/yyyy", "dd/MM/yyyy" };

        public DateFormatConverter()
            : base(SupportedDateFormats)
        {
        }
    }

    /// <summary>
    /// The time formats a date and time can be shown in.
    /// </summary>
    public class TimeFormatConverter : FormatListConverter
    {
        /// <summary>
        /// The first entry is the control's default time format.
        /// </summary>
        public static readonly string[] SupportedTimeFormats = { "HH:mm:ss", "HH:mm", "hh:mm:ss tt", "hh:mm tt" };

        public TimeFormatConverter()
            : base(SupportedTimeFormats)
        {
        }
    }
}
