/*
 * Holds the values serialized as the new-version page's input, taking each from the query
 * parameters when present and keeping the field default otherwise.
 */
using weldaVo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace iwForms
{
	public class iwNewVersionInputParameters : baseInputParameters
	{
		public string action = "newVersion";
		public string id = string.Empty;
		public string typefilters = string.Empty;
		public string dfindex = string.Empty;
		public object profile = string.Empty;
		private string _local = "false";

		public string local
		{
			get { return _local; }
			set { _local = value; }
		}

		public string locale = "en-US";
		public string userId = string.Empty;
		public string customerId = string.Empty;

		public iwNewVersionInputParameters(NameValueCollection queryParameters, string startingProfile)
		{
			Log.TraceEnter();

			action = !string.IsNullOrEmpty(queryParameters.Get("action")) ?
				queryParameters.Get("action") : action;

			id = !string.IsNullOrEmpty(queryParameters.Get("id")) ?
				queryParameters.Get("id") : id;

			typefilters = !string.IsNullOrEmpty(queryParameters.Get("typefilters")) ?
				queryParameters.Get("typefilters") : typefilters;

			// Unlike the other fields, an empty dfindex from the query is kept; only a missing key
			// keeps the default.
			dfindex = queryParameters.Get("dfindex") ?? dfindex;

			_local = !string.IsNullOrEmpty(queryParameters.Get("local")) ?
				queryParameters.Get("local").ToLowerInvariant() : _local;

			// A non-empty profile must be a JSON object or JObject.Parse throws. An empty profile
			// gives null, not the empty-string default.
			profile = !string.IsNullOrEmpty(startingProfile) ?
				JObject.Parse(startingProfile) : null;

			// A missing locale falls back to Options.Locale, not to "en-US".
			locale = queryParameters.Get("locale") ?? Options.Locale;

			userId = !string.IsNullOrEmpty(queryParameters.Get("userId")) ?
				queryParameters.Get("userId") : userId;
			customerId = !string.IsNullOrEmpty(queryParameters.Get("customerId")) ?
				queryParameters.Get("customerId") : customerId;

			Log.TraceExit();
		}
	}
}
