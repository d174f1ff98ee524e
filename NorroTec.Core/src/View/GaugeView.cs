using System;
using Xamarin.Forms;
using XFShapeView;

namespace NorroTec.Core.View
{
    /// <summary>
    /// A circular progress gauge showing a percentage, with a caption underneath. It counts up or
    /// down toward Value whenever Value changes.
    /// </summary>
    public class GaugeView : ContentView
    {
        ShapeView gauge;
        Label lblValue;
        int animGeneration;

        public static readonly BindableProperty GaugeColorProperty =
           BindableProperty.Create("GaugeColor", typeof(Color), typeof(GaugeView), Color.Black, BindingMode.OneWay);

        public Color GaugeColor
        {
            get { return (Color)GetValue(GaugeColorProperty); }
            set { SetValue(GaugeColorProperty, value); }
        }

        public static readonly BindableProperty NameProperty =
            BindableProperty.Create("Name", typeof(string), typeof(GaugeView), string.Empty, BindingMode.OneWay);

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create("Value", typeof(double), typeof(GaugeView), (double)0, BindingMode.OneWay,
                propertyChanged: ((bindable, oldValue, newValue)
                 => ((GaugeView)bindable).ProgressAnim((double)newValue)));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The size is in device-independent units and is used for both width and height, so the
        /// gauge stays round. The 15-unit ring takes up part of that size.
        /// </summary>
        public GaugeView(int sizeShape)
        {
            lblValue = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            // Because this binding formats Value as a fraction, a Value of 0.5 shows as 50 percent
            // until the animation replaces the text.
            lblValue.SetBinding(Label.TextProperty, new Binding("Value", stringFormat: "{0:P0}", source: this));
            lblValue.SetBinding(Label.TextColorProperty, new Binding("GaugeColor", source: this));

            gauge = new ShapeView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = sizeShape,
                WidthRequest = sizeShape,
                BorderWidth = 15,
                ProgressBorderWidth = 15,
                BorderColor = Color.LightGray,
                ShapeType = ShapeType.ProgressCircle,
                Content = lblValue
            };
            gauge.SetBinding(ShapeView.ProgressBorderColorProperty, new Binding("GaugeColor", source: this));

            Label lblName = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            lblName.SetBinding(Label.TextProperty, new Binding("Name", source: this));

            StackLayout gaugeItemStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 3,
                Children = { gauge, lblName }
            };

            Content = gaugeItemStack;
        }

        /// <summary>
        /// Restarts the count-up from the gauge's current progress, so a value higher than the last
        /// one continues from where it stopped. A lower value counts down to it instead.
        /// </summary>
        void ProgressAnim(double value)
        {
            // This cancels only animations started through the animation extensions. A timer
            // already running from an earlier value change ends on its next tick, because its
            // generation no longer matches.
            gauge.CancelAnimations();
            int generation = ++animGeneration;
            bool countDown = gauge.Progress > (float)value;
            // Fires every 20 ms and moves Progress 1 toward Value on each tick. Counting from 0 to
            // 75 takes 75 ticks, about 1.5 seconds.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 20), () =>
            {
                if (generation != animGeneration)
                    return false;
                gauge.Progress = countDown ? Math.Max(gauge.Progress - 1, (float)value) : gauge.Progress + 1;
                // This overwrites the bound "{0:P0}" text with a whole-number percent. Progress 42
                // shows "42%", while the binding would show Value 0.42 as "42 %" or similar,
                // depending on culture.
                lblValue.Text = string.Format("{0}%", gauge.Progress);
                // Returning false ends the timer. Value is compared with Progress directly, so a
                // Value of 0.75 stops after one tick at 1, and a Value of 75 stops at 75.
                return countDown ? gauge.Progress > (float)value : gauge.Progress < (float)value;
            });
        }
    }
}
