using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;

namespace weldaVo.Work.Tools.Host
{
    /// <summary>
    /// The start: WorkToolsHost --server URL [--user NAME --password PASSWORD] ProgId [name=value ...]
    /// (or --save-sync FILE: the connector's save and sync of the file, WHostSession.SavenSyncFromFile)
    /// connects to the server, creates the command by its ProgId (or full class name), gives it
    /// the name=value pairs as context items (names under weldaVo.Command.CustomProperties. go
    /// into that item's own context items, names under weldaVo.DocumentProfileSearch. into that
    /// item's profile attributes and values, and a document id given as weldaVo.SelectedWObject
    /// or weldaVo.OriginalDocument (ids separated by commas as weldaVo.SelectedWObjects) becomes
    /// that document as the server has it; name:int=N and name:long=N give numbers,
    /// name:ptr=N a window handle), runs Execute and prints its status, the context items that
    /// came back and the objects a listing command returned.
    /// </summary>
    public static class WorkToolsHost
    {
        private const string CustomProperties = "weldaVo.Command.CustomProperties";
        private const string ProfileSearch = "weldaVo.DocumentProfileSearch";
        private const string SelectedWObject = "weldaVo.SelectedWObject";

        [STAThread]
        public static int Main(string[] args)
        {
            string server = null, user = null, password = null, progId = null, saveSync = null;
            var items = new WContextItems();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
                else if (args[i] == "--user" && i + 1 < args.Length) user = args[++i];
                else if (args[i] == "--password" && i + 1 < args.Length) password = args[++i];
                else if (args[i] == "--save-sync" && i + 1 < args.Length) saveSync = args[++i];
                else if (progId == null) progId = args[i];
                else if (args[i].Contains("="))
                {
                    var name = args[i].Substring(0, args[i].IndexOf('='));
                    var value = args[i].Substring(name.Length + 1);
                    if (name.StartsWith(CustomProperties + "."))
                    {
                        var custom = items.ObjectByName(CustomProperties) as IWContextItems ?? new WContextItems();
                        custom.Add(name.Substring(CustomProperties.Length + 1), value);
                        items.Add(CustomProperties, custom);
                    }
                    else if (name.StartsWith(ProfileSearch + "."))
                    {
                        if (!Enum.TryParse(name.Substring(ProfileSearch.Length + 1), true, out WSProfileAttributeID attribute))
                        {
                            Console.Error.WriteLine($"{name}: not a profile attribute");
                            return 2;
                        }
                        var search = items.ObjectByName(ProfileSearch) as Dictionary<WSProfileAttributeID, string>
                            ?? new Dictionary<WSProfileAttributeID, string>();
                        search[attribute] = value;
                        items.Add(ProfileSearch, search);
                    }
                    else if (name.EndsWith(":int") || name.EndsWith(":long") || name.EndsWith(":ptr"))
                    {
                        // A number, for an item the command reads as one (name:int=3, name:long=120,
                        // a window handle name:ptr=0).
                        bool isInt = name.EndsWith(":int");
                        if (!long.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long number)
                            || (isInt && (number < int.MinValue || number > int.MaxValue)))
                        {
                            Console.Error.WriteLine($"{args[i]}: not a number of that kind");
                            return 2;
                        }
                        items.Add(name.Substring(0, name.LastIndexOf(':')), isInt ? (object)(int)number
                            : name.EndsWith(":ptr") ? (object)new IntPtr(number) : number);
                    }
                    else
                        items.Add(name, value);
                }
            }
            if (string.IsNullOrEmpty(server) || (progId == null && saveSync == null))
            {
                Console.Error.WriteLine("usage: WorkToolsHost --server URL [--user NAME --password PASSWORD] ProgId [name=value ...] | --save-sync FILE");
                return 2;
            }

            using (var session = new WHostSession(server, user, password))
            {
                session.Start();
                if (password != null && !session.Logon())
                    Console.WriteLine(session.LastError);
                SelectDocument(items, session.Server, SelectedWObject);
                SelectDocument(items, session.Server, "weldaVo.OriginalDocument");
                SelectDocuments(items, session.Server);
                if (saveSync != null)
                {
                    session.WorkConnector.SavenSyncFromFile(saveSync);
                    return session.LastError == null ? 0 : 1;
                }
                var command = CreateCommand(progId);
                if (command == null)
                {
                    Console.Error.WriteLine($"no command has the ProgId {progId}");
                    return 2;
                }
                command.ContextItems = items;
                long result;
                try
                {
                    result = command.Execute();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Execute failed: {ex.GetType().Name}: {ex.Message}");
                    result = -1;
                }
                Console.WriteLine($"Execute returned: {result}");
                Console.WriteLine($"CommandExecuteStatus: {StatusName(command.CommandExecuteStatus)}");
                foreach (IWContextItem item in command.ContextItems ?? new WContextItems())
                    Console.WriteLine($"{item.Name} = {Describe(item.Object)}");
                if (command is IWRequestObjects request)
                    Console.WriteLine($"ReturnedObjects = {Describe(request.ReturnedObjects)}");
                return result == 0 ? 0 : 1;
            }
        }

        /// <summary>
        /// The document id given as the selected (or original) object becomes the document the server has under
        /// it, as when the user picks it; an id the server does not know stays as it was given.
        /// </summary>
        private static void SelectDocument(IWContextItems items, IWWeldaVoServer server, string name)
        {
            if (!(items.ObjectByName(name) is string id) || !server.Connected
                || string.IsNullOrEmpty(WDocProfileManager.GetDBNumVerFromID(id, out long number, out _)) || number == 0)
                return;
            var document = server.RestAgency.DocumentAgent.GetDocument(WDocumentManager.GetPartialDocumentInfoFromID(id));
            if (document != null)
                items.Add(name, document);
            else
                Console.WriteLine($"{name} {id}: {(server.RestAgency.DocumentAgent as IWRestAgentStatus)?.LastRequestError}");
        }

        /// <summary>
        /// The document ids given as weldaVo.SelectedWObjects (separated by commas) become the
        /// documents the server has under them, as SelectDocument makes each one; ids it does not
        /// know are left out.
        /// </summary>
        private static void SelectDocuments(IWContextItems items, IWWeldaVoServer server)
        {
            const string name = "weldaVo.SelectedWObjects";
            if (!(items.ObjectByName(name) is string ids))
                return;
            var documents = new WObjects();
            foreach (string id in ids.Split(','))
            {
                var one = new WContextItems();
                one.Add(name, id.Trim());
                SelectDocument(one, server, name);
                if (one.ObjectByName(name) is IWObject document)
                    documents.AddItem(document);
            }
            items.Add(name, documents);
        }

        /// <summary>
        /// The command class of this program whose ProgId attribute or full name is progId.
        /// </summary>
        public static IWCommand CreateCommand(string progId)
        {
            var type = typeof(WorkToolsHost).Assembly.GetTypes().FirstOrDefault(t =>
                typeof(IWCommand).IsAssignableFrom(t) && !t.IsAbstract &&
                (t.FullName == progId || t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                    .Cast<ProgIdAttribute>().Any(p => p.Value == progId)));
            return type == null ? null : (IWCommand)Activator.CreateInstance(type);
        }

        /// <summary>
        /// The first declared name of the status; the other names of a status share its value.
        /// </summary>
        private static string StatusName(IWCommandExecuteStatus status) =>
            typeof(IWCommandExecuteStatus).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .First(f => (IWCommandExecuteStatus)f.GetValue(null) == status).Name;

        private static string Describe(object value)
        {
            if (value == null || value is string)
                return value as string ?? "(null)";
            if (value is IWContextItems custom)
                return "{ " + string.Join(", ", custom.Cast<IWContextItem>().Select(i => $"{i.Name} = {Describe(i.Object)}")) + " }";
            if (value is IEnumerable list)
                return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
            return value.ToString();
        }
    }
}
