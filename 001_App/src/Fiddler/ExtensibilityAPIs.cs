/*
 * Declares the delegates, enums and interfaces that extension code implements or receives: load
 * and unload notices, header peeks on a session, command handling, certificate creation and
 * caching, and session import and export. Several interfaces are layered, so a later version
 * inherits every member of the earlier ones and an implementer must supply them all.
 */
using System;
using Fiddler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Cryptography.X509Certificates;

namespace Fiddler
{
    public delegate void CalculateReportHandler(Session[] _arrSessions);

    public delegate bool ExecuteHandler(string sCommand);

    public delegate void SimpleEventHandler();

    /// <summary>
    /// Column and tab delegates turn one session, or an array of sessions, into display text.
    /// </summary>
    public delegate string getColumnStringDelegate(Session oSess);

    public delegate string getTabStringDelegate(Session[] arrSessions);

    /// <summary>
    /// Default is 0, so an unset CertificateValidity field reads as Default.
    /// </summary>
    public enum CertificateValidity
    {
        Default = 0,
        ConfirmWithUser = 1,
        ForceInvalid = 2,
        ForceValid = 3
    }

    /// <summary>
    /// Flag values may be combined; both together give 0x00010001.
    /// </summary>
    [Flags]
    public enum EncodingType : uint
    {
        X509_ASN_ENCODING = 0x00000001,
        PKCS_7_ASN_ENCODING = 0x00010000
    }

    /// <summary>
    /// Each modifier is its own bit, so Control plus Shift is 6 and all four together are 15.
    /// </summary>
    [Flags]
    public enum HotkeyModifiers
    {
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }

    /// <summary>
    /// These are separate choices, not flags, yet Browsers | NonBrowsers evaluates to 3, the same
    /// value as HideAll.
    /// </summary>
    public enum ProcessFilterCategories
    {
        All = 0,
        Browsers = 1,
        NonBrowsers = 2,
        HideAll = 3
    }

    public enum SessionColumns
    {
        ID = 0,
        Result = 1,
        Protocol = 2,
        Host = 3,
        URLPath = 4,
        ResponseLength = 5,
        Expiration = 6,
        ContentType = 7,
        Process = 8,
        Comments = 9,
        Custom = 10
    }

    public interface IFiddlerExtension
    {
        void OnLoad();

        void OnBeforeUnload();
    }

    /// <summary>
    /// Each numbered interface extends the earlier ones, so implementing IAutoTamper2 also requires
    /// IAutoTamper.
    /// </summary>
    public interface IAutoTamper2 : IFiddlerExtension, IAutoTamper
    {
        void OnPeekAtResponseHeaders(Session oSession);
    }

    /// <summary>
    /// Implementers must also supply OnPeekAtResponseHeaders and every IAutoTamper member.
    /// </summary>
    public interface IAutoTamper3 : IFiddlerExtension, IAutoTamper, IAutoTamper2
    {
        void OnPeekAtRequestHeaders(Session oSession);
    }

    public interface IHandleExecAction : IFiddlerExtension
    {
        bool OnExecAction(string sCommand);
    }

    public interface ICertificateProvider2 : ICertificateProvider
    {
        bool ClearCertificateCache(bool bClearRoot);
    }

    /// <summary>
    /// Each version adds to the previous provider contract, so a version-3 provider must implement
    /// all earlier members.
    /// </summary>
    public interface ICertificateProvider3 : ICertificateProvider2, ICertificateProvider
    {
        bool CacheCertificateForHost(string sHost, X509Certificate2 oCert);
    }

    /// <summary>
    /// CertCache has no setter, so this interface cannot replace the dictionary object, only expose
    /// it.
    /// </summary>
    public interface ICertificateProvider4 : ICertificateProvider3, ICertificateProvider2, ICertificateProvider
    {
        IDictionary<string, X509Certificate2> CertCache { get; }
    }

    public interface ICertificateProviderInfo
    {
        string GetConfigurationString();

        void ShowConfigurationUI(IntPtr hwndOwner);
    }

    /// <summary>
    /// Progress is reported through the supplied EventHandler, and the exporter is disposable once
    /// done.
    /// </summary>
    public interface ISessionExporter : IDisposable
    {
        bool ExportSessions(string sExportFormat, Session[] oSessions, Dictionary<string, object> dictOptions, EventHandler<ProgressCallbackEventArgs> evtProgressNotifications);
    }

    public interface ISessionImporter : IDisposable
    {
        Session[] ImportSessions(string sImportFormat, Dictionary<string, object> dictOptions, EventHandler<ProgressCallbackEventArgs> evtProgressNotifications);
    }

    /// <summary>
    /// Adds an overload with a password callback; the three-argument ImportSessions from
    /// ISessionImporter must still be implemented.
    /// </summary>
    public interface IPasswordProtectedSessionImporter : IDisposable, ISessionImporter
    {
        Session[] ImportSessions(string sImportFormat, Dictionary<string, object> dictOptions, EventHandler<ProgressCallbackEventArgs> evtProgressNotifications, GetPasswordDelegate passwordCallback);
    }
}
