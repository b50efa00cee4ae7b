// A stand-in for the co-authoring extension, written for this project: the classes the client's
// co-authoring commands create by name. Each prints the calls it gets with their context items,
// one line a call ("Class.Member: ..."), and raises the notifications the client waits for.
// The actions a user would take in the worklist and history windows come from the environment
// variable COAUTHOR_STANDIN_NOTIFY: a comma-separated list of notification names
// (CoauthorOpen, CoauthorShare, CoauthorStop, CoauthorSync, CoauthorUnlock, RevisionCompare),
// each optionally followed by ":<document id>"; without an id the history's document is meant.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>What every stand-in command does: print the call and find the items it reads.</summary>
    public abstract class StandInCommand : IfIWorkManagedCommand
    {
        protected IfIWorkContextItems Items;

        public virtual void Execute(IfIWorkContextItems contextItems, IfIWorkOptions options)
        {
            Items = contextItems;
            Print("Execute", string.Join("; ", contextItems.Select(i => i.Key + " = " + Describe(i.Value))));
        }

        protected object Item(string name) => Items?.FirstOrDefault(i => i.Key == name).Value;

        protected IfIWorkDocument CoAuthoringDocument => Item("CoAuthoringDocument") as IfIWorkDocument;

        protected void Print(string member, string text) => Console.WriteLine(GetType().Name + "." + member + ": " + text);

        protected static string Describe(object value)
        {
            if (value == null) return "(null)";
            if (value is IfIWorkDocument doc) return Convert.ToString(doc.DocumentObject) ?? "(no document)";
            if (value is IfIWorkSession) return "(session)";
            return value.ToString();
        }

        /// <summary>A file of the stand-in's own under the temporary folder.</summary>
        protected static string WriteFile(string name, string text)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "imanextcoauthor")).FullName;
            string path = Path.Combine(folder, string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '!' ? '_' : c)));
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }
    }

    /// <summary>The worklist and history windows: they raise the actions COAUTHOR_STANDIN_NOTIFY names.</summary>
    public abstract class StandInNotifyingCommand : StandInCommand
    {
        public event WDocumentNotificationHandler CoauthorOpen;
        public event WDocumentNotificationHandler CoauthorShare;
        public event WDocumentNotificationHandler CoauthorStop;
        public event WDocumentNotificationHandler CoauthorSync;
        public event WDocumentNotificationHandler CoauthorUnlock;
        public event WFileCompareNotificationHandler RevisionCompare;

        public override void Execute(IfIWorkContextItems contextItems, IfIWorkOptions options)
        {
            base.Execute(contextItems, options);
            string actions = Environment.GetEnvironmentVariable("COAUTHOR_STANDIN_NOTIFY") ?? "";
            foreach (string action in actions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()))
            {
                string name = action.Split(':')[0];
                string id = action.Contains(":") ? action.Substring(name.Length + 1) : null;
                IfIWorkDocument doc = id == null ? CoAuthoringDocument : (Item("SelectedIManSession") as IfIWorkSession)?.GetDocument(id);
                if (doc == null)
                {
                    Print(name, "no document " + (id ?? "given"));
                    continue;
                }
                Print(name, Describe(doc));
                try
                {
                    Raise(name, doc);
                }
                catch (Exception ex)
                {
                    Print(name, "failed: " + ex.Message);
                }
            }
        }

        private void Raise(string name, IfIWorkDocument doc)
        {
            var e = new WDocumentNotificationArgs(doc);
            switch (name)
            {
                case "CoauthorOpen": CoauthorOpen?.Invoke(this, e); break;
                case "CoauthorShare": CoauthorShare?.Invoke(this, e); break;
                case "CoauthorStop": CoauthorStop?.Invoke(this, e); break;
                case "CoauthorSync": CoauthorSync?.Invoke(this, e); break;
                case "CoauthorUnlock": CoauthorUnlock?.Invoke(this, e); break;
                case "RevisionCompare":
                    // Two revisions of the document, of its own type.
                    string type = "." + (doc.DocumentObject as weldaVo.IWInterfaces.IWDocument)?.DocExtension;
                    RevisionCompare?.Invoke(this, new WFileCompareNotificationArgs(
                        WriteFile(Describe(doc) + " revision 1" + type, "revision 1 of " + Describe(doc)),
                        WriteFile(Describe(doc) + " revision 2" + type, "revision 2 of " + Describe(doc))));
                    break;
                default: throw new ArgumentException("unknown notification " + name);
            }
        }
    }

    public class CoAuthorWorklistCmd : StandInNotifyingCommand, IfCoAuthorWorklistCmd
    {
    }

    public class CoAuthorHistoryCmd : StandInNotifyingCommand, IfCoAuthorHistoryCmd
    {
    }

    /// <summary>
    /// Finishing co-authoring: the co-authored copy is written to a local file and handed to the
    /// client to check in as a new document, the original being released.
    /// </summary>
    public class CoAuthorCheckinCmd : StandInCommand, IfCoAuthorCheckinCmd
    {
        public event WCheckinAsNewDocumentNotificationHandler CheckinAsNewDocument;

        public override void Execute(IfIWorkContextItems contextItems, IfIWorkOptions options)
        {
            base.Execute(contextItems, options);
            IfIWorkDocument doc = CoAuthoringDocument;
            if (doc == null)
            {
                Print("CheckinAsNewDocument", "no CoAuthoringDocument");
                return;
            }
            string file = WriteFile(Describe(doc) + ".txt", "co-authored copy of " + Describe(doc));
            var e = new WCheckinAsNewDocumentNotificationArgs(doc, file, false);
            CheckinAsNewDocument?.Invoke(this, e);
            Print("CheckinAsNewDocument", Describe(doc) + " from " + file + " gave " + (e.NewDocument == null ? "no new document" : Describe(e.NewDocument)));
        }
    }

    /// <summary>
    /// The Outlook connection to Microsoft Graph. Graph's sign-in is not rebuilt: ConnectEx makes a
    /// token of its own; a Graph id is the MAPI entry id's bytes (hexadecimal) in URL-safe base64.
    /// </summary>
    public class OutlookGraphConnectorCmd : StandInCommand, IOutlookGraphConnector
    {
        private string _token;

        public void ConnectEx()
        {
            _token = "standin-" + Guid.NewGuid().ToString("N");
            Print("ConnectEx", "signed in");
        }

        public string GetGraphID(string mailboxID, string mapiEntryID)
        {
            byte[] bytes = mapiEntryID.Length % 2 == 0 && mapiEntryID.All(Uri.IsHexDigit)
                ? Enumerable.Range(0, mapiEntryID.Length / 2).Select(i => Convert.ToByte(mapiEntryID.Substring(i * 2, 2), 16)).ToArray()
                : Encoding.UTF8.GetBytes(mapiEntryID);
            string id = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Print("GetGraphID", mailboxID + " " + mapiEntryID + " is " + id);
            return id;
        }

        public string GetAuthToken()
        {
            Print("GetAuthToken", _token ?? "(not signed in)");
            return _token;
        }
    }
}
