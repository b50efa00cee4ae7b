/*
 * Describes a start object by type, id and database. In local mode, folder and workspace ids are
 * read with an "offline!" prefix and URL encoding.
 */
using DotNetBrowser.Controls;
using DotNetBrowser.Logging;
using DotNetBrowser.WinForms;
using DotNetBrowser.WinFormsNoXWalk;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using weldaVo.iwObjects;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using static weldaVo.Work.Tools.WPlugInHost;

namespace iwForms
{
	public class iwStartObject
	{
		public string wstype;

		private string m_id;
		public string database;
		public bool isLocalMode;

		public string id
		{
			// Encoding happens on each read, so setting isLocalMode after construction still
			// changes the returned id.
			get { return UrlEncodeOffline(m_id); }
			set { m_id = value; }
		}

		public iwStartObject(string _wstype, string _id, string library)
		{
			this.wstype = _wstype;
			this.database = library;
			// isLocalMode is not set here and stays false until a caller sets it.
			this.id = _id;
		}
		private string UrlEncodeOffline(string value)
		{
			// Example: in local mode, type "folder" and id "a b" give "offline!a+b". Other types,
			// empty ids and non-local mode return the id unchanged.
			if (!isLocalMode || !isFolderOrWorkspace() || string.IsNullOrEmpty(value))
			{
				return value;
			}
			return "offline!" + WebUtility.UrlEncode(value);
		}

		private bool isFolderOrWorkspace()
		{
			return "folder" == wstype || "workspace" == wstype;
		}
	}
}
