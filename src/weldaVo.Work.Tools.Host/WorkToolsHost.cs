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
    /// connects to the server, creates the command by its ProgId (or full class name), gives it
    /// the name=value pairs as context items (names under weldaVo.Command.CustomProperties. go
    /// into that item's own context items, names under weldaVo.DocumentProfileSearch. into that
    /// item's profile attributes and values, and a document id given as weldaVo.SelectedWObject
    /// or weldaVo.OriginalDocument becomes that document as the server has it; name:int=N and name:long=N give numbers,
    /// name:ptr=N a window handle, name:drive=ID the drive's document of that id, and
    /// weldaVo.SelectedPaths the files of its JSON array, weldaVo.MailedDcoumentProperties the
    /// properties of the tagged file it names), runs Execute
    /// and prints its status, the context items that came back and the objects a listing command
    /// returned. --open LINK (--open-protected, --open-readonly) opens the document of the link
    /// instead, as the host's connector does, and --save-sync FILE saves and syncs the file
    /// (SavenSyncFromFile); WViewCmd, a viewer rather than a command, views the
    /// selected document.
    /// </summary>
    public static class WorkToolsHost
    {
        private const string CustomProperties = "weldaVo.Command.CustomProperties";
        private const string ProfileSearch = "weldaVo.DocumentProfileSearch";
        private const string SelectedWObject = "weldaVo.SelectedWObject";

        [STAThread]
        public static int Main(string[] args)
        {
            string server = null, user = null, password = null, progId = null, open = null, link = null;
            // Windows gives every program %LOCALAPPDATA%; the paths the commands expand take it.
            if (Environment.GetEnvironmentVariable("LOCALAPPDATA") == null)
                Environment.SetEnvironmentVariable("LOCALAPPDATA", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            var items = new WContextItems();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
                else if (args[i] == "--user" && i + 1 < args.Length) user = args[++i];
                else if (args[i] == "--password" && i + 1 < args.Length) password = args[++i];
                else if ((args[i].StartsWith("--open") || args[i] == "--save-sync") && i + 1 < args.Length) { open = args[i]; link = args[++i]; }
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
                    else if (name.EndsWith(":drive"))
                    {
                        // The drive's document of the id, as the drive hands it to its open.
                        IWDriveDocument drive = WGlobals.DriveDocumentFactory.CreateDocumentById(value);
                        if (drive == null)
                            Console.WriteLine($"{value}: the drive does not keep it");
                        items.Add(name.Substring(0, name.LastIndexOf(':')), (object)drive ?? value);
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
                    else if (name == "weldaVo.SelectedPaths")
                        items.Add(name, Newtonsoft.Json.JsonConvert.DeserializeObject<weldaVo.Work.RestServices.WRestResponseContracts.FilePathDetails[]>(value));
                    else if (WHostAddinItems.Handles(name))
                        WHostAddinItems.Add(items, name, value);
                    else
                        items.Add(name, value);
                }
            }
            if (string.IsNullOrEmpty(server) || progId == null && link == null)
            {
                Console.Error.WriteLine("usage: WorkToolsHost --server URL [--user NAME --password PASSWORD] {ProgId [name=value ...] | --open[-protected|-readonly] LINK | --save-sync FILE}");
                return 2;
            }

            iwCommands.ResourceInitializer.InitializeLocale();
            using (var session = new WHostSession(server, user, password))
            {
                session.Start();
                if (password != null && !session.Logon())
                    Console.WriteLine(session.LastError);
                if (link != null)
                {
                    if (open == "--save-sync") session.WorkConnector.SavenSyncFromFile(link);
                    else if (open == "--open-protected") session.WorkConnector.OpenDocumentProtectedFromLink(link);
                    else if (open == "--open-readonly") session.WorkConnector.OpenDocumentReadonlyFromLink(link);
                    else session.WorkConnector.OpenDocumentFromLink(link);
                    return session.LastError == null ? 0 : 1;
                }
                SelectDocument(items, session.Server);
                if (progId == typeof(iwCommands.WViewCmd).FullName)
                    return View(items, session.Server);
                var command = CreateCommand(progId);
                if (command == null)
                {
                    Console.Error.WriteLine($"no command has the ProgId {progId}");
                    return 2;
                }
                command.ContextItems = items;
                return Run(command) == 0 ? 0 : 1;
            }
        }

        /// <summary>
        /// Runs the command and prints its status, the context items that came back and the
        /// objects a listing command returned; its result, -1 when it threw.
        /// </summary>
        internal static long Run(IWCommand command)
        {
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
            return result;
        }

        /// <summary>
        /// Views the selected document through WViewCmd with the server as its service: a
        /// read-only copy handed to the program of its type.
        /// </summary>
        private static int View(IWContextItems items, IWWeldaVoServer server)
        {
            var document = items.ObjectByName(SelectedWObject) as IWDocument;
            try
            {
                iwCommands.WViewCmd.View(server, document, WServerMgr.Instance.Options);
                Console.WriteLine($"viewed: {document?.FilePath ?? "(no document)"}");
                return document == null ? 1 : 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"View failed: {ex.GetType().Name}: {ex.Message}");
                Console.WriteLine($"read-only copy: {document?.FilePath}");
                return 1;
            }
        }

        /// <summary>
        /// The document id given as the selected (or original) object, or as the new version's
        /// profile (a save form's JSON stays as it is), becomes the document the server has under
        /// it, as when the user picks it; an id the server does not know stays as it was given.
        /// The ids given as the selected objects (a comma-separated list) become the list of those
        /// documents, each turned the same way.
        /// </summary>
        internal static void SelectDocument(IWContextItems items, IWWeldaVoServer server)
        {
            if (items.ObjectByName(SelectedWObject) is string id)
                items.Add(SelectedWObject, Document(id, server));
            if (items.ObjectByName("weldaVo.OriginalDocument") is string original)
                items.Add("weldaVo.OriginalDocument", Document(original, server));
            if (items.ObjectByName("weldaVo.Save.NewProfile") is string profile && !profile.TrimStart().StartsWith("{"))
                items.Add("weldaVo.Save.NewProfile", Document(profile, server));
            // A mailed file's properties come from the file, as its sender (the logged-on user) tagged it.
            if (items.ObjectByName("weldaVo.MailedDcoumentProperties") is string mailed)
                items.Add("weldaVo.MailedDcoumentProperties", (object)WMailDocument.ReadMailFileWProperties(mailed, server.LoginUser?.email) ?? mailed);
            if (items.ObjectByName(SelectedWObject + "s") is string ids)
            {
                var documents = new WObjects();
                foreach (string one in ids.Split(','))
                    documents.AddItem(Document(one.Trim(), server) as IWObject ?? WDocumentManager.GetPartialDocumentInfoFromID(one.Trim()));
                items.Add(SelectedWObject + "s", documents);
            }
        }

        private static object Document(string id, IWWeldaVoServer server)
        {
            if (!server.Connected || string.IsNullOrEmpty(WDocProfileManager.GetDBNumVerFromID(id, out long number, out _)) || number == 0)
                return id;
            var document = server.RestAgency.DocumentAgent.GetDocument(WDocumentManager.GetPartialDocumentInfoFromID(id));
            if (document == null)
                Console.WriteLine($"{SelectedWObject} {id}: {(server.RestAgency.DocumentAgent as IWRestAgentStatus)?.LastRequestError}");
            return (object)document ?? id;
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
            if (value is IWFormReturnResults form)
                return $"{{ SelectedActionID = {form.SelectedActionID}, SelectedWObjects = {Describe(form.SelectedWObjects)}, " +
                    $"SelectedObjectsAsJson = {Describe(form.SelectedObjectsAsJson)}, SavedFileName = {Describe(form.SavedFileName)}, " +
                    $"OutputParamsAsJson = {Describe(form.OutputParamsAsJson)} }}";
            return value.ToString();
        }
    }
}
