/*
 * Picks the Xamarin.Forms cell layout for each list item from the item's runtime type. Each of the
 * four templates is built on first request and cached in its field, so all items of one kind share
 * a single DataTemplate for this selector's lifetime. The factory lambdas still create a fresh
 * cell view each time a cell is realized.
 */
using Xamarin.Forms;
using NorroTec.Core.Model;
using NorroTec.Core.CellView;

namespace NorroTec.Core.CellDataTemplate
{
    public class CellDataTemplateGameficationInfo : DataTemplateSelector
    {

        /// <summary>
        /// Each backing field stays null until its property getter first runs, and is never reset
        /// afterwards.
        /// </summary>
        private DataTemplate _dataTemplateObject;
        private DataTemplate _dataTemplateCarouselAward;
        private DataTemplate _dataTemplateCarouselBadge;
        private DataTemplate _dataTemplateInformation;

        private DataTemplate DataTemplateObject
        {
            get
            {
                if (_dataTemplateObject == null)
                {
                    // The lambda runs once per realized cell, giving each row its own
                    // CellViewGameficationObject.
                    _dataTemplateObject = new DataTemplate(() => new CellViewGameficationObject());
                }
                return _dataTemplateObject;
            }
        }

        private DataTemplate DataTemplateCarouselAward
        {
            get
            {
                if (_dataTemplateCarouselAward == null)
                {
                    _dataTemplateCarouselAward = new DataTemplate(() => new CellViewGameficationCarouselAward());
                }
                return _dataTemplateCarouselAward;
            }
        }

        private DataTemplate DataTemplateCarouselBadge
        {
            get
            {
                if (_dataTemplateCarouselBadge == null)
                {
                    _dataTemplateCarouselBadge = new DataTemplate(() => new CellViewGameficationCarouselBadge());
                }
                return _dataTemplateCarouselBadge;
            }
        }

        private DataTemplate DataTemplateInformation
        {
            get
            {
                if (_dataTemplateInformation == null)
                {
                    _dataTemplateInformation = new DataTemplate(() => new CellViewGameficationInformation());
                }
                return _dataTemplateInformation;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first match. A GameficationInfoGroup with a type
        /// argument other than GameficationAward or GameficationBadge falls through to the last
        /// check. An item matching none of the four types gets null.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is GameficationObject)
            {
                return this.DataTemplateObject;
            }
            else if (item is GameficationInfoGroup<GameficationAward>)
            {
                return this.DataTemplateCarouselAward;
            }
            else if (item is GameficationInfoGroup<GameficationBadge>)
            {
                return this.DataTemplateCarouselBadge;
            }
            else if (item is ItemInformation)
            {
                return this.DataTemplateInformation;
            }
            return null;
        }

    }
}
