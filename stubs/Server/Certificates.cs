// The stand-in web service: the certificate authority made at each start and the certificate for the https hosts.
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Quavefen.Server
{
    public sealed class Certificates
    {
        /// <summary>The authority's certificate as PEM; a run trusts it through SSL_CERT_FILE.</summary>
        public string CaPem { get; private init; }

        /// <summary>The server certificate (every https host as a name) with the authority behind it.</summary>
        public SslStreamCertificateContext Leaf { get; private init; }

        public static Certificates Create(IEnumerable<string> hostNames)
        {
            var now = DateTimeOffset.UtcNow;
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Quavefen stand-in service CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
            using var ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddYears(1));

            using var leafKey = RSA.Create(2048);
            var leafRequest = new CertificateRequest("CN=" + hostNames.First(), leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            foreach (var host in hostNames) names.AddDnsName(host);
            leafRequest.CertificateExtensions.Add(names.Build());
            leafRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            leafRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            leafRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            leafRequest.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            var serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7f;
            using var signed = leafRequest.Create(ca, now.AddDays(-1), now.AddMonths(6), serial);
            using var withKey = signed.CopyWithPrivateKey(leafKey);
            var leaf = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
            var caPublic = X509CertificateLoader.LoadCertificate(ca.RawData);
            return new Certificates
            {
                CaPem = ca.ExportCertificatePem() + "\n",
                Leaf = SslStreamCertificateContext.Create(leaf, new X509Certificate2Collection(caPublic), offline: true),
            };
        }
    }
}
