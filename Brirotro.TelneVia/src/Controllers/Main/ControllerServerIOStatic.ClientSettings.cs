using System;
using System.Collections.Generic;
using System.Linq;
using Brirotro.TelneVia.Models.Main.DataObjects;

namespace Brirotro.TelneVia.Controllers.Main
{
    partial class ControllerServerIOStatic
    {
        /// <summary>
        /// Returns the client settings of the server for the client's account.
        /// </summary>
        public static IDictionary<string, ServerOptionValue> GetClientSettingsFromServer(Cryptshare.API.Client client)
        {
            lock (s_getClientSettingsLock)
            {
                var result = new Dictionary<string, ServerOptionValue>();

                try
                {
                    log.Trace("Start to get client settings from server ...");
                    if (client == null)
                        throw new ArgumentNullException("client");

                    result = client.RequestClientSettings().ToDictionary(setting => setting.Key, setting => new ServerOptionValue
                    {
                        Value = setting.Value.Value,
                        Restriction = setting.Value.Restriction,
                        Type = setting.Value.Type
                    });
                    log.Trace("Finished to get client settings from server.");
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Failed to get client settings from server!");
                }

                return result;
            }
        }
    }
}
