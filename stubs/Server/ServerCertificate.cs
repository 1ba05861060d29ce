// Stand-in for the TLS certificate of the OpenID Connect sign-in server (and the backend): a
// self-signed certificate for localhost / 127.0.0.1 made at first start, which the run trusts.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace StubServer;

public static class ServerCertificate
{
    public const string PfxName = "stub-server.pfx";
    public const string CrtName = "stub-server.crt";
    public const string BundleName = "ca-bundle.crt";

    /// <summary>
    /// Loads the certificate from the folder, making it first when it is not there. Beside it the
    /// public part is written as PEM (to trust it) and a bundle of the system roots plus it (for
    /// SSL_CERT_FILE).
    /// </summary>
    public static X509Certificate2 LoadOrCreate(string directory, ILogger logger)
    {
        Directory.CreateDirectory(directory);
        var pfxPath = Path.Combine(directory, PfxName);
        var crtPath = Path.Combine(directory, CrtName);

        if (!File.Exists(pfxPath))
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            san.AddIpAddress(IPAddress.IPv6Loopback);
            request.CertificateExtensions.Add(san.Build());
            // Its own issuer, so it may stand as a trust anchor in the run's certificate store.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
            File.WriteAllBytes(pfxPath, created.Export(X509ContentType.Pfx));
            File.WriteAllText(crtPath, created.ExportCertificatePem() + "\n");
            logger.LogInformation("Made a self-signed certificate in {Directory}", directory);
        }

        var certificate = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, null);
        if (!File.Exists(crtPath))
        {
            File.WriteAllText(crtPath, certificate.ExportCertificatePem() + "\n");
        }

        WriteBundle(directory, File.ReadAllText(crtPath));
        return certificate;
    }

    private static void WriteBundle(string directory, string pem)
    {
        const string systemBundle = "/etc/ssl/certs/ca-certificates.crt";
        var system = File.Exists(systemBundle) ? File.ReadAllText(systemBundle) : string.Empty;
        if (system.Length > 0 && !system.EndsWith('\n'))
        {
            system += "\n";
        }

        File.WriteAllText(Path.Combine(directory, BundleName), system + pem);
    }
}
