/*
 * Describes one attachment kind: its enum value, description, icon and symbol.
 */
using NorroTec.Core.Enum;

namespace NorroTec.Core.Model
{
    public class AttachmentType
    {
        public AttachmentTypeEnum Type { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string Symbol { get; set; }
    }
}
