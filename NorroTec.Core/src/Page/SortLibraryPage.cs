/*
 * Lets the user pick a sort order for a library list from a radio group and hands the choice back
 * through an ISortLibrary callback. Radio index and SortLibraryField value are used
 * interchangeably: the starting field selects the item at that index, each change casts the new
 * index back, and the done button passes the held field to the delegate and pops the page.
 */
using System.Collections.Generic;
using NorroTec.Core.Base;
using NorroTec.Core.Custom;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Page
{
    public class SortLibraryPage : ContentPageBase
    {
        #region FIELD

        private static InstancesController<SortLibraryPage> ictrl = new InstancesController<SortLibraryPage>();

        private ISortLibrary delegateSortLibrary;

        /// <summary>
        /// Holds the current choice; starts as the caller's field and is replaced on every radio
        /// change.
        /// </summary>
        private SortLibraryField field;

        #endregion

        #region IMPLEMENTION CLASSE

        /// <summary>
        /// Without a custom registration in ictrl the page is built directly; otherwise both
        /// arguments are forwarded to constructor index 0.
        /// </summary>
        public static SortLibraryPage GetInstance(ISortLibrary delegateSortLibrary, SortLibraryField field)
        {
            if (!ictrl.HasCustom())
                return new SortLibraryPage(delegateSortLibrary, field);

            return ictrl.GetInstance(0, delegateSortLibrary, field);
        }

        #endregion

        #region CONSTRUCTOR

        [IoCConstructor(0)]
        protected SortLibraryPage(ISortLibrary delegateSortLibrary, SortLibraryField field)
        {
            PreInit();
            Initialize(delegateSortLibrary, field);
            TrackAppPage(nameof(SortLibraryPage));
        }

        #endregion

        #region AUXILIAR

        /// <summary>
        /// Values double as radio item indexes, so 0 to 2 must stay in step with the item list
        /// built in Initialize.
        /// </summary>
        public enum SortLibraryField
        {
            SortByName = 0,
            SortByDocumentType = 1,
            SortByPublishDate = 2,
            SortByPublishDateAll = 3,
            DateTimeFeatured = 4
        }

        public interface ISortLibrary
        {
            void SortLibrary(SortLibraryField field);
        }

        #endregion

        #region METHODS

        public virtual void PreInit()
        {
            Title = AppResource.Sort;
        }

        public virtual void Initialize(ISortLibrary delegateSortLibrary, SortLibraryField field)
        {
            this.delegateSortLibrary = delegateSortLibrary;

            this.field = field;

            BindableRadioGroup bindableRadioGroup = new BindableRadioGroup
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Item order must follow SortLibraryField: index 0 name, 1 document type, 2 publish
            // date, which is only added when that functionality is enabled.
            List<string> items = new List<string>
            {
                AppResource.SortByName,
                AppResource.SortByDocumentType
            };

            if (Functionality.ValidateFunctionality(TypeFunctionality.SortByPublishDate))
            {
                items.Add(AppResource.SortByPublishDate);
            }

            bindableRadioGroup.ItemsSource = items;

            bindableRadioGroup.CheckedChanged += group_CheckedChanged;

            ToolbarItems.Add(new ToolbarItem
            {
                Icon = CustomizationApp.GetCustomization().NavigationBarLightColor ? "ic_done_light.png" : "ic_done_dark.png",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    ApplySort();
                })
            });

            createLayout(new ScrollView
            {
                Content =
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(10, 20, 10, 10),
                        Children =
                        {
                            new Label
                            {
                                Text = AppResource.SelectSort
                            },
                            bindableRadioGroup
                        }
                    }
            });

            // For example, SortByDocumentType selects index 1.
            bindableRadioGroup.SelectedIndex = (int)field;
        }

        /// <summary>
        /// The index becomes the field directly; choosing the third item gives SortByPublishDate
        /// (2).
        /// </summary>
        public void group_CheckedChanged(object sender, int e)
        {
            field = (SortLibraryField)e;
        }

        /// <summary>
        /// Without a delegate the page is only popped; PopAsync is not awaited.
        /// </summary>
        private void ApplySort()
        {
            if (delegateSortLibrary != null)
            {
                delegateSortLibrary.SortLibrary(field);
            }

            Navigation.PopAsync();
        }

        #endregion
    }
}
