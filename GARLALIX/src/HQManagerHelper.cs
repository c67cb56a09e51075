/*
 * Wraps calls to an HQ web API in static async methods that share one HttpClient, which carries a
 * base address, a JSON Accept header and an Authorization header. Each request method builds a
 * small model from the bottom of the file and serializes it. It posts the result to an api/HQ
 * route, logs the exchange through App.Logger, and handles a non-success status or exception in
 * its own catch blocks, where it can show an error dialog on the UI thread. Store enrollment and
 * admin login return the deserialized reply or null, and the settings check and settings upload
 * return a bool. The settings check also writes the returned file URL and group name into
 * Repository.Instance.Configuration.
 */
using FluentDateTime;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BRADEVAN;

namespace GARLALIX
{
    public class HQManagerHelper
    {
		// Variables
		private static HttpClient client = new HttpClient();  // must remian static!
		/// <summary>
		/// The error caption contains VELTADOR_PORTAL_MSG_CAPTION as a substring, so the Contains
		/// match in CloseAutoMessages also picks up windows titled with this caption.
		/// </summary>
		public const string VELTADOR_PORTAL_ERR_MSG_CAPTION = "Prep n Temp® VELTADOR Portal Error";
		private const string VELTADOR_PORTAL_MSG_CAPTION = "Prep n Temp® VELTADOR Portal";

		/// <summary>
		/// Runs once, before the first use of the class, so every request method sees a client that
		/// already has its base address and headers.
		/// </summary>
		static HQManagerHelper()
		{
			client.BaseAddress = new Uri("https://hq.portal.example");
			client.DefaultRequestHeaders.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			client.DefaultRequestHeaders.Add("Authorization", "Bearer <API_TOKEN>");
		}

		/// <summary>
		/// Disposes the shared client and builds a replacement with the same base address and
		/// headers; later calls pick up the new instance because every method reads the static
		/// field when it sends.
		/// </summary>
		public static void RefreshHeaders()
		{
			client.Dispose();
			client = new HttpClient();
			client.BaseAddress = new Uri("https://hq.portal.example");
			client.DefaultRequestHeaders.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			client.DefaultRequestHeaders.Add("Authorization", "Bearer <API_TOKEN>");
		}

		/// <summary>
		/// Enrolls a store by posting the app key, store number and this machine's MAC address to
		/// api/HQ. Returns the deserialized StoreResp on a success status and null on any failure;
		/// isAutomated only suppresses the error dialogs, and logging happens either way.
		/// </summary>
		public static async Task<StoreResp> EnableHQMStore(string appKey, string storeNum, bool isAutomated = false)
		{
			// Build target reference object
			string json = "", resp = "";
			StoreResp respObj = null;
			JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() }; //For controller methods that accept an object, need to set the ContractResolver to CamelCasePropertyNamesContractResolver so the names get mapped correctly.
			string macAddr = Repository.Instance.Configuration.MacAddr;
			// A null MAC address in the configuration is sent as an empty string rather than
			// omitted.
			StoreId store = new StoreId { AppKey = appKey, StoreNumber = storeNum, Macaddress = macAddr ?? "" };

			try
			{
				// Send and handle response
				json = JsonConvert.SerializeObject(store);
				App.Logger.Trace("Sending JSON: " + json);   // be sure to C&P to Support
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/HQ"))
				{
					request.Content = new StringContent(json, Encoding.UTF8, "application/json");
					using (HttpResponseMessage response = await client.SendAsync(request))
					{
						if (response.IsSuccessStatusCode)
						{
							resp = await response.Content.ReadAsStringAsync();
							respObj = JsonConvert.DeserializeObject<StoreResp>(resp);
							// This early return is the only path that yields a non-null result,
							// unless the body itself deserializes to null.
							return respObj;
						}
						else
						{
							App.Logger.Trace("Error sending data to api/HQ. Reponse = " + response.ToString());
							App.Logger.Trace("Failed request JSON: " + json);

							if (!isAutomated)
							{
								// Dispatcher.Invoke runs the dialog call on the UI thread and
								// blocks this continuation until it returns, so the method can be
								// awaited from a background thread.
								Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(
								() => MyMessageBox.Show("An error occurred contacting the server: " + response.ReasonPhrase + ". Please contact VELTADOR Tech Support for assistance.",
								"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
							}
						}
					}
				}
			}
			catch(JsonException jex)
			{
				// resp still holds the raw body here because it is assigned before
				// deserialization, so the log shows exactly what failed to parse.
				App.Logger.Trace($"{App.CurrentVersionNum} – Error deserializing JSON {resp}: {jex}");
				if (!isAutomated)
				{
					Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(
					() => MyMessageBox.Show("An error occurred communicating with the server: Invalid server response. Please contact VELTADOR Tech Support for assistance.",
					"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
				}
			}
			catch (Exception ex)
			{
				App.Logger.Trace($"{App.CurrentVersionNum} – Unexpected error enabling HQ for store {appKey}/{storeNum}/{macAddr}: {ex}");

				if (!isAutomated)
				{
					Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(
					() => MyMessageBox.Show("An error occurred attempting to contact the server. The server may be unavailable. Please try again later or contact VELTADOR Tech Support for assistance.",
					"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
				}
			}

			return respObj;
		}

		// Called during automatic update check
		public static async Task<bool> NewSettingsAvailable(bool onDemand)
		{
			bool newVersionFound = false, errorOccurred = false;
			string json = "", resp = "";
			StoreGrpDto respObj = null;
			// A GroupId that does not parse as an int is sent as 0; for example "12" becomes 12,
			// while null or "abc" become 0.
			StoreGrpId storeGrp = new StoreGrpId { StoreGroupID = Int32.TryParse(Repository.Instance.Configuration.GroupId, out var groupId) ? groupId : 0,
													Macaddress = Repository.Instance.Configuration.MacAddr ?? "" };

			try
			{
				// Send and handle response
				json = JsonConvert.SerializeObject(storeGrp);
				App.Logger.Trace("Sending JSON: " + json);   // be sure to C&P to Support
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/HQ/StoreGroup"))
				{
					request.Content = new StringContent(json, Encoding.UTF8, "application/json");
					using (HttpResponseMessage response = await client.SendAsync(request))
					{
						if (response.IsSuccessStatusCode)
						{
							resp = await response.Content.ReadAsStringAsync();
							respObj = JsonConvert.DeserializeObject<StoreGrpDto>(resp);

							// Compare new and local file dates
							if (!String.IsNullOrEmpty(respObj.settingsFile) && respObj.lastUpdated.ToLocalTime() > Repository.Instance.Configuration.LastHqUpdate)
							{
								newVersionFound = true;
							}
							else
							{
								App.Logger.Trace($"{App.CurrentVersionNum}  – Group settings ({ respObj.lastUpdated.ToLocalTime()}) older than last update: {Repository.Instance.Configuration.LastHqUpdate}. {(onDemand ? "(onDemand)" : null)}");
							}

							// Update file URL in local config
							if (respObj.settingsFile != Repository.Instance.Configuration.SettingsUrl)
							{
								Repository.Instance.Configuration.SettingsUrl = respObj.settingsFile;
								Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);
							}

							// Capture group name
							Repository.Instance.Configuration.GroupName = respObj.title;
						}
						else
						{
							App.Logger.Trace("Error sending data to api/HQ/StoreGroup. Reponse = " + response.ToString());
							App.Logger.Trace("Failed request JSON: " + json);
							errorOccurred = true;
							Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => MyMessageBox.Show("An error occurred while checking for new settings: " + response.ReasonPhrase + ". Click the Help button to try updating again later or contact VELTADOR Tech Support for assistance.",
								"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
						}
					}
				}
			}
			catch (JsonException jex) 
			{
				App.Logger.Trace($"{App.CurrentVersionNum} – Error deserializing JSON {resp}: {jex}");
				errorOccurred = true;
				Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => MyMessageBox.Show("An error occurred while checking for new settings: Invalid server response. Click the Help button to try updating again later or contact VELTADOR Tech Support for assistance.",
				"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
			}
			catch (Exception ex)
			{
				App.Logger.Trace($"{App.CurrentVersionNum} – Error verifying settings update for group {Repository.Instance.Configuration.GroupId}: {ex}");
				errorOccurred = true;
				Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => MyMessageBox.Show("An error occurred while checking for new settings: Unable to contact server. Click the Help button to try updating again later or contact VELTADOR Tech Support for assistance.",
				"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
			}

			// Inform if there is no update
			if (!newVersionFound && !errorOccurred)
			{
				Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(
				() => MyMessageBox.Show("Your Prep n Temp® software and settings are up-to-date.", "Prep n Temp® – Auto Update",
				MessageBoxButton.OK, MessageBoxImage.None)));
			}

			return newVersionFound;
		}


		/// <summary>
		/// Logs in an HQ admin by posting the email and password to api/HQ/Adminpass and returns
		/// the store groups the server lists. Returns null at once when either field is null or
		/// empty, and null after any failure; showError controls the dialogs only.
		/// </summary>
		public static async Task<List<StoreGroup>> GetAdminGroups(string email, string pwd, bool showError = false)
		{
			// Early bail-out if required fields are blank
			if (String.IsNullOrEmpty(email) || String.IsNullOrEmpty(pwd)) { return null; }

			// Build target reference object
			string json = "", resp = "";
			List<StoreGroup> groups = null;
			AdminId adminId = new AdminId { Email = email, Password = pwd };
			
			try
			{
				// Send and handle response
				json = JsonConvert.SerializeObject(adminId);
				// Only the email is logged here; the serialized JSON holds the password and is not
				// written to the log.
				App.Logger.Trace("Sending JSON for " + email);
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/HQ/Adminpass"))
				{
					request.Content = new StringContent(json, Encoding.UTF8, "application/json");
					using (HttpResponseMessage response = await client.SendAsync(request))
					{
						if (response.IsSuccessStatusCode)
						{
							resp = await response.Content.ReadAsStringAsync();
							groups = JsonConvert.DeserializeObject<List<StoreGroup>>(resp);
						}
						else
						{
							App.Logger.Trace($"{App.CurrentVersionNum} – HQ Admin login error for {email}. Reponse = {response}");
							if (showError)
							{
								Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => MyMessageBox.Show("An error occurred attempting to log in: " + response.ReasonPhrase + ". Please contact VELTADOR Tech Support for assistance.",
									"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
							}
						}
					}
				}
			}
			catch (JsonException jex)
			{
				App.Logger.Trace($"{App.CurrentVersionNum} – Error deserializing JSON {resp}: {jex}");
				if (showError)
				{
					Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => MyMessageBox.Show("An error occurred attempting to log in: Invalid server response. Please contact VELTADOR Tech Support for assistance.",
					"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
				}
			}
			catch (Exception ex)
			{
				App.Logger.Trace($"{App.CurrentVersionNum} – Unexpected error enabling HQ for admin {email}: {ex}");

				if (showError)
				{
					Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => MyMessageBox.Show("An error occurred while fetching store groups: Unable to contact server. Please try again later or contact VELTADOR Tech Support for assistance.",
					"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
				}
			}

			return groups;
		}

		/// <summary>
		/// Uploads a settings file as multipart form data to api/HQ/UpdateFile and returns true on
		/// a success status. When no filename is given, one is generated by BuildFileName before
		/// the try block, so an exception from it reaches the caller instead of the catch here.
		/// </summary>
		public static async Task<bool> SendNewSettings(int groupId, int accountId, string settingsFilePath, string filename)
		{
			bool status = false;
			if (String.IsNullOrEmpty(filename)) { filename = BuildFileName(); }

			try
			{
				// Send and handle response
				App.Logger.Trace($"{App.CurrentVersionNum}  – Preparing to deploy settings for group {groupId} of account {accountId}...");

				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/HQ/UpdateFile"))
				{
					// Assemble payload
					MultipartFormDataContent requestContent = new MultipartFormDataContent
					{
						{new StringContent(accountId.ToString()), "AccountID"},
						{new StreamContent(File.OpenRead(settingsFilePath)), "FileBytes", filename},
						{new StringContent(groupId.ToString()), "StoreGroupID"},
						{new StringContent(Repository.Instance.Configuration.IconBytes1), "Email"}  // By convention, the email address is written to the IconBytes1 config field
					}; 

					request.Content = requestContent;
					using (HttpResponseMessage response = await client.SendAsync(request))
					{
						if (response.IsSuccessStatusCode)
						{
							// The response body is read synchronously here, only to include it in
							// the log.
							App.Logger.Trace($"{App.CurrentVersionNum}  – Successfully sent settings for group {groupId} of account {accountId}. StatusCode: {response.StatusCode}, Content: {response.Content.ReadAsStringAsync().Result}");
							status = true;
						}
						else
						{
							App.Logger.Trace("Error sending settings file to api/HQ/UpdateFile. Reponse = " + response.ToString());
							Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => 
								MyMessageBox.Show("An error occurred while deploying settings: " + response.ReasonPhrase + ". Please contact VELTADOR Tech Support for assistance.",
								"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				App.Logger.Trace($"{App.CurrentVersionNum} – Error sending settings update for group {groupId} of account {accountId}: {ex}");
				Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => MyMessageBox.Show("An error occurred while attempting to contact the server. The server may be unavailable. Click the Help button to try updating again later or contact VELTADOR Tech Support for assistance.",
				"Prep n Temp®", MessageBoxButton.OK, MessageBoxImage.Error)));
			}

			return status;
		}

		// Private helper methods
		private static string BuildFileName()
		{
			// File name convention is [HQMTitle]_[yymmdd_hhmmss].zip
			string title = Repository.Instance.Configuration.IconBytes1;  // The HQM Title is the part of the email address in the IconBytes1 config field before the '@'
			title = title.Substring(0, title.IndexOf('@'));
			// Uses local time in a 13-character stamp of six date digits, an underscore and six
			// 24-hour time digits, so a value whose part before '@' is "chef" yields "chef_"
			// followed by that stamp and ".zip".
			string createDt = DateTime.Now.ToString("yyMMdd_HHmmss");

			return $"{title}_{createDt}.zip";			
		}

		/// <summary>
		/// Returns its argument unchanged.
		/// </summary>
		public static string EncodeSpecialChars(string txtToEncode)
		{
			return txtToEncode;
		}

		/// <summary>
		/// Adds the character counts of the header text and the content text, not their encoded
		/// byte counts; the content is read synchronously and must not be null.
		/// </summary>
		public static long GetRequestSize(HttpRequestMessage requestMessage)
		{
			var headerString = requestMessage.Headers.ToString();
			var contentString = requestMessage.Content.ReadAsStringAsync().Result;
			return headerString.Length + contentString.Length;
		}

		/// <summary>
		/// Closes every open AutoMessageBox whose title matches. The general portal caption matches
		/// by substring, and any other title must match exactly.
		/// </summary>
		private static void CloseAutoMessages(string title)
		{
			// NOTE: The cast is necessary to extract the list; DO NOT REMOVE
			// NOTE: The .ToArray() seems redundant, but is necessary to create a static list to iterate through
			AutoMessageBox[] openMessages;
			if(title == VELTADOR_PORTAL_MSG_CAPTION)
			{
				// Need to separate down to unique error codes to allow reconnection attempts whil still showing a message
				openMessages = Application.Current.Windows.OfType<AutoMessageBox>().Where(w => w.Title.Contains(VELTADOR_PORTAL_MSG_CAPTION)).ToArray();
			}
			else
			{
				openMessages = Application.Current.Windows.OfType<AutoMessageBox>().Where(w => w.Title == title).ToArray();
			}

			for (int i = 0; i < openMessages.Length; i++)
			{
				openMessages[i].Close();
			}
		}
	}

	// VELTADOR_API Models
	public class StoreId
	{
		public string AppKey { get; set; }
		public string StoreNumber { get; set; }
		public string Macaddress { get; set; }
	}

	/// <summary>
	/// One group entry inside StoreResp.storeGroup; Json.NET matches property names without regard
	/// to case when deserializing, so these lowercase names still bind.
	/// </summary>
	public class StoreGrp
	{
		public string storeNumber { get; set; }
		public string storeGroupID { get; set; }
		public string title { get; set; }
		public string settingFile { get; set; }
		public DateTime lastUpdated { get; set; }
	}

	/// <summary>
	/// Reply from api/HQ; storeGroup stays null if the server omits it.
	/// </summary>
	public class StoreResp
	{
		public string status { get; set; }
		public string message { get; set; }
		public bool useAccessCode { get; set; }
		public string accessCode { get; set; }
		public List<StoreGrp> storeGroup { get; set; }
	}

	/// <summary>
	/// Request body for NewSettingsAvailable; StoreGroupID is 0 when the configured group ID did
	/// not parse.
	/// </summary>
	public class StoreGrpId
	{
		public int StoreGroupID { get; set; }
		public string Macaddress { get; set; }
	}

	/// <summary>
	/// Login body for GetAdminGroups; the password travels in plain JSON over the request.
	/// </summary>
	public class AdminId
	{
		public string Email { get; set; }
		public string Password { get; set; }
	}

	/// <summary>
	/// Reply from api/HQ/StoreGroup; NewSettingsAvailable reads only settingsFile, lastUpdated and
	/// title.
	/// </summary>
	public class StoreGrpDto
	{
		public int accountID { get; set; }
		public int storeGroupID { get; set; }
		public string title { get; set; }
		public string settingsFile { get; set; }
		/// <summary>
		/// Declared as short, so a count in the reply above 32767 makes Json.NET throw during
		/// deserialization.
		/// </summary>
		public short storeCount { get; set; }
		public DateTime lastUpdated { get; set; }

	}

	/// <summary>
	/// Has the same field names as the multipart upload in SendNewSettings, with the file carried
	/// as a string.
	/// </summary>
	public class GrpSettingsDto
	{
		public int AccountID { get; set; }
		public int StoreGroupID { get; set; }
		public string FileBytes { get; set; }
	}
}
