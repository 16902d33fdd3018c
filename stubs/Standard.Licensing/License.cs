// Stand-in for Standard.Licensing (the verifier of signed licence files), which is not served.
// DanceWizard has no licence signing key and none is made, so no signature is ever verified:
// every licence file is refused and DanceWizard runs unlicensed.
using System.IO;
using System.Xml.Linq;

namespace Standard.Licensing
{
    public class License
    {
        private readonly XDocument document;

        private License(XDocument document)
        {
            this.document = document;
        }

        // Reads a licence file (XML); throws when it is not XML.
        public static License Load(Stream stream)
        {
            return new License(XDocument.Load(stream));
        }

        // A signature can only be verified against the signing key's public half; none exists,
        // so the check never passes.
        public bool VerifySignature(string publicKey)
        {
            // The publicKey argument is ignored here; the library checks the signature against it.
            return false;
        }
    }
}
