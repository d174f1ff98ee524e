/*
 * Picks the cell view for each item of a gamification list by the item's runtime type: objects,
 * award groups, badge groups and information items each get their own template. Each template is
 * created on first request and kept in its backing field, so later items of the same kind reuse
 * that one DataTemplate instance instead of building a new one per item.
 */
using Xamarin.Forms;
using NorroTec.Core.CellView;
using NorroTec.Core.Model;

namespace NorroTec.Core.CellDataTemplate
{
	public class CellDataTemplateGameficationInfo : DataTemplateSelector
	{
		private DataTemplate _dataTemplateObject;
		private DataTemplate DataTemplateObject
		{
			get
			{
				if (_dataTemplateObject == null)
				{
					_dataTemplateObject = new DataTemplate(() =>
					{
						return new CellViewGameficationObject();
					});
				}
				return _dataTemplateObject;
			}
		}

		private DataTemplate _dataTemplateCarouselAward;
		private DataTemplate DataTemplateCarouselAward
		{
			get
			{
				if (_dataTemplateCarouselAward == null)
				{
					_dataTemplateCarouselAward = new DataTemplate(() =>
					{
						return new CellViewGameficationCarouselAward();
					});
				}
				return _dataTemplateCarouselAward;
			}
		}


		private DataTemplate _dataTemplateCarouselBadge;
		private DataTemplate DataTemplateCarouselBadge
		{
			get
			{
				if (_dataTemplateCarouselBadge == null)
				{
					_dataTemplateCarouselBadge = new DataTemplate(() =>
					{
						return new CellViewGameficationCarouselBadge();
					});
				}
				return _dataTemplateCarouselBadge;
			}
		}


		private DataTemplate _dataTemplateInformation;
		private DataTemplate DataTemplateInformation
		{
			get
			{
				if (_dataTemplateInformation == null)
				{
					_dataTemplateInformation = new DataTemplate(() =>
					{
						return new CellViewGameficationInformation();
					});
				}
				return _dataTemplateInformation;
			}
		}

		/// <summary>
		/// The checks run in order and the first match wins.
		/// GameficationInfoGroup&lt;GameficationAward&gt; and
		/// GameficationInfoGroup&lt;GameficationBadge&gt; are distinct closed generic types, so a
		/// badge group never takes the award template. An item of any other type gets null and no
		/// template.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if (item is GameficationObject)
			{
				return DataTemplateObject;
			}
			else if (item is GameficationInfoGroup<GameficationAward>)
			{
				return DataTemplateCarouselAward;
			}
			else if (item is GameficationInfoGroup<GameficationBadge>)
			{
				return DataTemplateCarouselBadge;
			}
			else if (item is ItemInformation)
			{
				return DataTemplateInformation;
			}

			return null;
		}
	}
}
