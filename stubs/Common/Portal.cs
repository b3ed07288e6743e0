// Stand-in for the outside library Portal (web album upload): albums are folders under a local root (environment setting PORTAL_ROOT, default %TEMP%\Portal), uploads are file copies, answered with a web link under PORTAL_URL (default http://localhost/Portal/).
using System;
using System.Collections.Generic;
using System.IO;

namespace Portal
{
    public class Album
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
    }

    public class AlbumList : List<Album> { }

    public static class PortalManager
    {
        public static Portal CreatePortalByName(string name)
        {
            return name == "ashformupload" ? new global::Portal.Ashupload.Ashupload() : new Portal();
        }
    }

    public class Portal
    {
        private readonly Dictionary<global::Portal.Types.Param, string> m_params = new Dictionary<global::Portal.Types.Param, string>();

        /// <summary>Raised while a file is copied; setting Result to false stops the copy.</summary>
        public event EventHandler<global::Portal.Types.PortalCallbackEventArgs> Callback;

        private static string Root
        {
            get { return Setting("PORTAL_ROOT", Path.Combine(Path.GetTempPath(), "Portal")); }
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>The web link to an uploaded copy in the root: PORTAL_URL (default http://localhost/Portal/), then the file name.</summary>
        protected static string Link(string fileName)
        {
            return Setting("PORTAL_URL", "http://localhost/Portal/").TrimEnd('/') + "/" + System.Uri.EscapeDataString(fileName);
        }

        public void SetParam(global::Portal.Types.Param param, string value)
        {
            m_params[param] = value;
        }

        public bool Login(IntPtr hwndParent)
        {
            Directory.CreateDirectory(Root);
            return true;
        }

        public void ClearCache()
        {
        }

        /// <summary>Copies the file (a path or file URI) into the album's folder (the root for no album); returns the copy's path, or null if a callback stopped it.</summary>
        public string UploadFile(string fileUriString, string albumId)
        {
            System.Uri uri;
            string source = System.Uri.TryCreate(fileUriString, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : fileUriString;
            string target = Path.Combine(Directory.CreateDirectory(Path.Combine(Root, albumId ?? "")).FullName, Path.GetFileName(source));
            var buffer = new byte[65536];
            bool go = true;
            using (var input = File.OpenRead(source))
            using (var output = File.Create(target))
            {
                int n;
                while (go && (n = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, n);
                    var args = new global::Portal.Types.PortalCallbackEventArgs { Data = new global::Portal.Types.PortalCallbackData { CurrentBytes = output.Length } };
                    Callback?.Invoke(this, args);
                    go = args.Result;
                }
            }
            if (go)
                return target;
            File.Delete(target);
            return null;
        }
    }
}

namespace Portal.Types
{
    public enum Param { PP_URL, PP_CERTPEMBLOCK, PP_ASHUPLOAD_SKU, PP_OAUTH_CLIENTSCOPE, PP_OAUTH_CLIENTID, PP_OAUTH_CLIENTSECRET, PP_OAUTH_CALLBACKURL }

    public class PortalCallbackData
    {
        public long CurrentBytes { get; set; }
    }

    public class PortalCallbackEventArgs : EventArgs
    {
        public PortalCallbackData Data { get; set; }
        public bool Result { get; set; } = true;
    }
}

namespace Portal.Classes
{
    public class HttpResponse
    {
        private readonly int m_status;
        private readonly string m_body;

        public HttpResponse(int status, string body) { m_status = status; m_body = body; }

        public int GetStatusCode() { return m_status; }
        public string GetResponseAsString() { return m_body; }
    }
}

namespace Portal.Ashupload
{
    /// <summary>Has no albums: photos go into the root; the answer is 200 with the copy's web link, or 499 (client closed) if stopped.</summary>
    public class Ashupload : global::Portal.Portal
    {
        public global::Portal.Classes.HttpResponse UploadPhoto(string fileUriString)
        {
            string path = UploadFile(fileUriString, "");
            return path == null ? new global::Portal.Classes.HttpResponse(499, "upload stopped") : new global::Portal.Classes.HttpResponse(200, Link(Path.GetFileName(path)));
        }
    }
}
