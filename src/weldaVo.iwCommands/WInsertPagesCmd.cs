/*
 * Asks the user where to insert pages and writes the answer back into the command's context.
 * Execute seeds a WInsertPages object from the context (file name, page count, current page) and
 * clears the previous location and page-number items. It then shows the form made by CreateForm,
 * and on OK stores PDDocPageLocation and PDDocPageNumber.
 */
using System;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Summary description for WInsertPagesCmd.
    /// </summary>
    [Guid("49F24D30-E9AC-4FE9-9619-8C3691582589")]
    [ProgId("weldaVo.iwCommands.WInsertPagesCmd")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [System.Reflection.DefaultMember("Name")]
    public class WInsertPagesCmd : WBaseCommand
    {
        public WInsertPagesCmd()
        {
            //current class name
            this.ContextItems = null;
            this.Name = "weldaVo.iwCommands.WInsertPagesCmd";
            this.CommandType = IWCommandType.WApplicationCommand;
        }

        public override long Execute()
        {
            long retVal = -1;
            try
            {
                // A null context returns -1 without touching CommandExecuteStatus.
                if (this.ContextItems == null)
                {
                    return retVal;
                }

                retVal = base.Execute(); //.net default fire PreExecute events

                if (retVal == 0)
                {
                    // Defaults put the insert before page 1 of a one-page document; the context
                    // items read below override them.
                    IWInsertPages pages = new WInsertPages();
                    pages.FirstPage = true;
                    pages.PageNo = 1;
                    pages.Pages = 1;

                    object oTemp = ContextItems.ObjectByName("weldaVo.Local.FileFullName");
                    if (oTemp != null)
                    {
                        pages.FileName = System.IO.Path.GetFileName(oTemp.ToString());
                    }

                    oTemp = ContextItems.ObjectByName("PDDocPages");
                    if (oTemp != null)
                    {
                        try
                        {
                            // A value that cannot be converted leaves Pages at 1.
                            pages.Pages = System.Convert.ToInt32(oTemp);
                        }
                        catch
                        {
                        }
                    }

                    oTemp = ContextItems.ObjectByName("PDDocPageNumber");
                    if (oTemp != null)
                    {
                        try
                        {
                            // PageNth is set before the conversion, so a bad PDDocPageNumber
                            // leaves PageNth true while FirstPage stays true; FirstPage is checked
                            // first when writing back, giving page 1.
                            pages.PageNth = true;
                            pages.PageNo = System.Convert.ToInt32(oTemp);
                            pages.FirstPage = false;
                            pages.LastPage = false;
                        }
                        catch
                        {
                        }
                    }

                    // Removed before the form opens, so after Cancel neither item remains in the
                    // context.
                    ContextItems.RemoveByName("PDDocPageLocation");
                    ContextItems.RemoveByName("PDDocPageNumber");

                    IWInsertPagesForm iwForm = CreateForm(pages);
                    if (DialogResult.OK == iwForm.ShowForm())
                    {
                        ContextItems.Add("PDDocPageLocation", pages.Location);
                        // First, last and nth are tested in that order: with Pages 12, choosing
                        // last stores 12, while choosing nth page 5 stores 5.
                        if (pages.FirstPage)
                        {
                            ContextItems.Add("PDDocPageNumber", 1);
                        }
                        else if (pages.LastPage)
                        {
                            ContextItems.Add("PDDocPageNumber", pages.Pages);
                        }
                        else if (pages.PageNth)
                        {
                            ContextItems.Add("PDDocPageNumber", pages.PageNo);
                        }

                        this.CommandExecuteStatus = IWCommandExecuteStatus.ExecutionSuccess;
                    }
                    else
                    {
                        // Cancel still returns 0; only the status tells it apart from OK.
                        this.CommandExecuteStatus = IWCommandExecuteStatus.Cancelled;
                    }

                    iwForm.DisposeForm();
                    retVal = 0;
                }
            }
            catch (Exception e)
            {
                this.CommandExecuteStatus = IWCommandExecuteStatus.OtherApplicationError;
                WProdCloudLog.PublishException(ExceptionType.BaseException, e, this.ToString());
                retVal = -1;
            }

            return retVal;
        }

        /// <summary>
        /// Virtual so a derived class can supply another IWInsertPagesForm; Execute calls ShowForm
        /// and then DisposeForm on whatever is returned.
        /// </summary>
        protected virtual IWInsertPagesForm CreateForm(IWInsertPages pages)
        {
            // Added the CreateInstance delegate for unit testing support.
            return WInsertPagesForm.CreateInstance(pages);
        }
    }
}
