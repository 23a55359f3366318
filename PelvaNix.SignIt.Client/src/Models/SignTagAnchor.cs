using PelvaNix.SignIt.Client.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using Font = PelvaNix.SignIt.Client.Enums.Font;
using FontColor = PelvaNix.SignIt.Client.Enums.FontColor;

namespace PelvaNix.SignIt.Client.Models
{
    /// <summary>
    /// Places a signature tag relative to AnchorString, or at explicit position, page and document
    /// values.
    /// </summary>
    public class SignTagAnchor
    {
        public string AnchorString { get; set; }
        public TagType Type { get; set; }
        /// <summary>
        /// By default a missing anchor is not ignored.
        /// </summary>
        public bool AnchorIgnoreIfNotPresent { get; set; } = false;
        public string TagLabel { get; set; }
        public string ParentLabel { get; set; }
        public bool? IsRequired { get; set; }
        public string TextDefaultValue { get; set; }

        /// <summary>
        /// X offset in pixels for relative placement of the Anchor to the signature tag
        /// </summary>
        public int? AnchorStringXUnit { get; set; }

        /// <summary>
        /// Y offset in pixels for relative placement of the Anchor to the signature tag
        /// </summary>
        public int? AnchorStringYUnit { get; set; }

        public Dictionary<string, string> ListItem { get; set; }

        public string SelectedListItem { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public Font Font { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public FontColor FontColor { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public FontSize FontSize { get; set; }
        public bool Italic { get; set; }
        public bool Bold { get; set; }
        /// <summary>
        /// Size, position and page values are strings, passed through without parsing.
        /// </summary>
        public string Width { get; set; }
        public string Height { get; set; }
        public bool Locked { get; set; }
        public bool Selected { get; set; }
        public string XPosition { get; set; }
        public string YPosition { get; set; }
        public string PageNumber { get; set; }
        public string DocumentId { get; set; }
        /// <summary>
        /// Resolved field - Specific to the function 'group owned tags' only. Leave this empty
        /// </summary>
        public bool IsOptional { get; set; }


        /// <summary>
        /// The maximum number of characters permitted for Text or PrefilledText tag types.
        /// </summary>
        public int? MaxLength { get; set; }

        /// <summary>
        /// Specifies the text alignment within a text or prefilled text tag.
        /// </summary>
        /// <remarks>
        /// Accepted values: Left, Centre, Right.<br/>
        /// Case-insensitive comparisons are supported.
        /// For multi-line text in tags, the final anchor line will adhere to this alignment property, granted it has any length.
        /// </remarks>
        public string TextAlignment { get; set; }
    }
}
