/*
 * Passes the selected documents to another process as a JSON message. Execute turns each object in
 * the selected-objects context item into a type, ID and database entry. It wraps them in an
 * "attach_items" action, together with two flags read from the Shift and Ctrl keys held at that
 * moment. It then finds a window by class name and title and sends it the UTF-16 text with
 * WM_COPYDATA. IntPtrAlloc and IntPtrFree manage the unmanaged copy of the message structure.
 * Execute always returns iwSuccess; only the command status shows whether the message was sent.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    // weldaVo Work Addin task pane Drag and Drop support
    [ComVisible(true)]
    [ProgId("weldaVo.iwCommands.WDragAndDropEmailAttachmentCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6E93BEC1-82B1-4A80-865B-BA3266E88D96")]
    public class WDragAndDropEmailAttachmentCmd : WBaseCommand
    {
        protected ArrayList _acceptedContextItems;
        protected ArrayList _returnedContextItems;

        protected Utilities _oUtil;
        protected IWWeldaVoServer _server;

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessage", SetLastError = true)]
        public static extern bool SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// Field order and types follow the Win32 COPYDATASTRUCT: a caller-defined value, a byte
        /// count and a pointer to the payload, which the system copies into the receiving process.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        const uint WM_COPYDATA = 0x0004A;

        public WDragAndDropEmailAttachmentCmd()
        {
            this.Name = "weldaVo.iwCommands.WDragAndDropEmailAttachmentCmd";
            this.CommandType = IWCommandType.iwCommandOutOfProc;
            this.ContextItems = null;
            _oUtil = new Utilities();
            _server = null;

            InitContextItemsHelper();
        }

        protected void InitContextItemsHelper()
        {
            _acceptedContextItems = new ArrayList();
            _acceptedContextItems.Add(_WELDAVO_SELECTED_WOBJECTS_);

            _returnedContextItems = new ArrayList();
        }

        public override ArrayList AcceptedContextItems
        {
            get { return _acceptedContextItems; }
        }

        public override ArrayList ReturnedContextItems
        {
            get { return _returnedContextItems; }
        }

        /// <summary>
        /// Allocates an unmanaged block of the struct's size and copies the struct into it; the
        /// caller must release it with IntPtrFree.
        /// </summary>
        public static IntPtr IntPtrAlloc<T>(T param)
        {
            IntPtr retval = Marshal.AllocHGlobal(Marshal.SizeOf(param));
            Marshal.StructureToPtr(param, retval, false);
            return retval;
        }

        /// <summary>
        /// Zeroing the caller's variable makes a second call on the same pointer do nothing.
        /// </summary>
        public static void IntPtrFree(ref IntPtr preAllocated)
        {
            if (IntPtr.Zero != preAllocated)
            {
                Marshal.FreeHGlobal(preAllocated);
                preAllocated = IntPtr.Zero;
            }
        }

        public override long Execute()
        {
            Log.TraceEnter();
            // update commands counter
            base.Execute();

            // Status starts as failed and only a completed send raises it. An empty selection, a
            // missing window or an exception all leave it failed.
            this.CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteFailed;

            try
            {
                var pWObjects = ContextItems.ObjectByName(_WELDAVO_SELECTED_WOBJECTS_) as IWObjects;

                if (pWObjects != null && pWObjects.Count > 0)
                {
                    // Array with documents
                    object[] objDocuments = new object[pWObjects.Count];
                    for (int i = 0; i < pWObjects.Count; i++)
                    {
                        var wobj = pWObjects.Item(i);
                        // Each selected object becomes one entry, so two documents give an Items
                        // array of two. The modifier keys are read once, when the metadata object
                        // below is built.
                        objDocuments[i] = new { Type = "document", ID = wobj.ID, Database = wobj.Database };
                    }

                    // Structured metadata object
                    var info = new
                    {
                        Action = "attach_items",
                        Params = new
                        {
                            IsOntopOfServiceCommunicated = ((Control.ModifierKeys & Keys.Shift) == Keys.Shift),
                            DetachOriginal = ((Control.ModifierKeys & Keys.Control) == Keys.Control),
                            Items = objDocuments
                        }
                    };

                    // Serialize it
                    string serializedObject = JsonConvert.SerializeObject(info, Formatting.None);

                    //Find Outlook Window
                    var handle = FindWindow("NP_EMM_Notify_Class", "NP_EMM_Notification_Window");
                    // A zero handle means no matching window was found, so nothing is sent and the
                    // status stays failed.
                    if (handle != IntPtr.Zero)
                    {
                        // Structure with the serialised data + appended \0 at the end
                        byte[] cmdInput = Encoding.Unicode.GetBytes(serializedObject + '\0');
                        // cbData must be the byte count including the terminator. For example, a
                        // 10-character JSON string plus '\0' is 11 UTF-16 characters, or 22 bytes.
                        int cmdInputLength = cmdInput.Length;

                        // Allocate memory in the global heap to store the string (min.length) + \0 at the end
                        IntPtr lpData2 = Marshal.AllocHGlobal(cmdInputLength);
                        Marshal.Copy(cmdInput, 0, lpData2, cmdInputLength);

                        // Prepare structure to be passed by reference
                        var cdS = new COPYDATASTRUCT
                        {
                            dwData = new IntPtr(0),
                            cbData = cmdInputLength,
                            lpData = lpData2
                        };

                        // Convert structure into pointer to be sent via windows message
                        IntPtr structPtr = IntPtrAlloc(cdS);
                        // SendMessage returns only after the target window has handled the
                        // message, so both blocks are freed after the receiver has read them. The
                        // status becomes complete whatever SendMessage returns.
                        SendMessage(handle, WM_COPYDATA, new IntPtr(1025), structPtr);
                        IntPtrFree(ref structPtr);

                        // Free memory stored in the global heap
                        Marshal.FreeHGlobal(cdS.lpData);

                        this.CommandExecuteStatus = IWCommandExecuteStatus.iwExecuteComplete;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the return value stays iwSuccess.
                Log.Error("WDragAndDropEmailAttachmentCmd.Execute Error: " + ex.Message);
            }

            Log.TraceExit();
            return (long)iwResult.iwSuccess;
        }
    }
}
