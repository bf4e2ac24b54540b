/*
 * Pairs a Unity version string with an integer API version, and falls back to the running Unity
 * version whenever the string is empty.
 */
using System;

namespace VRC.Core
{
    public class AssetVersion
    {
        private string _unityVersion;
        private UnityVersion _unityVersionObj;
        private int _apiVersion;

        public string UnityVersion { get { if (String.IsNullOrEmpty(_unityVersion)) { _unityVersion = UnityEngine.Application.unityVersion; } return _unityVersion; } set { _unityVersion = value; } }
        /// <summary>
        /// The type is fully qualified because inside this class the bare name UnityVersion
        /// resolves to the string property; parsing is done lazily while major is still 0.
        /// </summary>
        public UnityVersion UnityVersionObj { get { if (_unityVersionObj.major == 0) { VRC.Core.UnityVersion.TryParse(UnityVersion, out _unityVersionObj); } return _unityVersionObj; } }
        public int ApiVersion { get { return _apiVersion; } set { _apiVersion = value; } }

        public AssetVersion() { _unityVersion = UnityEngine.Application.unityVersion; _apiVersion = 0; }
        public AssetVersion(int apiVersion) { _unityVersion = ""; _apiVersion = apiVersion; }
        public AssetVersion(string unityVersion, int apiVersion) { _unityVersion = unityVersion; _apiVersion = apiVersion; }

        public override string ToString()
        {
            // Reads the raw field rather than the lazy getter, so new AssetVersion(4) gives ",4"
            // until UnityVersion has been read once.
            return _unityVersion + "," + _apiVersion.ToString();
        }
    }
}
