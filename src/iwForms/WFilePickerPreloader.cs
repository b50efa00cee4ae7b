/*
 * Builds the file-picker dialog address for a server and passes it, with the server's token, to
 * the inherited Load. CreateInstance is a replaceable factory that yields a preloader backed by a
 * file-picker browser factory. A null server throws before any address is built.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Text;

namespace iwForms
{
    public class WFilePickerPreloader : WBrowserPreloader
    {
        public static Func<IWBrowserPreloader> CreateInstance { get; set; } = new Func<IWBrowserPreloader>(() => { return new WFilePickerPreloader(new WPreloadedBrowserFactory(WPreloadedBrowserFactory.EPreloadedBrowserType.FilePicker)); });

        protected WFilePickerPreloader(WPreloadedBrowserFactory browserFactory) : base(browserFactory) { }

        public override void Load(IWWeldaVoServer server)
        {
            Log.TraceEnter();

            if (server == null) { throw new ArgumentNullException(nameof(server)); }

            // The address is the REST host, then the web prefix with its slashes trimmed, then the
            // dialog path and locale. For example, host H with prefix "/web/" gives
            // H/web/dialogs/file-picker/?locale=L. With no prefix, the address is
            // H/dialogs/file-picker/?locale=L.
            var url = new StringBuilder(server.RestHostUrl);
            var prefix = server.WebUrlPrefix?.Trim('/');
            if (!string.IsNullOrEmpty(prefix))
            {
                url.Append("/" + prefix);
            }
            url.Append("/dialogs/file-picker/");
            url.AppendFormat("?locale={0}", Locale.GetUserDefaultUILanguageName());
            var preloadUrl = url.ToString();

            Log.Debug($"picker preload url: {preloadUrl}");

            Load(preloadUrl, server.Token);

            Log.TraceExit();
        }
    }
}
