/*
 * Declares the proxy engine contract and its helpers. An engine resolves ids and reads settings
 * through Try-style calls that return success and hand back an out message. It raises debug, error
 * and log events, opens disposable session scopes for credential and token exchange, and exposes a
 * proxy helper for setting proxy and bypass lists. A factory supplies the engine, and a system
 * variant adds a cache manager that clears cache items and cookies and reads cookie headers.
 */
using Fiddler;
using App.Interop;
using App.Settings2;
using System;

namespace App.Network
{
    internal interface IProxyEngine
    {
        bool TryResolve(int id, bool create, out int result, out string message);

        bool TryReadSetting(int id, out string name, out int value, out string message);

        bool ConfigureProxy(bool enable);

        bool HighResolutionTimersEnabled { get; }

        IProxyHelper ProxyHelper { get; }

        event EventHandler<LogEventArgs> DebugSpew;

        event EventHandler<LogEventArgs> Error;

        event EventHandler<LogEventArgs> Log;

        byte[] ProcessBytes(byte[] data);

        string GetSetting(int id, string defaultValue);

        void WriteTrace(string text);

        bool TryGetTimestamp(out ulong timestamp);

        ISessionScope OpenSession(bool useDefault, string target, bool allowDelegation, bool mutual);

        void TrustRootCertificate();

        bool CheckEnabled();
    }

    internal interface IProxyHelper
    {
        void Initialize();

        string GetVersion();

        void Reset();

        void SetProxy(string httpProxy, string bypassList);
    }

    internal interface IEngineFactory
    {
        IProxyEngine GetEngine();
    }

    internal interface ISystemEngine : IProxyEngine
    {
        ICacheManager WinINetHelper { get; }
    }

    /// <summary>
    /// The caller that opens a scope owns it and should dispose it, for example with using, once
    /// the exchange is finished.
    /// </summary>
    internal interface ISessionScope : IDisposable
    {
        bool TryGetCredentials(string challenge, out string response, out string error);

        bool TryGetToken(out string token);
    }

    internal interface ICacheManager
    {
        void ClearCacheItems(bool clearFiles, bool clearCookies);

        void ClearCookiesForHost(string host);

        string ReadCookieHeader(string url);
    }
}
