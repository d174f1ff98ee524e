/*
 * One object of a gamification level, with its status and points, mapped by DataContract names.
 * Display properties turn the numeric type into an icon glyph, turn the status into access text
 * and a colour, and turn ImageUrl into an image source whose address starts with the current
 * server instance.
 */
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class GameficationObject
    {
        [DataMember(Name = "gameLevelID")]
        public int GameLevelID { get; set; }

        [DataMember(Name = "gameObjectID")]
        public int GameObjectID { get; set; }

        /// <summary>
        /// Declared as object, so the incoming value keeps whatever type the serializer gives it
        /// rather than being converted to a fixed type.
        /// </summary>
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
        public Core.Enum.TypeGameficationObjectStatus Status { get; set; }

        [DataMember(Name = "statusResource")]
        public string StatusResource { get; set; }
        
        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }


        //
        // Retorna o simbolo do ícone de acordo com o tipo do objeto
        //
        public string ObjectTypeSymbol
        {
            get {
                // Type 0 and any value from 3 up fall to the default and show the task icon.
                switch (ObjectType)
                {
                    case 1:     // Library
                        return NorroTec.Core.Font.FontAwesome.FABook;

                    case 2:     // Document
                        return NorroTec.Core.Font.FontAwesome.FAFile;

                    default:    // Task
                        return NorroTec.Core.Font.FontAwesome.FALaptop;
                }
            }
        }

        //
        // Define a descrição do status do objeto gamificado
        //
        public string Access
        {
            get
            {
                // Every status except NOT_DONE gives the access text, including DONE, INPROGRESS
                // and any other value.
                if (Status != Core.Enum.TypeGameficationObjectStatus.NOT_DONE)
                {
                    return Resource.AppResource.GameficationAccess;                    
                }
                return Resource.AppResource.GameficationBlocked;
            }
        }

        //
        // Define a cor que represena o status do objeto gamificado
        //
        public Xamarin.Forms.Color StatusColor
        {
            get {
                // Any status outside the three named ones is shown in black.
                switch (Status)
                {
                    case Core.Enum.TypeGameficationObjectStatus.DONE:
                        return Xamarin.Forms.Color.Green;

                    case Core.Enum.TypeGameficationObjectStatus.INPROGRESS:
                        return Xamarin.Forms.Color.Blue;

                    case Core.Enum.TypeGameficationObjectStatus.NOT_DONE:
                        return Xamarin.Forms.Color.Red;

                    default:
                        return Xamarin.Forms.Color.Black;
                }       
            }
        }

        //
        // Gets conquested points description
        //
        public string ConquestedPointsDescription
        {
            get
            {
                // N0 rounds to whole points, so 12.6 gives "<Points text>: 13".
                return $"{Resource.AppResource.Points}: {this.ConquestedPoints.ToString("N0")}";
            }
        }

        //
        // Gets the Image to Gamefication Object
        //
        public Xamarin.Forms.ImageSource IconSource
        {
            get
            {
                // Each read creates a new DataServer and asks GetServerInstance for the server
                // prefix with both flags false. It then appends ImageUrl directly, with no
                // separator, and passes the full address to ImageUtility.Source.
                return NorroTec.Core.Base.ImageUtility.Source($"{NorroTec.Core.Base.Utility.GetServerInstance(new NorroTec.Core.Data.DataServer().GetServer(), false, false)}{ImageUrl}");
            }
        }
    }
}
