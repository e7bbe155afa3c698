// Stand-in for the Standard.Licensing package (not served here): only the calls the licence
// window makes. It has no signing key and verifies no signature, so it never accepts a licence:
// every licence gets at least the signature failure.
using System.Xml.Linq;
using Standard.Licensing.Validation;

namespace Standard.Licensing
{
    public class License
    {
        private License(XDocument? document) => Document = document;

        internal XDocument? Document { get; }

        /// <summary>Reads a licence from its XML text; text that is not XML gives an empty licence.</summary>
        public static License Load(string xml)
        {
            try { return new License(XDocument.Parse(xml)); }
            catch (System.Xml.XmlException) { return new License(null); }
        }

        public IValidationChain Validate() => new ValidationChain(this);
    }
}

namespace Standard.Licensing.Validation
{
    /// <summary>One reason the licence is refused (expired or no date; signature not verified).</summary>
    public interface IValidationFailure
    {
    }

    public interface IValidationChain
    {
        IValidationChain ExpirationDate(DateTime now);
        IValidationChain And();
        IValidationChain Signature(string publicKey);
        IEnumerable<IValidationFailure> AssertValidLicense();
    }

    internal sealed record ValidationFailure : IValidationFailure;

    internal sealed class ValidationChain(License license) : IValidationChain
    {
        private readonly List<IValidationFailure> _failures = [];

        public IValidationChain ExpirationDate(DateTime now)
        {
            var text = license.Document?.Root?.Element("Expiration")?.Value;
            if (!DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal, out var expires) || expires < now)
                _failures.Add(new ValidationFailure());
            return this;
        }

        public IValidationChain And() => this;

        public IValidationChain Signature(string publicKey)
        {
            _failures.Add(new ValidationFailure());
            return this;
        }

        public IEnumerable<IValidationFailure> AssertValidLicense() => _failures;
    }
}
