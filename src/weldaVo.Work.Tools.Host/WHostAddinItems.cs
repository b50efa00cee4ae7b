using System;
using weldaVo.IWInterfaces;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace weldaVo.Work.Tools.Host
{
    /// <summary>
    /// The context items the Outlook add-in gives the mail commands, made from the start's
    /// name=value pairs: CurrentItem=mail|appointment|task (a new Outlook item, which the start
    /// prints after Execute as it prints every item), CurrentItem.Subject=TEXT and
    /// CurrentItem.Attachment=FILE (again for more files) fill it, ActiveInlineResponseWordEditor=1
    /// gives its Word editor as the active inline response's, and name:bool=true|false a flag
    /// (IsSecureSendEnabled, EnableSmartAttachment...); a pair it cannot take is told and left out.
    /// </summary>
    public static class WHostAddinItems
    {
        private const string CurrentItem = "CurrentItem";
        private const string InlineEditor = "ActiveInlineResponseWordEditor";

        public static bool Handles(string name) =>
            name == CurrentItem || name.StartsWith(CurrentItem + ".") || name == InlineEditor || name.EndsWith(":bool");

        public static void Add(IWContextItems items, string name, string value)
        {
            dynamic item = items.ObjectByName(CurrentItem);
            if (name.EndsWith(":bool"))
                items.Add(name.Substring(0, name.Length - 5), string.Equals(value, "true", StringComparison.OrdinalIgnoreCase));
            else if (name == CurrentItem)
                items.Add(CurrentItem, new Outlook.Application().CreateItem(
                    value == "appointment" ? Outlook.OlItemType.olAppointmentItem : value == "task" ? Outlook.OlItemType.olTaskItem : Outlook.OlItemType.olMailItem));
            else if (item == null)
                Console.Error.WriteLine($"{name}: needs CurrentItem= before it");
            else if (name == CurrentItem + ".Subject")
                item.Subject = value;
            else if (name == CurrentItem + ".Attachment")
            {
                try { item.Attachments.Add(value); }
                catch (System.Runtime.InteropServices.COMException ex) { Console.Error.WriteLine($"{name}: {ex.Message}"); }
            }
            else if (name == InlineEditor)
                items.Add(InlineEditor, item.GetInspector.WordEditor);
            else
                Console.Error.WriteLine($"{name}: not an item the add-in gives");
        }
    }
}
