/*
 * A UnityWebRequest certificate handler. It rejects null or empty certificate data, and otherwise
 * accepts a certificate only when an X509 chain with online revocation checking builds for it. Any
 * parse or build exception returns false.
 */
using System;
using UnityEngine.Networking;
using System.Security.Cryptography.X509Certificates;

class AcceptAllNotNullCertificates : CertificateHandler {
    protected override bool ValidateCertificate(byte[] certificateData) {
        if (certificateData == null || certificateData.Length == 0) {
            return false;
        }

        try {
            X509Certificate2 certificate = new X509Certificate2(certificateData);
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            return chain.Build(certificate);
        } catch (Exception) {
            return false;
        }
    }
}
