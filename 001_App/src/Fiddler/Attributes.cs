using System;

namespace Fiddler
{
    /// <summary>
    /// Describes a public member for the script editor's class explorer (it reads Description).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class CodeDescription : Attribute
    {
        private readonly string sDesc;

        public CodeDescription(string desc)
        {
            sDesc = desc;
        }

        public string Description
        {
            get
            {
                return sDesc;
            }
        }
    }

    /// <summary>
    /// Names the format an importer or exporter class offers, e.g. "Visual Studio WebTest".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProfferFormatAttribute : Attribute
    {
        public ProfferFormatAttribute(string sFormatName, string sDescription)
        {
            FormatName = sFormatName;
            FormatDescription = sDescription;
        }

        public string FormatName { get; private set; }

        public string FormatDescription { get; private set; }
    }

    /// <summary>
    /// Base of the automatic-tampering extension contracts (IAutoTamper2/3).
    /// </summary>
    public interface IAutoTamper : IFiddlerExtension
    {
    }

    /// <summary>
    /// Base of the certificate-provider contracts (ICertificateProvider2..4).
    /// </summary>
    public interface ICertificateProvider
    {
    }
}
