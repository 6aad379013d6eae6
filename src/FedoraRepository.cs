/*
 * Talks to a Fedora repository over HTTP. Open checks a base URL and Basic credentials with one
 * search and keeps them only when that search succeeds. Every later call goes through Call, which
 * refuses to run before Open, and Request, which sends the method, the Authorization header and an
 * optional body, and turns an error answer into a WebException carrying the server's text. The
 * public methods build paths under /objects and read the XML answers through CallXml and Child.
 * FindObjects follows session tokens through result pages, and GetModelList and GetCollectionList
 * build on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using AVIndexer.DL;

namespace AVIndexer
{
    /// <summary>
    /// A client of the REST API of a Fedora Commons 3 server, whose base URL is such as
    /// http://127.0.0.1:8380/fedora. The HTTP Basic credentials given to Open go with every call,
    /// so wrong ones are refused at once.
    /// </summary>
    public class FedoraRepository : IDigitalLibrary
    {
        public static string Label = "Fedora Commons";
        public const string ControlGroupXml = "X";
        public const string ControlGroupManaged = "M";
        public const string StateActive = "A";
        public const string ChecksumTypeDisable = "DISABLED";
        public const string ContentModel = "info:fedora/fedora-system:ContentModel-3.0";
        private const string ModelNamespace = "info:fedora/fedora-system:def/model#";
        private const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        /// <summary>
        /// Fedora's PID syntax (normalized form): namespace-id ":" object-id.
        /// </summary>
        private static Regex _pidSyntax = new Regex(@"^([A-Za-z0-9]|-|\.)+:(([A-Za-z0-9])|-|\.|~|_|(%[0-9A-F]{2}))+\z");
        /// <summary>
        /// Null until Open succeeds; Call checks it before every request.
        /// </summary>
        private string _baseUrl;
        /// <summary>
        /// The header value built once in Open and sent unchanged with every request.
        /// </summary>
        private string _authorization;

        /// <summary>
        /// A null PID is refused, as is one over 64 characters. "demo:1" passes, while "demo" fails
        /// because it has no colon.
        /// </summary>
        public static bool IsValidPID(string pid)
        {
            return pid != null && pid.Length <= 64 && _pidSyntax.IsMatch(pid);
        }

        /// <summary>
        /// Checks the credentials with a search; the repository stays unopened when they are
        /// refused or the server cannot be reached.
        /// </summary>
        public void Open(Uri url, string userName, string password)
        {
            // The trailing slash is trimmed so that paths starting with "/" join without doubling
            // it: ".../fedora/" becomes ".../fedora".
            string baseUrl = url.AbsoluteUri.TrimEnd('/');
            // User name and password are joined by a colon, encoded as UTF-8 and then as Base64,
            // as HTTP Basic requires.
            string authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            try
            {
                // Calls Request directly, because Call throws until _baseUrl is set.
                Request("GET", baseUrl + "/objects?terms=*&pid=true&maxResults=1&resultFormat=xml", authorization, null, null);
            }
            catch (WebException ex)
            {
                // Only a 401 answer becomes UnauthorizedAccessException; an unreachable server or
                // any other status is rethrown as it is.
                if (!IsStatus(ex, HttpStatusCode.Unauthorized))
                    throw;
                throw new UnauthorizedAccessException(String.Format("Nome utente o password non validi per {0}", baseUrl), ex);
            }
            // The fields are set only after the check, so a failed Open leaves a repository opened
            // before unchanged.
            _baseUrl = baseUrl;
            _authorization = authorization;
        }

        public DigitalObject Get(string pid)
        {
            // A null or empty PID returns null without any request.
            if (String.IsNullOrEmpty(pid))
                return null;
            XmlDocument profile;
            try
            {
                profile = CallXml("GET", "/objects/" + pid + "?format=xml");
            }
            catch (WebException ex)
            {
                // Only 404 means there is no such object; any other failure propagates.
                if (!IsStatus(ex, HttpStatusCode.NotFound))
                    throw;
                return null;
            }
            // The label is the first objLabel element anywhere in the profile, or null if there is
            // none.
            return new DigitalObject(_baseUrl + "/objects/" + pid, pid, Child(profile.DocumentElement, "objLabel"));
        }

        public void Delete(string pid)
        {
            Call("DELETE", "/objects/" + pid, null, null);
        }

        /// <summary>
        /// Ingests an empty object, to which the server gives a DC datastream; with an empty pid
        /// the server chooses one.
        /// </summary>
        public DigitalObject Create(string pid, string label)
        {
            // A null label is sent as empty and the label is escaped. With no PID the path uses
            // "new", so the server picks the PID.
            string path = "/objects/" + (String.IsNullOrEmpty(pid) ? "new" : pid) + "?label=" + Uri.EscapeDataString(label == null ? "" : label);
            // The answer body is the PID of the new object, trimmed of surrounding whitespace.
            string newPid = Encoding.UTF8.GetString(Call("POST", path, null, null)).Trim();
            return new DigitalObject(_baseUrl + "/objects/" + newPid, newPid, label);
        }

        /// <summary>
        /// The objects whose RELS-EXT has hasModel fedora-system:ContentModel-3.0: one search, then
        /// one request for each object.
        /// </summary>
        public List<IAVModel> GetModelList()
        {
            List<IAVModel> list = new List<IAVModel>();
            // "pid~*" matches every PID, so this costs one RELS-EXT fetch per object in the
            // repository.
            foreach (DigitalObject o in FindObjects("pid~*"))
            {
                XmlDocument rels = new XmlDocument();
                try
                {
                    rels.LoadXml(GetDataStreamContent(o.Id, "RELS-EXT"));
                }
                catch (WebException ex)
                {
                    // Objects without RELS-EXT (404) are skipped; any other error aborts the whole
                    // list.
                    if (!IsStatus(ex, HttpStatusCode.NotFound))
                        throw;
                    continue;
                }
                foreach (XmlElement hasModel in rels.GetElementsByTagName("hasModel", ModelNamespace))
                {
                    // The break adds an object once even if it names the content model more than
                    // once.
                    if (hasModel.GetAttribute("resource", RdfNamespace) == ContentModel)
                    {
                        list.Add(new AVModel(o.Id, o.Label));
                        break;
                    }
                }
            }
            return list;
        }

        public List<DigitalObject> GetCollectionList()
        {
            return FindObjects("type=collection");
        }

        /// <summary>
        /// findObjects, following the session token through the pages of results.
        /// </summary>
        private List<DigitalObject> FindObjects(string query)
        {
            List<DigitalObject> list = new List<DigitalObject>();
            string token = null;
            do
            {
                string path = "/objects?query=" + Uri.EscapeDataString(query) + "&pid=true&label=true&resultFormat=xml&maxResults=100";
                if (token != null)
                    path += "&sessionToken=" + Uri.EscapeDataString(token);
                // Each page holds at most 100 objects; with 250 objects and full pages this takes
                // three requests.
                XmlDocument result = CallXml("GET", path);
                foreach (XmlElement fields in result.GetElementsByTagName("objectFields", "*"))
                {
                    string pid = Child(fields, "pid");
                    list.Add(new DigitalObject(_baseUrl + "/objects/" + pid, pid, Child(fields, "label")));
                }
                // A missing or empty token ends the loop, since Child returns null when no token
                // element exists.
                token = Child(result.DocumentElement, "token");
            } while (!String.IsNullOrEmpty(token));
            return list;
        }

        public string GetDataStreamContent(string pid, string dsId)
        {
            // The content is decoded as UTF-8 whatever the datastream's MIME type is.
            return Encoding.UTF8.GetString(Call("GET", "/objects/" + pid + "/datastreams/" + dsId + "/content", null, null));
        }

        /// <summary>
        /// Replaces the content, sent as text/xml: the datastreams this program rewrites are XML.
        /// </summary>
        public void modifyDatastream(string pid, string dsId, byte[] content)
        {
            Call("PUT", "/objects/" + pid + "/datastreams/" + dsId, content, "text/xml");
        }

        /// <summary>
        /// The arguments are those of Fedora's addDatastream; null ones are left out. The content,
        /// when given, is the body; a redirected or external datastream has a dsLocation instead.
        /// </summary>
        public void addDatastream(string pid, string dsId, string controlGroup, string dsLocation, string[] altIDs,
            string dsLabel, bool versionable, string dsState, string formatURI, string checksumType,
            string checksum, string mimeType, string logMessage, byte[] content)
        {
            // versionable is always sent; the other parameters come from the two arrays below.
            StringBuilder path = new StringBuilder("/objects/" + pid + "/datastreams/" + dsId + "?versionable=" + (versionable ? "true" : "false"));
            string[] names = { "controlGroup", "dsLocation", "altIDs", "dsLabel", "dsState", "formatURI", "checksumType", "checksum", "mimeType", "logMessage" };
            // names and values must stay in the same order, one entry each. altIDs are joined with
            // spaces.
            string[] values = { controlGroup, dsLocation, altIDs == null ? null : String.Join(" ", altIDs), dsLabel, dsState, formatURI, checksumType, checksum, mimeType, logMessage };
            for (int i = 0; i < names.Length; i++)
            {
                if (values[i] != null)
                    path.Append("&" + names[i] + "=" + Uri.EscapeDataString(values[i]));
            }
            // The MIME type is also the request's content type; when it is null, Request sends
            // application/octet-stream.
            Call("POST", path.ToString(), content, mimeType);
        }

        private XmlDocument CallXml(string method, string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(new MemoryStream(Call(method, path, null, null)));
            return document;
        }

        private byte[] Call(string method, string path, byte[] content, string contentType)
        {
            // Every call made before a successful Open ends here.
            if (_baseUrl == null)
                throw new InvalidOperationException("L'archivio Fedora non è aperto");
            return Request(method, _baseUrl + path, _authorization, content, contentType);
        }

        /// <summary>
        /// An error answer is thrown as a WebException whose message carries the server's text.
        /// </summary>
        private static byte[] Request(string method, string url, string authorization, byte[] content, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = authorization;
            // Only POST and PUT send a body; null content is sent as an empty body with
            // Content-Length 0.
            if (method == "POST" || method == "PUT")
            {
                if (content == null)
                    content = new byte[0];
                request.ContentType = contentType == null ? "application/octet-stream" : contentType;
                request.ContentLength = content.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(content, 0, content.Length);
                }
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                using (MemoryStream memory = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(memory);
                    return memory.ToArray();
                }
            }
            catch (WebException ex)
            {
                // With no response, as on a connection failure, the exception is rethrown
                // unchanged, so IsStatus finds no status.
                if (ex.Response == null)
                    throw;
                string text;
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    text = reader.ReadToEnd().Trim();
                }
                // The new exception keeps Status and Response, so IsStatus still works on it. Its
                // message reads "METHOD url: text", or uses the original message when the body is
                // empty.
                throw new WebException(String.Format("{0} {1}: {2}", method, url, text.Length > 0 ? text : ex.Message), ex, ex.Status, ex.Response);
            }
        }

        private static bool IsStatus(WebException ex, HttpStatusCode status)
        {
            // A missing or non-HTTP response counts as no match.
            HttpWebResponse response = ex.Response as HttpWebResponse;
            return response != null && response.StatusCode == status;
        }

        /// <summary>
        /// Takes the first descendant with that local name in any namespace, or null when there is
        /// none.
        /// </summary>
        private static string Child(XmlElement element, string name)
        {
            XmlNodeList nodes = element.GetElementsByTagName(name, "*");
            return nodes.Count > 0 ? nodes[0].InnerText : null;
        }
    }
}
