/*
 * Builds a tappable course card for Xamarin.Forms. It is a bordered grid with a colored status
 * strip, a details row (thumbnail, name, category, optional download icon and certificate badge)
 * and a footer with status text and, when the DetailCourse functionality check passes, a detail
 * button. The outer CourseCardView holds bindable properties that each subview mirrors through
 * bindings whose source is the card, so setting a card property updates the nested views. Taps dim
 * the tapped view for 50 ms and then raise a plain event on the card. Colors come from the static
 * StyleKit, which the card constructor may rewrite by theme before any subview reads it.
 */
using System;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace NorroTec.Core.View
{
/// <summary>
/// The outer card. Callers set its properties, usually through bindings, and subscribe to its four
/// events. It keeps no state beyond the bindable values and the subviews built once in the
/// constructor.
/// </summary>
public class CourseCardView : ContentView
{
#region constants

/// <summary>
/// Each property here is bound by name onto the matching subview property in the constructor. A new
/// property needs a declaration here, a CLR wrapper below and a SetBinding call in the constructor
/// before it reaches the screen.
/// </summary>
public static readonly BindableProperty CourseNameProperty = BindableProperty.Create(
propertyName: nameof(CourseName),
returnType: typeof(string),
declaringType: typeof(CourseCardView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);

/// <summary>
/// No default value is given, so the icon starts as null and the thumbnail shows nothing until a
/// source is set.
/// </summary>
public static readonly BindableProperty CourseIconProperty = BindableProperty.Create(
propertyName: nameof(CourseIcon),
returnType: typeof(ImageSource),
declaringType: typeof(CourseCardView),
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty CategoryNameProperty = BindableProperty.Create(
propertyName: nameof(CategoryName),
returnType: typeof(string),
declaringType: typeof(CourseCardView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty StatusNameProperty = BindableProperty.Create(
propertyName: nameof(StatusName),
returnType: typeof(string),
declaringType: typeof(CourseCardView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);

/// <summary>
/// One color drives both the 4-unit strip on the left and the text color of the footer status
/// label.
/// </summary>
public static readonly BindableProperty StatusColorProperty = BindableProperty.Create(
propertyName: nameof(StatusColor),
returnType: typeof(Color),
declaringType: typeof(CourseCardView),
defaultValue: Color.White,
defaultBindingMode: BindingMode.OneWay);
/// <summary>
/// Bound to the download image's IsVisible, so the default false keeps the icon hidden.
/// </summary>
public static readonly BindableProperty CanDownloadProperty = BindableProperty.Create(
propertyName: nameof(CanDownload),
returnType: typeof(bool),
declaringType: typeof(CourseCardView),
defaultValue: false,
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty DownloadIconProperty = BindableProperty.Create(
propertyName: nameof(DownloadIcon),
returnType: typeof(ImageSource),
declaringType: typeof(CourseCardView),
defaultBindingMode: BindingMode.OneWay);

/// <summary>
/// Passed on to CourseCardDetailsView, which stores it without showing it. PublishedBaseDir below
/// is handled the same way.
/// </summary>
public static readonly BindableProperty LastEnrollIDProperty = BindableProperty.Create(
propertyName: nameof(LastEnrollID),
returnType: typeof(int),
declaringType: typeof(CourseCardView),
defaultValue: 0,
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty PublishedBaseDirProperty = BindableProperty.Create(
propertyName: nameof(PublishedBaseDir),
returnType: typeof(string),
declaringType: typeof(CourseCardView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);

/// <summary>
/// Controls the visibility of the certificate badge in the details row; the default false hides it.
/// </summary>
public static readonly BindableProperty HasCertificateProperty = BindableProperty.Create(
propertyName: nameof(HasCertificate),
returnType: typeof(bool),
declaringType: typeof(CourseCardView),
defaultValue: false,
defaultBindingMode: BindingMode.OneWay);


#endregion

#region properties

public string CourseName
{
get { return (string)GetValue(CourseNameProperty); }
set { SetValue(CourseNameProperty, value); }
}

public ImageSource CourseIcon
{
get { return (ImageSource)GetValue(CourseIconProperty); }
set { SetValue(CourseIconProperty, value); }
}

public string CategoryName
{
get { return (string)GetValue(CategoryNameProperty); }
set { SetValue(CategoryNameProperty, value); }
}

public string StatusName
{
get { return (string)GetValue(StatusNameProperty); }
set { SetValue(StatusNameProperty, value); }
}

public Color StatusColor
{
get { return (Color)GetValue(StatusColorProperty); }
set { SetValue(StatusColorProperty, value); }
}
public bool CanDownload
{
get { return (bool)GetValue(CanDownloadProperty); }
set { SetValue(CanDownloadProperty, value); }
}

public ImageSource DownloadIcon
{
get { return (ImageSource)GetValue(DownloadIconProperty); }
set { SetValue(DownloadIconProperty, value); }
}

public int LastEnrollID
{
get
{
// An unset property yields the declared default 0. The value -1 is returned only when the stored
// value is null.
if(GetValue(LastEnrollIDProperty) == null)
return -1;
return ((int)GetValue(LastEnrollIDProperty));
}
set { SetValue(LastEnrollIDProperty, value); }
}

public string PublishedBaseDir
{
get { return (string)GetValue(PublishedBaseDirProperty); }
set { SetValue(PublishedBaseDirProperty, value); }
}

public bool HasCertificate
{
get { return (bool)GetValue(HasCertificateProperty); }
set { SetValue(HasCertificateProperty, value); }
}

/// <summary>
/// All four events are raised with this card as sender and EventArgs.Empty as arguments, even when
/// the tap happened inside a nested subview.
/// </summary>
public event EventHandler OnShowDetailClicked;
public event EventHandler OnClick;
public event EventHandler OnAskDownload;
public event EventHandler OnCertificate;

#endregion

public CourseCardView()
{
Padding = new Thickness(10, 5);

// The theme branches write to the static StyleKit, so they must run before any subview is created,
// because each subview reads StyleKit only in its own constructor. These writes persist for every
// card built later. For any other theme value nothing is written, and earlier assignments remain
// in effect.
if(Client.theme == "dark")
{
// MultiplyAlpha(0) sets alpha to zero, which gives fully transparent white, so these areas show
// whatever lies behind the card.
StyleKit.CardFooterBackgroundColor = Color.White.MultiplyAlpha(0);
StyleKit.BarBackgroundColor = Color.White.MultiplyAlpha(0);
StyleKit.CardBorderColor = Skin.backgroundBoxWhite;
StyleKit.CardDetailsViewBackgroundColor = Color.White.MultiplyAlpha(0);
StyleKit.LightTextColor = Color.Black;
}
else if(Client.theme == "transparent")
{
StyleKit.CardFooterBackgroundColor = Color.White.MultiplyAlpha(0);
StyleKit.BarBackgroundColor = Color.White.MultiplyAlpha(0);
StyleKit.CardBorderColor = Color.White.MultiplyAlpha(0);
StyleKit.CardDetailsViewBackgroundColor = Color.White.MultiplyAlpha(0);
// This is the only branch that changes the card instance itself rather than StyleKit.
BackgroundColor = Color.White.MultiplyAlpha(0);
}

// The grid background is the border color. With 1-unit padding on top, right and bottom plus
// 1-unit spacing, that color shows as thin lines around and between cells. Rows are 75 and 35
// units tall. The columns are a 4-unit strip, a star column, then 100 and 50 units. For a card 360
// wide with 10 side padding, the star column gets 340 - 1 - 3 - 154 = 182.
var cardGridVisitor = new Grid
{
Padding = new Thickness(0, 1, 1, 1),
RowSpacing = 1,
ColumnSpacing = 1,
BackgroundColor = StyleKit.CardBorderColor,
VerticalOptions = LayoutOptions.FillAndExpand,

RowDefinitions =
{
new RowDefinition { Height = new GridLength(75) },
new RowDefinition { Height = new GridLength(35) }
},
ColumnDefinitions =
{
new ColumnDefinition { Width = new GridLength(4, GridUnitType.Absolute) },
new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) },
new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) }
}
};

var statusColorView = new CourseCardStatusColorView();

statusColorView.SetBinding(CourseCardStatusColorView.StatusColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));
// Children.Add takes left, right, top and bottom, with right and bottom exclusive. Here 0,1,0,2
// places the strip in column 0 across both rows.
cardGridVisitor.Children.Add(statusColorView, 0, 1, 0, 2);

var courseCardDetailsView = new CourseCardDetailsView();

// BindingMode.Default takes the target property's own default, which is OneWay for every
// CourseCardDetailsView property. The data therefore flows only from the card to the subview.
courseCardDetailsView.SetBinding(CourseCardDetailsView.CourseNameProperty, new Binding(nameof(CourseName), BindingMode.OneWay, source: this));
courseCardDetailsView.SetBinding(CourseCardDetailsView.CategoryNameProperty, new Binding(nameof(CategoryName), BindingMode.OneWay, source: this));
courseCardDetailsView.SetBinding(CourseCardDetailsView.CourseIconProperty, new Binding(nameof(CourseIcon), BindingMode.Default, source: this));
courseCardDetailsView.SetBinding(CourseCardDetailsView.CanDownloadProperty, new Binding(nameof(CanDownload), BindingMode.Default, source: this));
courseCardDetailsView.SetBinding(CourseCardDetailsView.DownloadIconProperty, new Binding(nameof(DownloadIcon), BindingMode.Default, source: this));
courseCardDetailsView.SetBinding(CourseCardDetailsView.LastEnrollIDProperty, new Binding(nameof(LastEnrollID), BindingMode.Default, source: this));
courseCardDetailsView.SetBinding(CourseCardDetailsView.PublishedBaseDirProperty, new Binding(nameof(PublishedBaseDir), BindingMode.Default, source: this));
courseCardDetailsView.SetBinding(CourseCardDetailsView.HasCertificateProperty, new Binding(nameof(HasCertificate), BindingMode.Default, source: this));

// Columns 1 through 3 of the top row are the star column plus the 100- and 50-unit columns.
cardGridVisitor.Children.Add(courseCardDetailsView, 1, 4, 0, 1);

TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
// The opacity drop is the only tap feedback. The event fires after the 50 ms delay, so handlers
// run once the view is already back at full opacity.
tapGestureRecognizer.Tapped += async (sender, e) =>
{
courseCardDetailsView.Opacity = 0.5;
await System.Threading.Tasks.Task.Delay(50);
courseCardDetailsView.Opacity = 1.0;
OnClick?.Invoke(this, EventArgs.Empty);
};

courseCardDetailsView.GestureRecognizers.Add(tapGestureRecognizer);

// These forwarders let callers subscribe on the card alone, without reaching into the details
// subview.
courseCardDetailsView.OnAskDownload += CourseCardDetailsView_OnAskDownload;
courseCardDetailsView.OnCertificate += CourseCardDetailsView_OnCertificate;

var statusView = new CourseCardStatusView();
statusView.SetBinding(CourseCardStatusView.StatusNameProperty, new Binding(nameof(StatusName), BindingMode.OneWay, source: this));
statusView.SetBinding(CourseCardStatusView.StatusColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));
// When the check passes, the footer row is split. The detail button takes the star column (1,2),
// and the status label spans the 100- and 50-unit columns (2,4), 150 units in total. Otherwise the
// status label covers columns 1 through 3.
if(NorroTec.Core.Base.Functionality.ValidateFunctionality(NorroTec.Core.Enum.TypeFunctionality.DetailCourse))
{

// CourseCardButtonView has no tap handling of its own, so the gesture and its dimming feedback are
// attached here.
var btnDetailClickView = new CourseCardButtonView(new FileImageSource { File = "ic_book.png" }, AppResource.Detail);

TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
gestureRecognizer.Tapped += async (sender, e) =>
{
btnDetailClickView.Opacity = 0.5;
await System.Threading.Tasks.Task.Delay(50);
btnDetailClickView.Opacity = 1.0;
OnShowDetailClicked?.Invoke(this, EventArgs.Empty);
};

btnDetailClickView.GestureRecognizers.Add(gestureRecognizer);

cardGridVisitor.Children.Add(btnDetailClickView, 1, 2, 1, 2);
cardGridVisitor.Children.Add(statusView, 2, 4, 1, 2);
}
else
{
cardGridVisitor.Children.Add(statusView, 1, 4, 1, 2);
}


Content = cardGridVisitor;
}

/// <summary>
/// The sender is replaced with the card, so subscribers never see the inner details view as sender.
/// </summary>
private void CourseCardDetailsView_OnAskDownload(object sender, EventArgs e)
{
OnAskDownload?.Invoke(this, EventArgs.Empty);
}

private void CourseCardDetailsView_OnCertificate(object sender, EventArgs e)
{
OnCertificate?.Invoke(this, EventArgs.Empty);
}

#region subviews

/// <summary>
/// The status strip: a BoxView that fills its cell, with BackgroundColor bound to StatusColor.
/// </summary>
public class CourseCardStatusColorView : ContentView
{
public static readonly BindableProperty StatusColorProperty = BindableProperty.Create(
propertyName: nameof(StatusColor),
returnType: typeof(Color),
declaringType: typeof(CourseCardStatusColorView),
defaultValue: Color.White,
defaultBindingMode: BindingMode.OneWay);

public Xamarin.Forms.Color StatusColor
{
set { SetValue(StatusColorProperty, value); }
get { return (Xamarin.Forms.Color)GetValue(StatusColorProperty); }
}

public CourseCardStatusColorView()
{
var boxView = new BoxView()
{
VerticalOptions = LayoutOptions.Fill,
HorizontalOptions = LayoutOptions.Fill
};

boxView.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));

Content = boxView;
}
}

/// <summary>
/// The top row of the card: a horizontal stack of thumbnail, name and category text, download icon
/// and certificate badge. It declares its own bindable properties, so it works with whatever source
/// binds to it, not only a CourseCardView.
/// </summary>
public class CourseCardDetailsView : ContentView
{
#region constants
public static readonly BindableProperty CourseNameProperty = BindableProperty.Create(
propertyName: nameof(CourseName),
returnType: typeof(string),
declaringType: typeof(CourseCardDetailsView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty CourseIconProperty = BindableProperty.Create(
propertyName: nameof(CourseIcon),
returnType: typeof(ImageSource),
declaringType: typeof(CourseCardDetailsView),
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty CategoryNameProperty = BindableProperty.Create(
propertyName: nameof(CategoryName),
returnType: typeof(string),
declaringType: typeof(CourseCardDetailsView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);
public static readonly BindableProperty CanDownloadProperty = BindableProperty.Create(
propertyName: nameof(CanDownload),
returnType: typeof(bool),
declaringType: typeof(CourseCardDetailsView),
defaultValue: false,
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty DownloadIconProperty = BindableProperty.Create(
propertyName: nameof(DownloadIcon),
returnType: typeof(ImageSource),
declaringType: typeof(CourseCardDetailsView),
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty LastEnrollIDProperty = BindableProperty.Create(
propertyName: nameof(LastEnrollID),
returnType: typeof(int),
declaringType: typeof(CourseCardDetailsView),
defaultValue: 0,
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty PublishedBaseDirProperty = BindableProperty.Create(
propertyName: nameof(PublishedBaseDir),
returnType: typeof(string),
declaringType: typeof(CourseCardDetailsView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty HasCertificateProperty = BindableProperty.Create(
propertyName: nameof(HasCertificate),
returnType: typeof(bool),
declaringType: typeof(CourseCardDetailsView),
defaultValue: false,
defaultBindingMode: BindingMode.OneWay);


#endregion

#region properties

public string CourseName
{
get { return (string)GetValue(CourseNameProperty); }
set { SetValue(CourseNameProperty, value); }
}

public ImageSource CourseIcon
{
get { return (ImageSource)GetValue(CourseIconProperty); }
set { SetValue(CourseIconProperty, value); }
}

public string CategoryName
{
get { return (string)GetValue(CategoryNameProperty); }
set { SetValue(CategoryNameProperty, value); }
}
public bool CanDownload
{
get { return (bool)GetValue(CanDownloadProperty); }
set { SetValue(CanDownloadProperty, value); }
}

public ImageSource DownloadIcon
{
get { return (ImageSource)GetValue(DownloadIconProperty); }
set { SetValue(DownloadIconProperty, value); }
}

public int LastEnrollID
{
get
{
if(GetValue(LastEnrollIDProperty) == null)
return -1;
return ((int)GetValue(LastEnrollIDProperty));
}
set { SetValue(LastEnrollIDProperty, value); }
}

public string PublishedBaseDir
{
get { return (string)GetValue(PublishedBaseDirProperty); }
set { SetValue(PublishedBaseDirProperty, value); }
}

public bool HasCertificate
{
get { return (bool)GetValue(HasCertificateProperty); }
set { SetValue(HasCertificateProperty, value); }
}

#endregion

#region events
/// <summary>
/// Raised with this details view as sender. CourseCardView re-raises both events with itself as
/// sender.
/// </summary>
public event EventHandler OnAskDownload;
public event EventHandler OnCertificate;
#endregion

/// <summary>
/// Climbs the Parent chain until it reaches a ContentPageBase and returns null if none is found. It
/// runs at tap time because the chain is only complete once the card has been placed on a page.
/// </summary>
private static ContentPageBase FindPage(Element element)
{
while(element != null && !(element is ContentPageBase))
element = element.Parent;
return element as ContentPageBase;
}

public CourseCardDetailsView()
{
// Read once here, so later StyleKit changes do not recolor an existing view.
BackgroundColor = StyleKit.CardDetailsViewBackgroundColor;

// A fixed 44 by 44 box with AspectFill crops the course icon to a square rather than letterboxing
// it.
var thumbView = new Image
{
HorizontalOptions = LayoutOptions.Start,
VerticalOptions = LayoutOptions.Start,
Aspect = Aspect.AspectFill,
HeightRequest = 44,
WidthRequest = 44
};

thumbView.SetBinding(Image.SourceProperty, new Binding(nameof(CourseIcon), BindingMode.Default, source: this));

// The course name wraps to at most two lines.
var courseName = new LabelCustom
{
MaxLines = 2,
FontSize = 16,
TextColor = StyleKit.LightTextColor
};

courseName.SetBinding(Label.FormattedTextProperty, new Binding(nameof(CourseName), BindingMode.OneWay, source: this));

var descriptionLabel = new Label
{
FontSize = 12,
TextColor = StyleKit.LightTextColor
};

descriptionLabel.SetBinding(Label.FormattedTextProperty, new Binding(nameof(CategoryName), BindingMode.OneWay, source: this));

var textNameDescription = new StackLayout
{
Padding = new Thickness(10, 0, 0, 0),
HorizontalOptions = LayoutOptions.FillAndExpand,
VerticalOptions = LayoutOptions.CenterAndExpand,
Orientation = StackOrientation.Vertical,
Spacing = 0,
Children = { courseName, descriptionLabel }
};

// EndAndExpand pushes the icon toward the right edge of the horizontal stack, after the text
// block.
var imgDownload = new Image
{
Margin = 10,
HorizontalOptions = LayoutOptions.EndAndExpand,
VerticalOptions = LayoutOptions.Center,
Aspect = Aspect.AspectFill,
HeightRequest = 33,
WidthRequest = 33
};

imgDownload.SetBinding(Image.IsVisibleProperty, new Binding(nameof(CanDownload), BindingMode.Default, source: this));

imgDownload.SetBinding(Image.SourceProperty, new Binding(nameof(DownloadIcon), BindingMode.Default, source: this));

// The download tap also sets the page's IsLoading flag around the event, unlike the card and
// certificate taps.
TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
gestureRecognizer.Tapped += async (sender, e) =>
{
var page = FindPage(imgDownload);
if(page != null)
page.IsLoading = true;
// Before this line, the page found by walking up the parent chain is marked as loading, and it is
// cleared after the event returns. IsLoading stays true only while the handlers run synchronously.
// Work a handler does after its first await happens after the flag is already cleared. The
// nearest ContentPageBase above the card is used; without one, no flag is set.
imgDownload.Opacity = 0.5;
await System.Threading.Tasks.Task.Delay(50);
imgDownload.Opacity = 1.0;
OnAskDownload?.Invoke(this, EventArgs.Empty);
if(page != null)
page.IsLoading = false;

};

imgDownload.GestureRecognizers.Add(gestureRecognizer);

// The badge is a fixed 80 units wide. Its icon and caption use fixed colors rather than StyleKit
// values, so the theme switch in CourseCardView does not change them.
var layCertificate = new StackLayout
{
HorizontalOptions = LayoutOptions.End,
VerticalOptions = LayoutOptions.CenterAndExpand,
Orientation = StackOrientation.Vertical,
MinimumWidthRequest = 80,
WidthRequest = 80,
Children =
{
new Font.FontAwesomeLabel
{
HorizontalOptions = LayoutOptions.CenterAndExpand,
HorizontalTextAlignment = TextAlignment.Center,
VerticalTextAlignment = TextAlignment.Center,
TextColor = Color.FromHex("#daa520"),
Text = Font.FontAwesome.FACertificate
},
new Label
{
HorizontalOptions = LayoutOptions.CenterAndExpand,
HorizontalTextAlignment = TextAlignment.Center,
VerticalTextAlignment = TextAlignment.Center,
FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
TextColor = Color.FromHex("#323232"),
Text = AppResource.CertificateAvailable
}
}
};

// Label.IsVisibleProperty is VisualElement.IsVisibleProperty reached through Label, so the binding
// hides or shows the whole StackLayout.
layCertificate.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HasCertificate), BindingMode.OneWay, source: this));

TapGestureRecognizer gestureRecognizerCertificate = new TapGestureRecognizer();
gestureRecognizerCertificate.Tapped += async (sender, e) =>
{
layCertificate.Opacity = 0.5;
await System.Threading.Tasks.Task.Delay(50);
layCertificate.Opacity = 1.0;
OnCertificate?.Invoke(this, EventArgs.Empty);
};

layCertificate.GestureRecognizers.Add(gestureRecognizerCertificate);

// The order of the children sets the left-to-right order on screen: thumbnail, texts, download
// icon, certificate badge.
Content = new StackLayout
{
Padding = new Thickness(10, 0, 0, 0),
VerticalOptions = LayoutOptions.CenterAndExpand,
Orientation = StackOrientation.Horizontal,
Children =
{
thumbView,
textNameDescription,
imgDownload,
layCertificate
}
};
}
}

/// <summary>
/// A footer cell with a 15 by 15 icon and bold 12-point text. It takes its background and text
/// colors from StyleKit when constructed, and callers attach their own gestures.
/// </summary>
public class CourseCardButtonView : ContentView
{
public CourseCardButtonView(FileImageSource source, string text)
{
BackgroundColor = StyleKit.CardFooterBackgroundColor;

var text_btn = new Label
{
HorizontalOptions = LayoutOptions.StartAndExpand,
VerticalOptions = LayoutOptions.CenterAndExpand,
Text = text,
FontSize = 12,
FontAttributes = FontAttributes.Bold,
TextColor = StyleKit.LightTextColor
};

Content = new StackLayout
{
Padding = new Thickness(5, 5),
Orientation = StackOrientation.Horizontal,
HorizontalOptions = LayoutOptions.StartAndExpand,
VerticalOptions = LayoutOptions.Center,
Children =
{
new Image
{
Source = source,
HeightRequest = 15,
WidthRequest = 15,
},
text_btn
}
};
}
}

/// <summary>
/// The footer status text. StatusColor colors the text itself, while in CourseCardStatusColorView
/// the same color fills the strip.
/// </summary>
public class CourseCardStatusView : ContentView
{
#region constants
public static readonly BindableProperty StatusNameProperty = BindableProperty.Create(
propertyName: nameof(StatusName),
returnType: typeof(string),
declaringType: typeof(CourseCardStatusView),
defaultValue: "",
defaultBindingMode: BindingMode.OneWay);

public static readonly BindableProperty StatusColorProperty = BindableProperty.Create(
propertyName: nameof(StatusColor),
returnType: typeof(Color),
declaringType: typeof(CourseCardStatusView),
defaultValue: Color.White,
defaultBindingMode: BindingMode.OneWay);
#endregion

#region properties

public string StatusName
{
get { return (string)GetValue(StatusNameProperty); }
set { SetValue(StatusNameProperty, value); }
}

public Color StatusColor
{
get { return (Color)GetValue(StatusColorProperty); }
set { SetValue(StatusColorProperty, value); }
}
#endregion


public CourseCardStatusView()
{
Padding = new Thickness(5, 0);
BackgroundColor = StyleKit.CardFooterBackgroundColor;

var text = new Label
{
VerticalOptions = LayoutOptions.Center,
HorizontalOptions = LayoutOptions.Center,
FontAttributes = FontAttributes.Bold,
FontSize = 12
};

// The status string and its color are both bound to this view's properties, which CourseCardView
// in turn binds to its own.
text.SetBinding(Label.FormattedTextProperty, new Binding(nameof(StatusName), BindingMode.OneWay, source: this));
text.SetBinding(Label.TextColorProperty, new Binding(nameof(StatusColor), BindingMode.Default, source: this));

Content = text;
}
}
#endregion

#region  stylekit

/// <summary>
/// Mutable shared colors read by the card views at construction time. CourseCardView's constructor
/// overwrites several of them depending on the theme, so a change affects only cards created
/// afterwards.
/// </summary>
public static class StyleKit
{
public static Color MediumGrey = Color.FromHex("9F9F9F");
public static Color CardBorderColor = Color.FromHex("E3E3E3");
public static Color LightTextColor = Color.FromHex("383838");
public static Color DisableTextColor = Color.FromHex("aeaeae");
public static Color BarBackgroundColor = Color.FromHex("375587");
public static Color CardFooterBackgroundColor = Color.FromHex("F6F6F6");
public static Color CardDetailsViewBackgroundColor = Color.FromHex("FFFFFF");

public static class Status
{
public static Color CompletedColor = Color.FromHex("00A2D3");
public static Color AlertColor = Color.FromHex("E74C3C");
public static Color UnresolvedColor = Color.FromHex("C5C5C5");
}

/// <summary>
/// Shared image sources. Each field holds one FileImageSource instance, so every use of a given
/// icon refers to the same object.
/// </summary>
public class Icons
{
public Icons() { }

public static FileImageSource Alert = new FileImageSource { File = "ic_alert.png" };
public static FileImageSource Resume = new FileImageSource { File = "ic_resume.png" };
public static FileImageSource Completed = new FileImageSource { File = "ic_completed.png" };
public static FileImageSource Report = new FileImageSource { File = "ic_report.png" };
public static FileImageSource Unresolved = new FileImageSource { File = "ic_unresolved.png" };
public static FileImageSource Map = new FileImageSource { File = "ic_action_map_light.png" };
public static FileImageSource SmallCalendar = new FileImageSource { File = "ic_calendarmini.png" };
public static FileImageSource SmallClock = new FileImageSource { File = "ic_clockmini.png" };
}
}
}

#endregion
}
