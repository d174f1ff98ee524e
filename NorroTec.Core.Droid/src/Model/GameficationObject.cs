/*
 * Maps one object in a game level from serialized data, with its type, status and earned points.
 * It derives the icon glyph, access label, status color and image for a list row. Status drives
 * both Access and StatusColor, and any value outside the named cases falls to the else or default
 * branch of each.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationObject
    {
        [DataMember(Name = "gameLevelID")]
        public int GameLevelID { get; set; }

        [DataMember(Name = "gameObjectID")]
        public int GameObjectID { get; set; }

        [DataMember(Name = "objectID")]
        public object ObjectID { get; set; }

        [DataMember(Name = "objectName")]
        public string ObjectName { get; set; }

        [DataMember(Name = "objectType")]
        public byte ObjectType { get; set; }

        [DataMember(Name = "objectTypeResource")]
        public string ObjectTypeResource { get; set; }

        [DataMember(Name = "conquestedPoints")]
        public double ConquestedPoints { get; set; }

        [DataMember(Name = "status")]
        public TypeGameficationObjectStatus Status { get; set; }

        [DataMember(Name = "statusResource")]
        public string StatusResource { get; set; }

        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Maps ObjectType to a FontAwesome glyph: 1 gives the book, 2 gives the file, and any
        /// other value, including 0, gives the laptop.
        /// </summary>
        public string ObjectTypeSymbol
        {
            get
            {
                switch (ObjectType)
                {
                    case 1: return Font.FontAwesome.FABook;
                    case 2: return Font.FontAwesome.FAFile;
                    default: return Font.FontAwesome.FALaptop;
                }
            }
        }

        /// <summary>
        /// Only NOT_DONE reads as blocked; DONE, INPROGRESS and any other status offer access.
        /// </summary>
        public string Access
        {
            get
            {
                if (Status == TypeGameficationObjectStatus.NOT_DONE)
                {
                    return AppResource.GameficationBlocked;
                }
                else
                {
                    return AppResource.GameficationAccess;
                }
            }
        }

        /// <summary>
        /// Green for done, blue for in progress, red for not done, and black for any other value.
        /// </summary>
        public Color StatusColor
        {
            get
            {
                switch (Status)
                {
                    case TypeGameficationObjectStatus.DONE: return Color.Green;
                    case TypeGameficationObjectStatus.INPROGRESS: return Color.Blue;
                    case TypeGameficationObjectStatus.NOT_DONE: return Color.Red;
                    default: return Color.Black;
                }
            }
        }

        /// <summary>
        /// N0 rounds to whole points, so 12.6 shows as 13.
        /// </summary>
        public string ConquestedPointsDescription => $"{AppResource.Points}: {ConquestedPoints.ToString("N0")}";

        /// <summary>
        /// Built again on every read, like DocumentLibrary.IconSource. A new DataServer supplies
        /// the server, Utility.GetServerInstance makes the prefix, and ImageUrl is appended
        /// directly.
        /// </summary>
        public ImageSource IconSource
        {
            get
            {
                return ImageUtility.Source($"{Utility.GetServerInstance(new DataServer().GetServer())}{ImageUrl}");
            }
        }
    }
}
