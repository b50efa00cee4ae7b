using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// Attaches files to an Outlook item (its attachments and the Word editor of its body); a file
    /// that cannot be attached, such as one too large, is kept in LargeFiles.
    /// </summary>
    public interface IWFileAttachmentHandler
    {
        bool IsSecureSendEnabled { get; }

        List<string> LargeFiles { get; }

        object Attachments { get; }

        object WordDoc { get; }

        bool TryAttachFile(string sFilePath);
    }
}
