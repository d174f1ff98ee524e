/*
 * Plain holder pairing an AttachmentTypeEnum value with its description, icon and symbol strings;
 * it has no serialization attributes of its own.
 */
using System;
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    public class AttachmentType {
        public AttachmentTypeEnum Type { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string Symbol { get; set; }
    }
}
