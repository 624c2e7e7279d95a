/*
 * Decides whether a promotional popup may be shown and loads its data from a JSON web endpoint.
 * LoadPopup reads the response, parses it with ParseSettings and builds a ComercialPopup only when
 * the server marks it shown and ContainsPair finds no stored pair already marked shown for that
 * device_activation ID. SavePair appends such a pair to the user settings and saves them, so later
 * ContainsPair calls for that ID return false. CanShowPopup and SetConnectedFlag share a per-user
 * registry value, and both the registry write and the settings save run on thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Net.Json;
using System.Reflection;
using System.Text;
using System.Threading;
using Common;
using iBetterChargeWin.Model.Data;
using iBetterChargeWin.Properties;
using iBetterChargeWin.UI;
using CommercialPair = iBetterChargeWin.Model.Data.CommercialPair;

namespace iBetterChargeWin.Model
{
    public static class PreloadingHelper
    {
        /// <summary>
        /// Endpoint read by LoadPopup; PrepareNetworkCall builds the request URL from it.
        /// </summary>
        public const string BaseUri = "http://notifications.example/api/istick-notification/";

        #region Methods (7) 

        #region Internal Methods (6) 

        // Internal Methods (6) 

        internal static bool CanShowPopup()
        {
            // Stays false unless the registry value reads as true, so a missing key or any
            // exception gives a true result.
            bool wasErr = false;
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\dratedex\\Istick", false))
                {
                    // On a missing key the flag write is only queued, so this call still returns
                    // true; once that write succeeds, later calls read the stored value and return
                    // false.
                    if (key == null)
                        QueueRegistryUpdate();
                    else
                    {
                        // SetConnectedFlag stores the bool as the string "True", which
                        // Convert.ToBoolean parses back to true, making the method return false.
                        wasErr = Convert.ToBoolean(Convert.ToString(key.GetValue("HasDsConnected",null,Microsoft.Win32.RegistryValueOptions.None)));
                    }
                }
            }catch(Exception ex)
            {
                Logger.Log(new ExceptionProperties("Cannot get value of HasDsConnected from registry", ex.Message, ex.ToString()));
            }

                return !wasErr;
        }

        internal static void QueueRegistryUpdate()
        {
            // SetConnectedFlag matches the WaitCallback signature, so it runs on a pool thread and
            // this method returns before the registry is written.
            WaitCallback waitCallback = SetConnectedFlag;

            bool wasQueued = ThreadPool.QueueUserWorkItem(waitCallback);
        }

        internal static bool ContainsPair(uint pairId)
        {
            // Only a stored pair with Shown true gives false; no pair with this ID, Shown false,
            // or an exception while reading settings all give true.
            bool wasErr = false;
            try
            {
                List<CommercialPair> serializableCommercialPairs =
                    Settings.Default.UserSettings.CommercialPairs;

                // Find returns the first match, so if several entries share an ID only the
                // earliest one decides.
                CommercialPair commercialPair = serializableCommercialPairs.Find(_commercialPair => _commercialPair.ID == pairId);

                if (commercialPair != null)
                    wasErr= commercialPair.Shown;
            }
            catch (Exception ex)
            {
                Logger.Log(new ExceptionProperties("Report app device association exception", ex.Message, ex.ToString()));
            }

            return !wasErr;
        }

        internal static void SavePair(uint pairId)
        {
            // The list change and save run on a pool thread, so this returns before the pair is
            // stored and a ContainsPair call right after may still return true.
            bool wasQueued = ThreadPool.QueueUserWorkItem(stateInfo =>
                {
                    try
                    {
                        List<CommercialPair> serializableCommercialPairs =
                            Settings.Default.UserSettings.CommercialPairs;

                        CommercialPair commercialPair = new CommercialPair();

                        commercialPair.ID = pairId;
                        commercialPair.Shown = true;

                        // No check for an existing entry with the same ID is made, so repeated
                        // calls append further pairs.
                        serializableCommercialPairs.Add(commercialPair);

                        Settings.Default.UserSettings.SaveCommand.Execute(null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new ExceptionProperties("Cannot serialize CommercialPair", ex.Message, ex.ToString()));
                    }
                });
        }

        internal static ComercialPopup LoadPopup()
        {
            ComercialPopup resultComercialPopup =null;

            var networkCall = new NetworkCall() {Timeout = TimeSpan.FromSeconds(30d)};

            var prepareNetworkCallResult = networkCall.PrepareNetworkCall(BaseUri);

            try
            {
                using (var streamReader = HttpUtil.In(prepareNetworkCallResult.EncodedFullUrl))
                {
                    var jsonStringResult = streamReader.ReadToEnd();

                    // The response body is plain JSON rather than base64, hence fromBase false.
                    var _dic = ParseSettings(jsonStringResult, false);

                    if (_dic.ContainsKey("error"))
                    {
                        // An error reply is logged unless its value is exactly
                        // "error_description"; either way no popup is built and null is returned.
                        if (!_dic["error"].Equals("error_description"))
                            Logger.Log("Preloading.error");
                    }
                    else
                    {
                        // A missing key or non-numeric value throws here; the catch below logs it
                        // and the method returns null.
                        uint device_activation = Convert.ToUInt32(_dic["device_activation"]);
                        uint shown = Convert.ToUInt32(_dic["shown"]);
                        string imageURL = _dic["img"];
                        string tz = _dic["tz"];
                        string link = _dic["link"];

                        // Both conditions must hold: shown 1 from the server and no saved pair for
                        // this ID with Shown true; e.g. shown 1 plus a saved pair
                        // {ID=device_activation, Shown=true} yields null.
                        if (shown == 1 && ContainsPair(device_activation))
                        {
                            resultComercialPopup = new ComercialPopup(tz, imageURL, link, device_activation, shown);

                            if (AnalyticsService.Current.IsEnabled)
                            {
                                bool wasTracked = AnalyticsService.Current.Tracker.TrackEvent(
                                    new AnalyticsEvent("Preloading", "CommercialPopup", "Loaded",
                                                       String.Format("{0} {1}", device_activation, link),
                                                       Assembly.GetExecutingAssembly().GetName().Version.ToString(), 0u));

                                // Flush sends queued events now; a false result is only logged and
                                // the popup is still returned.
                                bool wasSent = AnalyticsService.Current.Tracker.Flush();

                                if (!wasSent)
                                    Logger.Log("Cannot send commercial popup analytics");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures of the request, the parse or a field conversion all end here, leaving
                // the result null.
                Logger.Log(String.Format("Cannot do network call. Most likely preloader server unreachable: {0}", ex.Message));
            }

            return resultComercialPopup;
        }

        internal static Dictionary<string,string> ParseSettings(string json, bool fromBase = true)
        {
            Dictionary<string,string> resultDictionary = new Dictionary<string,string>();

            // With the default fromBase true the input is base64 text whose decoded bytes are
            // UTF-8 JSON; LoadPopup passes raw JSON and skips decoding.
            string json2 = fromBase
                               ? Encoding.UTF8.GetString(
                                   Convert.FromBase64String(json))
                               : json;

            var parser = new JsonTextParser();

            var testPar = parser.Parse(json2);

            // Only a top-level value that yields a list of members is read; any other shape
            // returns an empty dictionary.
            var testJsonArray = testPar.GetValue() as List<JsonObject>;

            if (testJsonArray != null)
            {
                foreach (JsonObject obj in testJsonArray)
                {
                    // Add throws on a repeated member name, so an object with a duplicate key
                    // fails the whole parse.
                    resultDictionary.Add(obj.Name,
                                         Convert.ToString(obj.GetValue()));
                }
            }
            return resultDictionary;
        }

        #endregion Internal Methods 
        #region Private Methods (1) 

        // Private Methods (1) 

        private static void SetConnectedFlag(object state)
        {
            #region  Try catch block  
            try
            {
                // Opened writable because the value is set below; CreateSubKey makes the key path
                // when it does not exist yet.
                var keyStand = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\dratedex\\Istick",true);

                if (keyStand == null)
                    keyStand = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\dratedex\\Istick");

                using (var key = keyStand)
                {
                    // A bool is not an int, so SetValue stores it as the string "True", which
                    // CanShowPopup reads back.
                    key.SetValue("HasDsConnected", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new ExceptionProperties("Cannot set value of HasDsConnected to true, reinstall required", ex.Message, ex.ToString()));            }
            #endregion  
        }

        #endregion Private Methods 

        #endregion Methods 
    }
}
