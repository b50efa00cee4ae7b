using System.Diagnostics;
using System.IO;
using System.Threading;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    public class CFixMessage
    {
        public const string CONTENT_TYPE_SMIME_ENVELOPED_DATA = "application/pkcs7-mime;smime-type=enveloped-data;name=smime.p7m";
        public const string CONTENT_TYPE_SMIME_SIGNED = "application/pkcs7-mime;smime-type=signed-data;name=smime.p7m";
        public const string MESSAGE_CLASS_IPM_NOTE = "IPM.Note";
        public const string MESSAGE_CLASS_EMS_FILED = "IPM.Note.WorkSite.Ems.Filed";
        public const string MESSAGE_CLASS_IPM_NOTE_SIGNED = "IPM.Note.SMIME.MultipartSigned";
        public const string MESSAGE_CLASS_IPM_NOTE_SMIME = "IPM.Note.SMIME";

        string sMsgPath;

        /// <summary>
        /// Private constructor. This class should not be used to instantiate any other objects.
        /// </summary>
        CFixMessage()
        {
        }

        public static void FixMessageOnOpen(string sFile)
        {
            FixMessageOnOpen(sFile, weldaVo.iwObjects.WServerMgr.Instance.Options);
        }

        public static void FixMessageOnOpen(string sFile, IWOptions oOptions)
        {
            Debug.Assert(oOptions != null);

            // The ".msg" check is case-sensitive, so other extensions or casings are left alone. A
            // missing option defaults to "N".
            if (sFile.EndsWith(".msg") && "Y" == weldaVo.iwObjects.WOptionsManager.GetOptionValue(oOptions, "email", "FixMessageOnOpen", "N"))
            {
                if (weldaVo.iwCommands.CFixMessage.GetCurrentThreadMode() == ApartmentState.STA)
                {
                    DoFixMessage(sFile);
                    return;
                }
                CFixMessage oFixMessage = new CFixMessage();
                oFixMessage.FixMessageAsSTA(sFile);
            }
        }

        static ApartmentState GetCurrentThreadMode()
        {
            return System.Threading.Thread.CurrentThread.GetApartmentState();
        }

        void FixMessageAsSTA(string sPath)
        {
            sMsgPath = sPath;
            Thread fixMessageThread = new Thread(FixMessageInternal);
            fixMessageThread.SetApartmentState(ApartmentState.STA);
            // Join with a 5000 ms timeout returns after five seconds even if the fix is still
            // running, and the started thread keeps running after the caller returns.
            fixMessageThread.Start();

            //we only want to wait for 5 seconds
            fixMessageThread.Join(5000);
        }

        void FixMessageInternal()
        {
            DoFixMessage(sMsgPath);
        }

        static void DoFixMessage(string sFile)
        {
            if (File.Exists(sFile))
            {
                CimanMsgFix msg = new CimanMsgFix();
                try
                {
                    msg.IMANMAPIInitialize();
                    // On a failed load, MAPI is uninitialized here and the method returns early,
                    // skipping the Detach and uninitialize calls at the end.
                    if (!msg.LoadFile(sFile, true))
                    {
                        msg.IMANMAPIUninitialize();
                        return;
                    }

                    string contentType = msg.GetContentType();
                    if ((contentType == CONTENT_TYPE_SMIME_ENVELOPED_DATA) || (contentType == CONTENT_TYPE_SMIME_SIGNED))
                    {
                        string messageClass = msg.GetMessageClass();

                        if ((messageClass == MESSAGE_CLASS_IPM_NOTE) || (messageClass == MESSAGE_CLASS_EMS_FILED) )
                        {
                            bool isSignedContentType = contentType == CONTENT_TYPE_SMIME_SIGNED;
                            // Example: signed-data content with class IPM.Note becomes
                            // IPM.Note.SMIME.MultipartSigned, and enveloped-data becomes
                            // IPM.Note.SMIME. Messages with any other class are left unchanged.
                            msg.SetMessageClass(isSignedContentType ? MESSAGE_CLASS_IPM_NOTE_SIGNED : MESSAGE_CLASS_IPM_NOTE_SMIME);
                            msg.SaveChanges();
                        }
                    }
                }

                catch
                {
                }

                // The empty catch swallows any exception above, so this cleanup runs after both
                // success and failure.
                msg.Detach();
                msg.IMANMAPIUninitialize();
            }
        }
    }
}
