using System;

namespace TorleVio
{
    /// <summary>
    /// Field names match the members AcquireAzureToken reads from its dynamic input; keep them in
    /// step.
    /// </summary>
    public struct AcquireAzureTokenArg
    {
        public AcquireAzureTokenArg(IntPtr Hwnd, string CacheFilePath)
        {
            hwnd = Hwnd; // WPF window handle. This can be zero.
            cacheFilePath = CacheFilePath; // The full path to the cache file
            promptConsent = false; // Always attempt silent acquire for the first time
        }

        public IntPtr hwnd;
        public string cacheFilePath;
        public bool promptConsent;
    }
}
