// Stand-in for TwoFactorAuth.Net (TOTP secrets, code checks and QR codes for authenticator apps),
// which is not served: only the members TwoFactorManager calls, handing on to Otp.NET (TOTP) and
// QRCoder (the QR image).
using System;
using OtpNet;
using QRCoder;

namespace TwoFactorAuthNet
{
    public enum Algorithm
    {
        SHA1
    }

    public class TwoFactorAuth
    {
        private readonly string _issuer;
        private readonly int _digits;
        private readonly int _period;
        private readonly Algorithm _algorithm;

        public TwoFactorAuth(string issuer = null, int digits = 6, int period = 30, Algorithm algorithm = Algorithm.SHA1)
        {
            _issuer = issuer;
            _digits = digits;
            _period = period;
            _algorithm = algorithm;
        }

        /// <summary>A random secret of the given number of bits, Base32 encoded.</summary>
        public string CreateSecret(int bits = 80)
        {
            return Base32Encoding.ToString(KeyGeneration.GenerateRandomKey((bits + 7) / 8));
        }

        /// <summary>True when code is the TOTP of secret for now, or for up to discrepancy periods before or after.</summary>
        public bool VerifyCode(string secret, string code, int discrepancy = 1)
        {
            var totp = new Totp(Base32Encoding.ToBytes(secret), _period, OtpHashMode.Sha1, _digits);
            return totp.VerifyTotp(code ?? "", out _, new VerificationWindow(discrepancy, discrepancy));
        }

        /// <summary>A PNG data URI of the otpauth:// QR code that an authenticator app scans.</summary>
        public string GetQrCodeImageAsDataUri(string label, string secret, int size = 200)
        {
            var uri = "otpauth://totp/" + Uri.EscapeDataString(label) + "?secret=" + Uri.EscapeDataString(secret)
                + "&issuer=" + Uri.EscapeDataString(_issuer ?? "") + "&period=" + _period + "&algorithm=" + _algorithm + "&digits=" + _digits;
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.Q))
            {
                var pixelsPerModule = Math.Max(1, size / data.ModuleMatrix.Count);
                return "data:image/png;base64," + Convert.ToBase64String(new PngByteQRCode(data).GetGraphic(pixelsPerModule));
            }
        }
    }
}
