/*
 * Base for attachments, holding a Type string and a Data string.
 */
using System;

namespace TORVALIX.Data.Documents.Settings
{
    public abstract class AttachmentInfo
    {
        public string Type { get; set;  }
        public string Data { get; set; }
    }
}
