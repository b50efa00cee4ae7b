/*
 * Sorts IWEnumAttemptFileOperation values into groups (open, link, save, compare, download,
 * check-out, insert and send-mail) using static predicates exposed as Func properties. Each
 * predicate is a fixed membership test that returns true only for its listed values and false for
 * anything else. The properties are get-only and initialized once, so every caller shares the same
 * delegate. OpenCheckedoutFileHandler uses IsFileOpenOperation to decide whether its checked-out
 * handling applies at all.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    public static class ImFileOps
    {
        /// <summary>
        /// Includes read-only, protected view-only and email-attachment read-only opens alongside
        /// edit opens, so a true result does not imply write intent.
        /// </summary>
        public static Func<IWEnumAttemptFileOperation, bool> IsFileOpenOperation { get; } = openOp =>
        {
            if (openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_EDIT ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_COAUTHORED ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_PROTECTED ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_EMAIL_ATTACHMENT_EDIT ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_EMAIL_ATTACHMENT_READ_ONLY ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_READ_ONLY ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_PROTECTED_VIEWONLY ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_OPEN_FROM_DOC_DETAILS)
                return true;

            return false;
        };

        /// <summary>
        /// Four link kinds count here: body, emails, attachments and office.
        /// </summary>
        public static Func<IWEnumAttemptFileOperation, bool> IsFileLinkOperation { get; } = openOp =>
        {
            if (openOp == IWEnumAttemptFileOperation.IW_EAFO_LINK_BODY ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_LINK_EMAILS ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_LINK_ATTACHMENTS ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_LINK_OFFICE)
                return true;

            return false;

        };

        /// <summary>
        /// Covers saving as a new document, as a version (including the client variant), as out, as
        /// auto-archive and as a replacement. IW_EAFO_SAVE_COPY_INTO is not included here;
        /// IsInsertFileOperation counts it instead.
        /// </summary>
        public static Func<IWEnumAttemptFileOperation, bool> IsFileSaveOperation { get; } = openOp =>
        {
            if (openOp == IWEnumAttemptFileOperation.IW_EAFO_SAVE_AS_NEW_DOC ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_SAVE_AS_VERSION ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_SAVE_CLI_AS_VERSION ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_SAVE_AS_OUT ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_SAVE_AS_AUTO_ARCHIVE ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_SAVE_AS_REPLACEMENT
                )
                return true;

            return false;

        };

        /// <summary>
        /// Matches only local and new-client comparisons; comparisons against server versions fall
        /// under IsFileDownloadOperation.
        /// </summary>
        public static Func<IWEnumAttemptFileOperation, bool> IsFileCompareOperation { get; } = fileOp =>
        {
            if (fileOp == IWEnumAttemptFileOperation.IW_EAFO_COMPARE_LOCAL ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_COMPARE_LOCAL_UNLINK ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_COMPARE_WITH_NEW_CLIENT)
                return true;
            return false;

        };

        /// <summary>
        /// Despite its name, this predicate matches the compare-with-earlier, latest and
        /// unlink-latest version operations. These do not overlap with the set in
        /// IsFileCompareOperation.
        /// </summary>
        public static Func<IWEnumAttemptFileOperation, bool> IsFileDownloadOperation { get; } = fileOp =>
        {
            if (fileOp == IWEnumAttemptFileOperation.IW_EAFO_COMPARE_EARLIER_VERSION ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_COMPARE_LASTEST_VERSION ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_COMPARE_UNLINK_LATEST_VERSION)
                return true;
            return false;
        };

        public static Func<IWEnumAttemptFileOperation, bool> IsFileCheckOutOperation { get; } = fileOp =>
        {
            return (fileOp == IWEnumAttemptFileOperation.IW_EAFO_CHECK_OUT);
        };

        /// <summary>
        /// IW_EAFO_SAVE_COPY_INTO counts as an insert here, alongside the attachment and shortcut
        /// inserts.
        /// </summary>
        public static Func<IWEnumAttemptFileOperation, bool> IsInsertFileOperation { get; } = fileOp =>
        {
            if (fileOp == IWEnumAttemptFileOperation.IW_EAFO_INSERT_FILE ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_INSERT_AS_ATTACHMENT ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_INSERT_AS_SHORTCUT ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_INSERT_AS_SHORTCUT_GROUP ||
                fileOp == IWEnumAttemptFileOperation.IW_EAFO_SAVE_COPY_INTO)
                return true;
            return false;

        };

        /// <summary>
        /// Only reply-with-attachment and print-to-email-attachment count as send-mail operations.
        /// </summary>
        public static Func<IWEnumAttemptFileOperation, bool> IsFileSendMailOperation { get; } = openOp =>
        {
            return (openOp == IWEnumAttemptFileOperation.IW_EAFO_REPLY_WITH_ATTACH ||
                openOp == IWEnumAttemptFileOperation.IW_EAFO_PRINT_TO_EMAIL_ATTACH);
        };
    }

}
