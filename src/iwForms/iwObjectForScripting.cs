/*
 * A COM-visible object through which the page writes its result into OutputParameters. Each string
 * write is parsed and turned into at most one event. Unauthorized, loading-complete and
 * reset-complete messages raise their own events. Cancel, select-document or numeric actions, or a
 * new_version message, raise CloseRequestHandler through Close. Otherwise a switch_server message
 * raises OnSwitchServer.
 */
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static weldaVo.Work.Tools.WPlugInHost;

namespace iwForms
{
	[ComVisible(true)]
	[Guid("53087D11-7235-4E38-BB5F-66290345D20E")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("iwForms.iwObjectForScripting")]
	public class iwObjectForScripting : IObjectForScripting
	{
		private string _inputParameters = string.Empty;
		/// <summary>
		/// Until the page writes a result, and again after Reset, readers see a cancel action.
		/// </summary>
		private object _returnParameters = "{ \"action\":\"cancel\" }";

		public delegate void CloseRequest(object source, EventArgs e);
		public event CloseRequest CloseRequestHandler;

		public delegate void UnauthorizedHandler(object sender, EventArgs e);
		public event UnauthorizedHandler OnUnauthorized;

		public delegate void SwitchServerHandler(object source, EventArgs e);
		public event SwitchServerHandler OnSwitchServer;

		public delegate void DialogLoadingCompleteHandler(object source, EventArgs e);
		public event DialogLoadingCompleteHandler OnDialogLoadingComplete;

		public delegate void DialogResetCompleteHandler(object source, EventArgs e);
		public event DialogResetCompleteHandler OnDialogResetComplete;

		public ILogger Logger()
		{
			return new iwJSLogger();
		}

		public string InputParameters
		{
			get
			{
				return _inputParameters;
			}
			set
			{
				_inputParameters = value;
			}
		}

		public object OutputParameters
		{
			get
			{
				return _returnParameters;
			}
			set
			{
				// Null and non-string values are stored but raise no event.
				if(( _returnParameters = value ) == null)
				return;
 			string strOutputParams = _returnParameters as string;
			if(string.IsNullOrEmpty(strOutputParams))
				return;
			// Checks run in order and the first match returns, so a message matching several
			// checks raises only the first event.
			if (jsonContains(strOutputParams, "message", "unauthorized") || jsonContains(strOutputParams, "type", "unauthorized"))
				{
					OnUnauthorized?.Invoke(this, new EventArgs());
					return;
				}
			if (jsonContains(strOutputParams, "message", "dialog_loading_complete") || jsonContains(strOutputParams, "type", "dialog_loading_complete"))
			{
				OnDialogLoadingComplete?.Invoke(this, new EventArgs());
				return;
			}
			if (jsonContains(strOutputParams, "message", "dialog_reset_complete") || jsonContains(strOutputParams, "type", "dialog_reset_complete"))
			{
				OnDialogResetComplete?.Invoke(this, new EventArgs());
				return;
			}
			bool bTrigger = false;
			iwBrowseOutputParameters browseOutputParameters = new iwBrowseOutputParameters(strOutputParams, false);
			if (!string.IsNullOrEmpty(browseOutputParameters.action))
			{
				// Action names are compared case-sensitively here, unlike in the form's
				// GetActionAsIndex.
				if (browseOutputParameters.action == "cancel" ||
					browseOutputParameters.action == "new_version_select_document" ||
					FileUtil.IsNumeric(browseOutputParameters.action))
					bTrigger = true;
			}
			else if (jsonContains(strOutputParams, "message", "new_version"))
			{
				bTrigger = true;
			}

			if (bTrigger)
			{
				Close();
				return;
			}

			// Reached only when no close trigger matched.
			if (strOutputParams.Contains("\"message\":\"switch_server\"") || jsonContains(strOutputParams, "message", "switch_server"))
			{
				OnSwitchServer?.Invoke(this, new EventArgs());
				return;
			}
		}
	}

	public void Reset()
		{
			_returnParameters = "{ \"action\":\"cancel\" }";
		}

		/// <summary>
		/// True only when the property's text equals the value exactly, e.g.
		/// {"type":"unauthorized"} for ("type", "unauthorized"). Invalid JSON is logged as a
		/// warning and gives false.
		/// </summary>
		private bool jsonContains(string json, string target_property, string value)
		{
			bool value_bool = false;

			try
			{
				JToken token = JObject.Parse(json)[target_property];
				if (token != null)
					value_bool = value == token.ToString();
			}
			catch (Exception e)
			{
				Log.PublishException(ExceptionType.Warn, e, e.Message);
			}
			return value_bool;
		}

        public void Close()
		{
			Log.TraceEnter();

			CloseRequested();

			Log.TraceExit();
		}

		/// <summary>
		/// Raises CloseRequestHandler only when it has subscribers.
		/// </summary>
		protected virtual void CloseRequested()
		{
			Log.TraceEnter();

            if (CloseRequestHandler != null)
            {
                CloseRequestHandler(this, new EventArgs());
            }

			Log.TraceExit();
		}
	}
}
