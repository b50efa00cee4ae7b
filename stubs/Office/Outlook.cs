// Part of the stand-in for the Office interop assemblies, written for this project: Outlook
// (Microsoft.Office.Interop.Outlook). Outlook is a host program and is not run. Its Application
// creates items that keep what the commands put in them (recipients, subject, body, HTML body,
// attachments, and the text and hyperlinks of the item's Word editor); Display, Send and Save print
// one line of the item's fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Word = Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olTaskItem = 3,
    }

    public enum OlBodyFormat
    {
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3,
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
    }

    /// <summary>An Outlook session.</summary>
    public class Application
    {
        /// <summary>A new item of the type asked for, not yet shown, saved or sent.</summary>
        public dynamic CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem:
                    return new MailItem();
                case OlItemType.olAppointmentItem:
                    return new AppointmentItem();
                case OlItemType.olTaskItem:
                    return new TaskItem();
                default:
                    throw new COMException($"Outlook cannot create an item of type {ItemType}.");
            }
        }
    }

    /// <summary>What every item keeps, and the line it prints.</summary>
    internal sealed class ItemData
    {
        private readonly string _kind;
        private Word.Document _editor;
        private Inspector _inspector;

        internal ItemData(string kind) { _kind = kind; }

        internal string Subject;
        internal string HTMLBody;
        internal readonly Recipients Recipients = new Recipients();
        internal readonly Attachments Attachments = new Attachments();

        /// <summary>The item's Word editor, made when first asked for.</summary>
        internal Word.Document Editor => _editor ?? (_editor = Word.Document.NewEditor());

        internal Inspector Inspector => _inspector ?? (_inspector = new Inspector(this));

        /// <summary>The plain body is the text of the item's Word editor; setting it puts the cursor at its start.</summary>
        internal string Body
        {
            get => _editor?.Text ?? "";
            set
            {
                Editor.Replace(0, Editor.Text.Length, value ?? "");
                Editor.Selection.End = 0;
            }
        }

        /// <summary>Prints one line of what was done with the item and of its fields.</summary>
        internal void Report(string done)
        {
            string links = _editor == null ? "" : string.Join(", ", _editor.Hyperlinks.Cast<Word.Hyperlink>()
                .Select(l => $"{StandIn.Quote(l.TextToDisplay)} -> {StandIn.Quote(l.Address)}"));
            string attachments = string.Join(", ", Attachments.Cast<Attachment>()
                .Select(a => $"{StandIn.Quote(a.DisplayName)} ({a.Size} bytes{(a.Position > 0 ? $" at {a.Position}" : "")})"));
            string recipients = string.Join("; ", Recipients.Cast<Recipient>()
                .Select(r => r.Name + (r.Type == 2 ? " (cc)" : r.Type == 3 ? " (bcc)" : "")));
            StandIn.Say($"Outlook: {_kind} {done}; subject {StandIn.Quote(Subject)}; recipients {StandIn.Quote(recipients)}; " +
                $"body {StandIn.Quote(Body)}; HTML body {StandIn.Quote(HTMLBody)}; attachments [{attachments}]; links [{links}]");
        }
    }

    public class MailItem
    {
        private readonly ItemData _data = new ItemData("mail");

        internal MailItem() { }

        public string Subject { get => _data.Subject; set => _data.Subject = value; }

        public string Body { get => _data.Body; set => _data.Body = value; }

        public string HTMLBody { get => _data.HTMLBody; set => _data.HTMLBody = value; }

        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;

        public Recipients Recipients => _data.Recipients;

        public Attachments Attachments => _data.Attachments;

        public Inspector GetInspector => _data.Inspector;

        public void Display(object Modal = null) => _data.Report("displayed");

        public void Send() => _data.Report("sent");

        public void Save() => _data.Report("saved");
    }

    public class AppointmentItem
    {
        private readonly ItemData _data = new ItemData("appointment");

        internal AppointmentItem() { }

        public string Subject { get => _data.Subject; set => _data.Subject = value; }

        public Attachments Attachments => _data.Attachments;

        public Inspector GetInspector => _data.Inspector;

        public void Display(object Modal = null) => _data.Report("displayed");
    }

    /// <summary>A meeting request or answer; Outlook makes these from appointments, never on demand.</summary>
    public class MeetingItem
    {
        private readonly ItemData _data = new ItemData("meeting");

        internal MeetingItem() { }

        public Attachments Attachments => _data.Attachments;

        public Inspector GetInspector => _data.Inspector;
    }

    public class TaskItem
    {
        private readonly ItemData _data = new ItemData("task");

        internal TaskItem() { }

        public string Subject { get => _data.Subject; set => _data.Subject = value; }

        public Attachments Attachments => _data.Attachments;

        public Inspector GetInspector => _data.Inspector;

        public void Display(object Modal = null) => _data.Report("displayed");
    }

    /// <summary>The window of an item; its Word editor is a Word document.</summary>
    public class Inspector
    {
        private readonly ItemData _item;

        internal Inspector(ItemData item) { _item = item; }

        public object WordEditor => _item.Editor;
    }

    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> _recipients = new List<Recipient>();

        internal Recipients() { }

        public Recipient Add(string Name)
        {
            var recipient = new Recipient(Name);
            _recipients.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator() => _recipients.GetEnumerator();
    }

    public class Recipient
    {
        internal Recipient(string name) { Name = name; }

        public string Name { get; }

        /// <summary>1: To (the default), 2: Cc, 3: Bcc.</summary>
        public int Type { get; set; } = 1;
    }

    /// <summary>
    /// The files attached to an item. Like Outlook, it refuses a file larger than the mailbox takes:
    /// the limit is MaximumAttachmentSize (in KB, 0 for none) under
    /// HKCU\Software\Microsoft\Office\16.0\Outlook\Preferences, 20 MB when that is not set.
    /// </summary>
    public class Attachments : IEnumerable
    {
        private const string PreferencesKey = @"Software\Microsoft\Office\16.0\Outlook\Preferences";
        private readonly List<Attachment> _attachments = new List<Attachment>();

        internal Attachments() { }

        public int Count => _attachments.Count;

        /// <summary>Attaches a copy of the file at Source (a path); Position is where it goes in a rich text body.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var file = new FileInfo(StandIn.Existing(StandIn.Given(Source) as string, "Outlook"));
            long limit = LimitKB() * 1024;
            if (limit > 0 && file.Length > limit)
                throw new COMException($"The file {file.Name} is larger than the {limit / 1024} KB this mailbox accepts.");
            var attachment = new Attachment(StandIn.Given(DisplayName) as string ?? file.Name, (int)file.Length,
                StandIn.Given(Position) is int position ? position : 0);
            _attachments.Add(attachment);
            return attachment;
        }

        private static long LimitKB()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(PreferencesKey))
                return key?.GetValue("MaximumAttachmentSize") is int kb ? kb : 20 * 1024;
        }

        public IEnumerator GetEnumerator() => _attachments.GetEnumerator();
    }

    public class Attachment
    {
        internal Attachment(string displayName, int size, int position)
        {
            DisplayName = displayName;
            Size = size;
            Position = position;
        }

        public string DisplayName { get; }

        public int Size { get; }

        public int Position { get; }
    }
}
