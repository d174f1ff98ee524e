/*
 * Wraps a Xamarin.Forms Entry in a horizontal row that can also hold a left image, a description
 * label, an icon-font label and a right image, and forwards the usual Entry properties straight to
 * the inner Entry. Each decoration starts hidden, and its setter makes it visible. Input rules run
 * as TextChanged handlers on the Entry: a length cap attached in the constructor, plus a
 * formatting mask attached by the Mask setter. Each mask strips the text to digits, cuts it to a
 * fixed count, reinserts separators and writes the result back. That write raises TextChanged
 * again, and the second pass produces the same string, so it stops there.
 */
using System;

using Xamarin.Forms;
using NorroTec.Core.Font;
using NorroTec.Core.Utils;

namespace NorroTec.Core.View
{
    public class EntryView : ContentView
    {
		public Entry entText;
		public Label lblDescription;
		public Label lblIconAwesome;
		public Image imgIconLeft;
		public Image imgIconRight;
		/// <summary>
		/// Read on every text change, so changing it affects the next edit and does not shorten
		/// text already in the Entry.
		/// </summary>
		public int MaxLenght; 

		public String Text {
			get { return entText.Text; }
			set { entText.Text = value; }
		}

		public bool IsPassword {
			get { return entText.IsPassword; }
			set { entText.IsPassword = value; }
		}

		public string Placeholder {
			get { return entText.Placeholder; }
			set { entText.Placeholder = value; }
		}

		public Color PlaceholderColor {
			get { return entText.PlaceholderColor; }
			set { entText.PlaceholderColor = value; }
		}

		/// <summary>
		/// Despite its name, this sets the inner Entry's own BackgroundColor, which replaces the
		/// white background set on iOS.
		/// </summary>
		public Color PlaceholderBackgroundColor {
			get { return entText.BackgroundColor; }
			set { entText.BackgroundColor = value; }
		}

		public String FontFamily {
			get { return entText.FontFamily; }
			set { entText.FontFamily = value; }
		}

		public Color TextColor {
			get { return entText.TextColor; }
			set { entText.TextColor = value; }
		}

		public double FontSize {
			get { return entText.FontSize; }
			set { entText.FontSize = value; }
		}

		public Keyboard Keyboard {
			get { return entText.Keyboard; }
			set { entText.Keyboard = value; }
		}

		/// <summary>
		/// Sentinel values compared by the Mask setter. Any other string attaches nothing.
		/// </summary>
		public static string MaskPhone = "MASKPHONE";
		public static string MaskCPF = "MASKCPF";
		public static string MaskCEP = "MASKCEP";

		/// <summary>
		/// Write-only. Each assignment subscribes a handler and none is ever removed, so assigning
		/// the same mask twice runs it twice per change, and assigning two different masks runs
		/// both.
		/// </summary>
		public string Mask{
			set{
				if (value == MaskPhone){
					entText.TextChanged += phoneMask;
				}
				if (value == MaskCPF){
					entText.TextChanged += cpfMask;
				}
				if (value == MaskCEP){
					entText.TextChanged += CEPMask;
				}
			}
		}

		public String FieldAutomationId {
			get { return entText.AutomationId; }
			set { entText.AutomationId = value; }
		}

		public string Description
		{
			get { return lblDescription.Text; }
			set
			{
				lblDescription.Text = value;
				lblDescription.IsVisible = true;
			}
		}

		public string IconAwesome
		{
			get { return lblIconAwesome.Text; }
			set
			{
				lblIconAwesome.Text = value;
				lblIconAwesome.IsVisible = true;
			}
		}

		public double IconAwesomeSize
		{
			get { return lblIconAwesome.FontSize; }
			set
			{
				lblIconAwesome.WidthRequest = value;
				lblIconAwesome.FontSize = value;
			}
		}
        public Color IconAwesomeColor
		{
			get { return lblIconAwesome.TextColor; }
			set
			{
				lblIconAwesome.TextColor = value;
			}
		}

		/// <summary>
		/// Assigning null still makes the image visible, unlike IconRight.
		/// </summary>
		public ImageSource IconLeft
		{
			get { return imgIconLeft.Source; }
			set
			{
				imgIconLeft.Source = value;
				imgIconLeft.IsVisible = true;
			}
		}

		public ImageSource IconRight
		{
			get { return imgIconRight.Source; }
			set
			{
				imgIconRight.Source = value;
				// A null source hides the right image again.
				imgIconRight.IsVisible = (value != null);
			}
		}

		public EntryView()
		{
			entText = new Entry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			// Subscribed before any mask, so on each change the length cap runs before the mask
			// handler.
			entText.TextChanged += checkMaxLenght;

			// On iOS the colors are set here, and the TextColor and PlaceholderBackgroundColor
			// properties can override them later because they write to the same Entry.
			if (Device.RuntimePlatform == Device.iOS)
			{
				entText.BackgroundColor = Color.White;
				entText.TextColor = Color.Black;
			}

			lblDescription = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				IsVisible = false
			};

			imgIconLeft = new Image
			{
				Aspect = Xamarin.Forms.Aspect.AspectFit,
				IsVisible = false
			};

			imgIconRight = new Image
			{
				Aspect = Xamarin.Forms.Aspect.AspectFit,
				IsVisible = false
			};

			lblIconAwesome = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontFamily = FontAwesome.GetAwesomeFont(),
				IsVisible = false
			};

			// Children are ordered left to right. Only entText expands, so it takes whatever width
			// the visible decorations leave.
			var stackLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = {
						imgIconLeft,
						lblDescription,
						lblIconAwesome,
						entText,
                        imgIconRight
					}
			};

			Content = stackLayout;
		}


		/// <summary>
		/// Trims by writing the shortened text back to the Entry. That raises TextChanged again,
		/// and the new text is then within the limit. For example, with MaxLenght 5, typing
		/// "123456" leaves "12345".
		/// </summary>
		public void checkMaxLenght(object sender, EventArgs e)
		{
			var changedEventArgs = e as TextChangedEventArgs;

			if (changedEventArgs.NewTextValue != changedEventArgs.OldTextValue)
			{
				// MaxLenght of 0 or less means no limit. NewTextValue may be null when the text is
				// cleared, and is then left as it is.
				if (MaxLenght > 0 && changedEventArgs.NewTextValue != null && changedEventArgs.NewTextValue.Length > MaxLenght)
				{
					((Entry)sender).Text = changedEventArgs.NewTextValue.Remove(MaxLenght);
				}
			}
		}

		public void cpfMask(object sender, EventArgs e)
		{
			var changedEventArgs = e as TextChangedEventArgs;
			if (changedEventArgs.NewTextValue != null && changedEventArgs.NewTextValue != changedEventArgs.OldTextValue)
			{
				var entry = (Entry)sender;
				// Any non-digit input is discarded before formatting, so pasted or typed
				// separators are rebuilt rather than kept.
				var valTemp = StringUtils.getOnlyNumbers(changedEventArgs.NewTextValue);
				// Padding to 11 keeps the Insert positions 3, 7 and 11 in range for short input.
				valTemp = valTemp.PadRight(11);
				if (valTemp.Length > 11)
				{
					valTemp = valTemp.Remove(11);
				}
				// Full input "12345678901" becomes "123.456.789-01". Short input "1234" becomes
				// "123.4" followed by spaces and separators, and TrimEnd strips every trailing
				// space, dot and dash, leaving "123.4".
				valTemp = valTemp.Insert(3, ".").Insert(7, ".").Insert(11, "-").TrimEnd(' ', '.', '-');

				// This comparison ends the re-entry: the write-back raises TextChanged, and the
				// second pass computes the same string and writes nothing.
				if (entry.Text != valTemp)
				{
					entry.Text = valTemp;
				}
			}
		}

		public void phoneMask(object sender, EventArgs e)
		{
			var changedEventArgs = e as TextChangedEventArgs;
			if (changedEventArgs.NewTextValue != null && changedEventArgs.NewTextValue != changedEventArgs.OldTextValue)
			{
				var entry = (Entry)sender;
				var valTemp = StringUtils.getOnlyNumbers(changedEventArgs.NewTextValue);

				if (valTemp.Length > 9)
				{
					valTemp = valTemp.Remove(9);
				}

				// Nine digits split after the fifth: "912345678" becomes "91234-5678". The result
				// is then 10 characters long, so the check below does not also fire.
				if (valTemp.Length == 9)
				{
					valTemp = valTemp.Insert(5, "-").TrimEnd(' ', '.', '-');
				}
				// Four to eight digits split after the fourth: "12345678" becomes "1234-5678".
				// Exactly four digits gives "1234-", which TrimEnd cuts back to "1234". Three or
				// fewer digits are left without a separator.
				if (valTemp.Length >= 4 && valTemp.Length <= 8)
				{
					valTemp = valTemp.Insert(4, "-").TrimEnd(' ', '.', '-');
				}

				if (entry.Text != valTemp)
				{
					entry.Text = valTemp;
				}
			}
		}

		public void CEPMask(object sender, EventArgs e)
		{
			var changedEventArgs = e as TextChangedEventArgs;
			if (changedEventArgs.NewTextValue != null && changedEventArgs.NewTextValue != changedEventArgs.OldTextValue)
			{
				var entry = (Entry)sender;
				var valTemp = StringUtils.getOnlyNumbers(changedEventArgs.NewTextValue);

				if (valTemp.Length > 8)
				{
					valTemp = valTemp.Remove(8);
				}
				// With at most 8 digits left, this covers lengths 5 to 8 and splits after the
				// fifth: "12345678" becomes "12345-678". Exactly five digits gives "12345-", which
				// is trimmed back to "12345".
				if (valTemp.Length >= 5 && valTemp.Length <= 9)
				{
					valTemp = valTemp.Insert(5, "-").TrimEnd(' ', '.', '-');
				}

				if (entry.Text != valTemp)
				{
					entry.Text = valTemp;
				}
			}
		}


    }
}
