// Stand-in for the Cryptshare .NET client (Cryptshare.API), written for this project.
// The HTTP channel to the server stand-in: POST <server>/service/client/<operation>, JSON in and out,
// errors come back as {"code":n,"message":"..."} with an HTTP error status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Cryptshare.API.Generic.Const;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Cryptshare.API.Communication
{
    internal sealed class ServerChannel
    {
        internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new SettableResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            NullValueHandling = NullValueHandling.Ignore,
        });

        private readonly string _serviceUrl;

        internal ServerChannel(string serviceUrl)
        {
            _serviceUrl = serviceUrl.TrimEnd('/');
        }

        /// <summary>Sends one operation; <paramref name="headers"/> carries the identity, the answer's headers come back in it.</summary>
        internal byte[] Send(string operation, string query, byte[] body, string contentType, IDictionary<string, string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(_serviceUrl + "/" + operation + (string.IsNullOrEmpty(query) ? "" : "?" + query));
            request.Method = "POST";
            request.ContentType = contentType;
            request.Timeout = 100000;
            foreach (var header in headers)
                if (header.Value != null) request.Headers[header.Key] = header.Value;
            try
            {
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var token = response.Headers[Wire.TokenHeader];
                    if (!string.IsNullOrEmpty(token)) headers[Wire.TokenHeader] = token;
                    return ReadAll(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                string text;
                using (errorResponse) text = Encoding.UTF8.GetString(ReadAll(errorResponse));
                int code = (int)errorResponse.StatusCode;
                string message = text;
                try
                {
                    var error = JObject.Parse(text);
                    code = (int)error["code"];
                    message = (string)error["message"];
                }
                catch (Exception) { }
                throw new CryptshareServerException(code, message, ex);
            }
            catch (WebException ex)
            {
                throw new ClientException(Wire.NoConnection, "The Cryptshare server could not be reached: " + ex.Message, ex);
            }
        }

        internal JToken Call(string operation, object payload, IDictionary<string, string> headers)
        {
            var body = Encoding.UTF8.GetBytes(payload == null ? "{}" : JsonConvert.SerializeObject(payload));
            var answer = Send(operation, null, body, "application/json; charset=utf-8", headers);
            return answer.Length == 0 ? JValue.CreateNull() : JToken.Parse(Encoding.UTF8.GetString(answer));
        }

        private static byte[] ReadAll(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>Lets the deserializer fill properties whose setter is not public.</summary>
        private sealed class SettableResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo info && info.GetSetMethod(true) != null)
                    property.Writable = true;
                return property;
            }
        }
    }
}
