/*
 * Builds a list row for a Class item whose columns are bound to model properties, with visibility
 * flags on the model choosing which columns appear. A tap on the row goes to CellViewClass_Tapped,
 * which reads the bound Class and sends it to one of the owner's callbacks. When the ClassInfo
 * feature is enabled at construction, the info button runs ViewDetail, which builds an address
 * panel and passes it to Detail. The delegate given to the constructor is the only state the
 * handlers share. The BindingContext must be a Class by the time the row is tapped.
 */
using System;
using NorroTec.Core.Custom;
using NorroTec.Core.Model;
using Xamarin.Forms;
using NorroTec.Core.View;
using NorroTec.Core.Base;
using NorroTec.Core.Resource;
using NorroTec.Core.Enum;


namespace NorroTec.Core.CellView
{
    /// <summary>
    /// List row for a class: description and enrollment period on the left, then progress,
    /// enrollment or approval badges, enrollment status, an icon and an info button, each shown or
    /// hidden by its own bound flag.
    /// </summary>
    public class CellViewClass : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Callbacks the owning page implements for taps on the row and on the info button.
        /// </summary>
        public interface ICellViewClass
        {
            /// <summary>
            /// Called with the bound item from two branches of the tap handler: the start check
            /// passing, or a row with no status shown and no not-enroll message.
            /// </summary>
            void ClassSelected(Class item);
            void Detail(Xamarin.Forms.View details);
            /// <summary>
            /// Receives either EnrollmentStatusDescription or NotEnrollMessage as the text,
            /// depending on which branch of the tap handler runs, together with the item's
            /// EnrollmentID.
            /// </summary>
            void NotEnrollDetail(string detail, int enrollmentId);
        }

        /// <summary>
        /// Set only in the constructor and never replaced, so every callback from this row goes to
        /// the owner that created it.
        /// </summary>
        ICellViewClass delegateCellViewClass;

        public CellViewClass(ICellViewClass delegateCellViewClass)
        {
            this.delegateCellViewClass = delegateCellViewClass;

            // The description is limited to two lines, so longer text does not make the row
            // taller.
            LabelCustom txtDescription = new LabelCustom()
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                FontFamily = Skin.FontNameDefault,
                FontSize = 14,
                MaxLines = 2,
                TextColor = Xamarin.Forms.Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            // Binding paths like this one resolve against whatever BindingContext the list assigns
            // when it reuses or creates the row.
            txtDescription.SetBinding(Xamarin.Forms.Label.TextProperty, "Description");

            LabelCustom txtEnrollmentPeriod = new LabelCustom()
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                FontFamily = Skin.FontNameDefault,
                FontSize = 12,
                MaxLines = 3,
                TextColor = Xamarin.Forms.Color.Gray,
            };
            // The period label allows three lines in smaller gray text, under the bold description
            // in the same vertical stack.
            txtEnrollmentPeriod.SetBinding(Xamarin.Forms.Label.TextProperty, "EnrollmentPeriod");


            // This column fills all horizontal space the fixed-width columns to its right leave
            // over.
            StackLayout layDescription = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { txtDescription, txtEnrollmentPeriod }
            };


            // Shows the model's formatted progress text; the cell does no formatting of its own.
            Label lblProgress = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = Skin.FontNameDefault,
                FontSize = 10,
                WidthRequest = 85,
                MinimumWidthRequest = 85,
                TextColor = Xamarin.Forms.Color.Gray,
                XAlign = TextAlignment.Center
            };
            lblProgress.SetBinding(Xamarin.Forms.Label.TextProperty, "ProgressPercentFormated");


            // Fixed caption from resources, shown under the percentage whenever the progress
            // column is visible; it has no binding of its own.
            Label lblComplete = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = Skin.FontNameDefault,
                FontSize = 10,
                WidthRequest = 85,
                MinimumWidthRequest = 85,
                TextColor = Xamarin.Forms.Color.Gray,
                Text = AppResource.Complete,
                XAlign = TextAlignment.Center
            };

            // The padding of 10 left and 8 right takes 18 of the 85 requested width, leaving 67
            // for two labels that each request 85.
            StackLayout layProgress = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                WidthRequest = 85,
                MinimumWidthRequest = 85,
                Padding = new Thickness(10, 0, 8, 0),
                Children = { lblProgress, lblComplete }
            };
            // The progress column, badges, status and icon are toggled only by bound flags, so the
            // model decides which of them are shown together.
            layProgress.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, "ShowProgress");



            // Badge with fixed text and colors; only ShowMessageEnrollment decides whether it
            // appears.
            StackLayout layMessageEnrollment = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                WidthRequest = 80,
                Padding = new Thickness(10, 0),
                Children = {
                    new Badge(80,20,12)
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Xamarin.Forms.Color.FromHex("#00750a") ,
                        BoxColor = Xamarin.Forms.Color.FromHex("#d7ffda"),
                        Text= AppResource.Enrollement
                    }
                }
            };
            layMessageEnrollment.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, "ShowMessageEnrollment");

            // Same size, colors and padding as the enrollment badge; it differs only in its text
            // and in the flag it is bound to.
            StackLayout layMessageApproval = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                WidthRequest = 80,
                Padding = new Thickness(10, 0),
                Children = {
                    new Badge(80,20,12)
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Xamarin.Forms.Color.FromHex("#00750a") ,
                        BoxColor = Xamarin.Forms.Color.FromHex("#d7ffda"),
                        Text= AppResource.Approval
                    }
                }
            };
            layMessageApproval.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, "ShowMessageApproval");


            // Unlike the two badges above, both the text and the text color come from the model,
            // so each status can carry its own color on a white box.
            Badge txtEnrollmentStatusDescription = new Badge(85,40,9.5)
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BoxColor = Xamarin.Forms.Color.FromHex("#ffffff"),
                MinimumWidthRequest = 85,
                WidthRequest=85,
            };
            txtEnrollmentStatusDescription.SetBinding(Badge.TextProperty, "EnrollmentStatusDescription");
            txtEnrollmentStatusDescription.SetBinding(Badge.TextColorProperty, "EnrollmentStatusColor");

            StackLayout layStatus = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                WidthRequest = 85,
                MinimumWidthRequest=85,
                Padding = new Thickness(5, 0),
                Children = {txtEnrollmentStatusDescription  }
            };
            // The same ShowEnrollmentStatus flag picks the NotEnrollDetail branch in the tap
            // handler whenever the start check does not pass.
            layStatus.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, "ShowEnrollmentStatus");


            Image imageIcon = new Image()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 38,
                WidthRequest = 38,
                Aspect = Aspect.AspectFit
            };
            // The image source comes straight from the model's Icon property.
            imageIcon.SetBinding(Image.SourceProperty, "Icon");

            StackLayout layIcon = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                WidthRequest = 80,
                Padding = new Thickness(10, 0),
                Children = { imageIcon }
            };
            // The icon column is visible only while IsNotEnrollMessage is true, the same flag that
            // sends a tap to NotEnrollDetail.
            layIcon.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, "IsNotEnrollMessage");



            // A 40 by 40 image inside a 48 by 48 container with padding 8 on every side, which
            // leaves 32 by 32 of inner room.
            Image imageIconInfo = new Image()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Xamarin.Forms.Aspect.AspectFit
            };
            imageIconInfo.SetBinding(Image.SourceProperty, "IconInfo");

            StackLayout layImageIconInfo = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(8),
                HeightRequest = 48,
                WidthRequest = 48,
                Children = { imageIconInfo }
            };

            // The info tap is registered only when the ClassInfo feature is enabled at
            // construction; if it is not, the info icon still shows but does nothing.
            if (Functionality.ValidateFunctionality(TypeFunctionality.ClassInfo))
            {
                // The handler captures layIcon from the constructor, so the fade runs on the icon
                // column rather than on the info button that was tapped.
                layImageIconInfo.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
                {
                    // Brief fade of the icon column as tap feedback before the address popup is
                    // built.
                    layIcon.Opacity = 0.6;
                    // FadeTo is not awaited, so ViewDetail runs at once while the 250 ms fade from
                    // 0.6 back to 1 continues.
                    layIcon.FadeTo(1, 250);
                    ViewDetail();
                }));
            }



            // Children are laid out left to right in this order; the description expands, and the
            // hidden columns take no space.
            StackLayout principal = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                Padding = new Thickness(15, 8, 10, 8),
                Children = { layDescription, layProgress, layMessageEnrollment, layMessageApproval, layStatus, layIcon, layImageIconInfo }
            };

            // The finished tree is assigned as the cell's content only after every child and
            // binding is in place.
            View = principal;

            // Tapping anywhere on the row runs the status checks below; the info button has its
            // own handler.
            Tapped += CellViewClass_Tapped;
        }

        private void CellViewClass_Tapped(object sender, EventArgs e)
        {
            // Direct cast, so a BindingContext that is not a Class throws instead of being
            // ignored.
            Class Item = (Class)this.BindingContext;
            // Starting the course needs all three conditions: the feature enabled, enrollment
            // status "AP" and CanCourseStart "Ok". Equals is called on both strings, so a null
            // code or value throws here.
            if (Functionality.ValidateFunctionality(TypeFunctionality.CanCourseStart) && Item.EnrollmentStatusCode.Equals("AP") && Item.CanCourseStart.Equals("Ok"))
            {
                // Because && short-circuits, the two Equals calls are skipped while CanCourseStart
                // is disabled, so null strings throw only when the feature is on; with it on,
                // status "AP" and value "Ok" select the class even if ShowEnrollmentStatus is
                // true.
                this.delegateCellViewClass.ClassSelected(Item);
            }
            else if (Item.ShowEnrollmentStatus)
            {
                // For example, status "AP" with CanCourseStart "No" and ShowEnrollmentStatus true
                // ends here, sending the status description instead of selecting.
                this.delegateCellViewClass.NotEnrollDetail(Item.EnrollmentStatusDescription, Item.EnrollmentID);
            }
            else if (!Item.IsNotEnrollMessage)
            {
                // Reached with no status shown and no not-enroll message; the class is selected
                // here without any CanCourseStart check.
                this.delegateCellViewClass.ClassSelected(Item);
            }
            else
            {
                // The last case: no status shown, but IsNotEnrollMessage is true, so the model's
                // NotEnrollMessage is sent.
                this.delegateCellViewClass.NotEnrollDetail(Item.NotEnrollMessage, Item.EnrollmentID);
            }
        }

        /// <summary>
        /// Builds the address popup for the bound class and hands it to the owner through Detail;
        /// nothing happens when the item or its address is null.
        /// </summary>
        private void ViewDetail()
        {
            // The as cast gives null for a context that is not a Class, which the check below
            // turns into a silent return instead of the exception the tap handler would raise.
            Class item = this.BindingContext as Class;
            if (item != null && item.Address != null)
            {
                // A new set of views is built on every info tap; nothing is cached between taps.
                Label label = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Text = AppResource.Address,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Xamarin.Forms.Color.Black,
                };

                // The address text may run to ten lines before the label cuts it off.
                LabelCustom label2 = new LabelCustom()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Text = item.Address.Address,
                    TextColor = Xamarin.Forms.Color.Black,
                    MaxLines = 10,
                };



                // Stacks the bold heading above the address text.
                StackLayout layHorizontal = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Children = { label, label2 }
                };

                // Wraps the content in a white panel with padding 8, so the owner receives a
                // single view it can place as it likes.
                StackLayout layVertical = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Xamarin.Forms.Color.White,
                    Padding = 8,
                    Children = { layHorizontal }
                };

                // The delegate is checked for null here, unlike in the tap handler, which calls it
                // without a check.
                if (this.delegateCellViewClass != null)
                {
                    // The owner decides how and where the panel is shown; the cell keeps no
                    // reference to it.
                    this.delegateCellViewClass.Detail(layVertical);
                }
            }
        }

    }
}
