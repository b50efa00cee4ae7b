using System;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker;
using weldaVo.iwObjects;

namespace iwForms
{
    /// <summary>
    /// The steps the builders share: the servers a form built for a server may switch to, and
    /// building the form.
    /// </summary>
    internal static class WFormBuilderSteps
    {
        /// <summary>
        /// The connected servers of the client, or only the server when the caller hides the
        /// server list; the server is the current one.
        /// </summary>
        public static IWFormServerList CreateServerList(IWWeldaVoServer server, IWBaseFormProperties properties)
        {
            var list = new WFormServerList { current_server = server.Display_name };
            list.Add(server.Display_name, CreateFormServer(server));
            if (properties?.ShowServerList ?? true)
            {
                foreach (IWWeldaVoServer other in WServerMgr.Instance.AllServers)
                {
                    if (other != server && other.Connected && other.TokenExists
                        && !list.TryGetServerByName(other.Display_name, null, out _))
                    {
                        list.Add(other.Display_name, CreateFormServer(other));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Creates the builder's form, switches it to local mode when the server is not
        /// connected, applies the properties and sets its caption.
        /// </summary>
        public static IfiwForm BuildForm(WBaseFormBuilder builder, IWWeldaVoServer server, IWBaseFormProperties properties,
            IWFormServerList serverList, Func<IfiwForm> createForm, Action applyProperties)
        {
            builder.IWForm = createForm();
            builder.CheckFormMode(server);
            applyProperties();
            builder.SetFormCaption(server, properties, serverList);
            return builder.IWForm;
        }

        /// <summary>
        /// The server as a form knows it: its address, token, user and web application path.
        /// </summary>
        public static IWFormServer CreateFormServer(IWWeldaVoServer server)
        {
            return new WFormServer
            {
                Url = server.RestHostUrl,
                Token = server.Token,
                LoginUserId = server.LoginUserID,
                CustomerId = server.CustomerID,
                WebUrlPrefix = server.WebUrlPrefix,
            };
        }
    }

    public partial class WOpenFormBuilder
    {
        /// <summary>
        /// The open form for the server, in local mode when the server is not connected.
        /// </summary>
        public override IfiwForm CreateForm(IWWeldaVoServer server, IWBaseFormProperties properties, out IWFormServerList serverList)
        {
            var servers = serverList = WFormBuilderSteps.CreateServerList(server, properties);
            return WFormBuilderSteps.BuildForm(this, server, properties, servers,
                () => iwFileOpenForm.CreateInstance(server.RestHostUrl, server.Token, servers),
                () => SetOpenFormProperties(properties));
        }
    }

    public partial class WSaveFormBuilder
    {
        /// <summary>
        /// The save form for the server, in local mode when the server is not connected.
        /// </summary>
        public override IfiwForm CreateForm(IWWeldaVoServer server, IWBaseFormProperties properties, out IWFormServerList serverList)
        {
            var servers = serverList = WFormBuilderSteps.CreateServerList(server, properties);
            return WFormBuilderSteps.BuildForm(this, server, properties, servers,
                () => iwFileSaveForm.CreateInstance(server.RestHostUrl, server.Token, servers),
                () => SetSaveFormProperties(server, properties));
        }
    }

    public partial class WBrowseFormBuilder
    {
        /// <summary>
        /// The browse form for the server, in local mode when the server is not connected.
        /// </summary>
        public override IfiwForm CreateForm(IWWeldaVoServer server, IWBaseFormProperties properties, out IWFormServerList serverList)
        {
            var servers = serverList = WFormBuilderSteps.CreateServerList(server, properties);
            return WFormBuilderSteps.BuildForm(this, server, properties, servers,
                () => iwBrowseForm.CreateInstance(server.RestHostUrl, server.Token, servers),
                () => SetBrowseFormProperties(properties));
        }
    }

    public partial class WVersionFormBuilder
    {
        /// <summary>
        /// The new-version form for the server; a new version goes to the document's own server,
        /// so the list holds only that one.
        /// </summary>
        public override IfiwForm CreateForm(IWWeldaVoServer server, IWBaseFormProperties properties, out IWFormServerList serverList)
        {
            var formServer = WFormBuilderSteps.CreateFormServer(server);
            var servers = new WFormServerList { current_server = server.Display_name };
            servers.Add(server.Display_name, formServer);
            serverList = servers;
            return WFormBuilderSteps.BuildForm(this, server, properties, servers,
                () => iwNewVersionForm.CreateInstanceWithServer(server.RestHostUrl, server.Token, formServer),
                () => SetVersionFormProperties(server, properties));
        }
    }
}
