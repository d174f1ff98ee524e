using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorroTec.Core.Custom
{
    /// <summary>
    /// Vertical list of RadioButtonCustom, one per item of ItemsSource; at most one is checked.
    /// CheckedChanged gives the index of the option just checked.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        /// <summary>
        /// Items holds the radios in ItemsSource order, so an index into Items is the option index
        /// that CheckedChanged reports.
        /// </summary>
        public List<RadioButtonCustom> Items { get; } = new List<RadioButtonCustom>();

        public event EventHandler<int> CheckedChanged;

        private IEnumerable itemsSource;
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                // Items and Children are cleared together so indexes stay in step with the shown
                // radios. A null source leaves the group empty.
                Items.Clear();
                Children.Clear();
                if (value == null)
                    return;

                foreach (var item in value)
                {
                    var radio = new RadioButtonCustom { Text = item?.ToString() };
                    radio.PropertyChanged += (sender, e) =>
                    {
                        // Only a radio becoming checked moves the selection. The unchecking done
                        // by SelectedIndex also raises PropertyChanged, but this test ignores it.
                        if (e.PropertyName == RadioButtonCustom.CheckedProperty.PropertyName && radio.Checked)
                            SelectedIndex = Items.IndexOf(radio);
                    };
                    Items.Add(radio);
                    Children.Add(radio);
                }
            }
        }

        private int selectedIndex = -1;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // The field is stored before the loop, so the handler re-entering with the same
                // index sees no change and the event fires once. An out-of-range value such as -1
                // unchecks every radio and raises nothing.
                bool changed = selectedIndex != value;
                selectedIndex = value;
                for (int i = 0; i < Items.Count; i++)
                    Items[i].Checked = i == value;
                if (changed && value >= 0 && value < Items.Count)
                    CheckedChanged?.Invoke(this, value);
            }
        }
    }
}
