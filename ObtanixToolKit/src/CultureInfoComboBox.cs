/*
 * Provides a WPF combo box that binds to an array of CultureInfo values and to a selected
 * CultureInfo through two dependency properties. Each culture is shown through a wrapper whose
 * display text is the culture's NativeName. Cultures and SelectedCulture can be set in either
 * order. A new Cultures array rebuilds the items and reselects the current SelectedCulture, and a
 * new SelectedCulture selects its matching item. When the user picks an item, its culture is
 * written back to SelectedCulture.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit
{
    internal class CultureInfoComboBox : ComboBox
    {
        /// <summary>
        /// Stores the list of cultures available to select from.
        /// </summary>
        public static readonly DependencyProperty CulturesProperty =
                DependencyProperty.Register("Cultures",
                                            typeof(CultureInfo[]),
                                            typeof(CultureInfoComboBox),
                                            new PropertyMetadata(null, OnCulturesChanged));

        public CultureInfo[] Cultures
        {
            get { return (CultureInfo[])GetValue(CulturesProperty); }
            set { SetValue(CulturesProperty, value); }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Called from framework")]
        private static void OnCulturesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var combo = d as CultureInfoComboBox;

            if (combo != null)
            {
                // Clearing drops the selection, but OnSelectionChanged skips a null SelectedItem,
                // so SelectedCulture keeps its value and can still be matched in the loop below.
                combo.Items.Clear();

                // A null Cultures leaves the list empty.
                foreach (var culture in (CultureInfo[])e.NewValue ?? new CultureInfo[0])
                {
                    var wrapper = new CultureInfoWrapper(culture);
                    combo.Items.Add(wrapper);

                    // Update the SelectedItem to the culture that was initialized from the old
                    // binding process.
                    if (culture.Equals(combo.SelectedCulture))
                    {
                        // This covers the case where SelectedCulture was set before the list
                        // existed, when OnSelectedCultureChanged had no items to match.
                        combo.SelectedItem = wrapper;
                    }
                }
            }
        }

        /// <summary>
        /// Property for the selected culture in the combo box.
        /// </summary>
        /// <remarks>
        /// This is used to force the dependency property to notify
        /// on the set chain so that the binding is updated
        /// immediately (as opposed to when focus is lost).
        /// </remarks>
        public CultureInfo SelectedCulture
        {
            get { return (CultureInfo)GetValue(SelectedCultureProperty); }
            set { SetValue(SelectedCultureProperty, value); }
        }

        public static readonly DependencyProperty SelectedCultureProperty =
                DependencyProperty.Register("SelectedCulture",
                                            typeof(CultureInfo),
                                            typeof(CultureInfoComboBox),
                                            new PropertyMetadata(null, OnSelectedCultureChanged));

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Called from framework")]
        private static void OnSelectedCultureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var combo = d as CultureInfoComboBox;

            if (combo != null)
            {
                foreach (CultureInfoWrapper item in combo.Items)
                {
                    // Matches with CultureInfo.Equals. A null culture, or one not in the list,
                    // matches nothing and leaves the current selection as it is.
                    if (item.CultureInfo.Equals(e.NewValue))
                    {
                        combo.SelectedItem = item;
                    }
                }
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            var culture = (CultureInfoComboBox.CultureInfoWrapper)SelectedItem;
            if (culture != null)
            {
                // Writing the value back makes OnSelectedCultureChanged select this same item.
                // That causes no further selection change, so the round trip ends here.
                SelectedCulture = culture.CultureInfo;
            }
        }

        private class CultureInfoWrapper
        {
            private readonly CultureInfo _cultureInfo;

            public CultureInfoWrapper(CultureInfo cultureInfo)
            {
                _cultureInfo = cultureInfo;
            }

            public CultureInfo CultureInfo
            {
                get { return _cultureInfo; }
            }

            public override string ToString()
            {
                // Supplies the text the combo box shows for each item.
                return _cultureInfo.NativeName;
            }

            public override int GetHashCode()
            {
                // Hashes by the wrapped culture, so two wrappers of equal cultures give the same
                // hash code.
                return _cultureInfo.GetHashCode();
            }
        }
    }
}
