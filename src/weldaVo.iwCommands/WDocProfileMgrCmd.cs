/*
 * Reads a file path, an operation name and an optional document from the context items, then runs
 * one document profile operation on that file through WDocProfileManager. ValidateContextItems
 * fills the three fields that the switch in Execute reads, so it has to succeed before any
 * operation runs. If validation fails, the status is set to failed and an error is returned.
 * Otherwise the status becomes complete and success is returned, whatever the profile call did.
 */
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using System;
using System.Runtime.InteropServices;
using Com.weldaVo.iwCommandUtilities;
using System.IO;

namespace weldaVo.iwCommands
{
    #region WDocProfileMgrCmd
    /// <summary>
    /// WDocProfileMgrCmd Retrieve downloaded document
    /// </summary>
    [ComVisible(true)]
    [ProgId("weldaVo.iwCommands.WDocProfileMgrCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("4BCFA044-C9B7-4751-9975-E41B447E6406")]
    [System.Reflection.DefaultMember("Name")]
    public class WDocProfileMgrCmd : WBaseCommand
    {
        /// <summary>
        /// These fields are filled by ValidateContextItems on each Execute call, so their values
        /// carry over only from the last validation.
        /// </summary>
        string m_filePath = null;
        ADS_Operation m_op = ADS_Operation.None;
        IWDocument m_wDoc = null;

        public WDocProfileMgrCmd()
        {
            Name = "weldaVo.iwCommands.WDocProfileMgrCmd";
            this.CommandType = IWCommandType.iwCommandOutOfProc;
        }

        /// <summary>
        /// Runs one operation on the document profile stored with a local file, as named by the ADS
        /// operation context item.
        /// </summary>
        public override long Execute()
        {
            CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteActive;
            // This check must come before the switch, because it sets m_filePath, m_op and m_wDoc.
            if (!ValidateContextItems(ContextItems))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;
                return (long)iwResult.iwError;
            }

            // A parsed value that matches no case, such as None, does nothing, yet the status is
            // still set to complete and success is returned.
            switch (m_op)
            {
                case ADS_Operation.Delete:
                    WDocProfileManager.RemoveDocumentProfile(m_filePath);
                    break;

                case ADS_Operation.Backup:
                    WDocProfileManager.BackupDocumentProfile(m_filePath);
                    break;

                case ADS_Operation.Restore:
                    WDocProfileManager.RestoreDocumentProfile(m_filePath, true);
                    break;

                case ADS_Operation.Read:
                    // Any earlier selected object is removed first, so that a file with no profile
                    // leaves no stale document in the results.
                    ContextItems.RemoveByName(_WELDAVO_SELECTED_WOBJECT_);
                    {
                        IWDocument wDoc = WDocProfileManager.GetWDocumentFromPath(m_filePath);
                        if(null != wDoc)
                            ContextItems.Add(_WELDAVO_SELECTED_WOBJECT_, wDoc);
                    }
                    break;

                case ADS_Operation.Write:
                    if(null != m_wDoc)
                        WDocProfileManager.WriteDocumentProfile(m_wDoc, m_filePath);
                    break;
            }

            CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteComplete;

            return (long)iwResult.iwSuccess;
        }

        /// <summary>
        /// The file must exist and the operation must parse as an enum name. Only Write requires a
        /// selected document; if that object is not an IWDocument, Write does nothing.
        /// </summary>
        bool ValidateContextItems(IWContextItems contexts)
        {
            object objFilePath = ContextItems.ObjectByName("weldaVo.Local.FileFullName");
            if (null == objFilePath)
            {
                Log.Error("missing context item weldaVo.Local.FileFullName");
                return false;
            }
            m_filePath = objFilePath.ToString();

            // File.Exists also returns false for a directory path, so a folder given as the file
            // name fails validation.
            if (!File.Exists(m_filePath))
            {
                Log.Error(m_filePath + " not found");
                return false;
            }

            object objOp = ContextItems.ObjectByName(_WELDAVO_ADS_OPERATION);
            if (null == objOp)
            {
                Log.Error("missing context item " + _WELDAVO_ADS_OPERATION);
                return false;
            }

            ADS_Operation opValue;
            // This overload of Enum.TryParse is case-sensitive, so "Delete" parses but "delete"
            // fails. A numeric string such as "1" also parses, and it is then handled like the
            // enum member with that value.
            if (!Enum.TryParse(objOp.ToString(), out opValue))
            {
                Log.Error("invalid opereation value " + objOp.ToString());
                return false;
            }

            // The selected object is read for every operation, but its absence is an error only
            // for Write.
            object objDoc = ContextItems.ObjectByName(_WELDAVO_SELECTED_WOBJECT_);
            if(opValue == ADS_Operation.Write && null == objDoc)
            {
                Log.Error("missing the content for the opration ({op})");
                return false;
            }

            m_wDoc = objDoc as IWDocument;
            // m_op is set only after every check has passed.
            m_op = opValue;            

            return true;
        }
    }
    #endregion
}
