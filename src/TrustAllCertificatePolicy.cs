/*
 * Supplies a certificate policy for web requests that accepts a server certificate only when the
 * reported problem code is zero.
 */
#define UNITY

using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;

public class TrustAllCertificatePolicy : ICertificatePolicy {
 public bool CheckValidationResult(ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate cert
  , WebRequest req, int problem)
 {
    return problem == 0;
 }
}
