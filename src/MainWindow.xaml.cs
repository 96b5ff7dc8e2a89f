using System.Text;
using System.Windows;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace WpfApp1;
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
	public MainWindow()
	{
		InitializeComponent();
	}
	private void Button_Click(object sender, RoutedEventArgs e)
	{
		try
		{
            if (tBoxData.Text == "" || tBoxData.Text.Length < 20)
            {
                MessageBox.Show("Please fill in OCMF data.");
                return;
            }
            // Only these lengths are accepted: 120 and 124 are Base64, 176 and 182 are hex. For
            // example, 176 hex characters make 88 bytes.
            if (tBoxPublicKey.Text.Length != 120 && tBoxPublicKey.Text.Length != 124 && tBoxPublicKey.Text.Length != 176 && tBoxPublicKey.Text.Length != 182)
            {
                MessageBox.Show("Please fill in valid public (ASN.1) key.");
                return;
            }

            COcmf ocmf = new(tBoxData.Text);
            string ocmfJSON = ocmf.GetJSON();
            string signature = ocmf.GetSignature();
            string type = ocmf.GetPublicKeyType();

            string text;
            // VerifySignature shows its own error box and returns false, so the readings are still
            // listed after a failed check.
            if (VerifySignature(ocmfJSON, signature, tBoxPublicKey.Text, type)) // uncompressed keyy: 04...
            {
                text = "OK: The signature is valid.";
            }
            else
            {
                text = "ERROR: The signature is invalid.";
            }
            text += (Environment.NewLine + Environment.NewLine + "Readings:");
            foreach (string readingEntry in ocmf.GetReadings())
            {
                text += (Environment.NewLine + readingEntry);
            }
            MessageBox.Show(text);
        }
        catch(Exception) 
		{
            MessageBox.Show("Verification failed. Did you enter the correct data?");
        }
    }

	// Test with data from the pdf
	// Test 1: Metering Signature Method: C1 - ECDSA signature method. 
	// Sample  data: OCMF|{"RD": [{"TM":"2016-02-17T07:02:23,000+0000 R", "RV":123456.789, "RU":"kWh", "RI":"1-0:1.8.1", "RT":"AC", "EF": "ZO", "ST": "G"}, {"TM":"2016-02-17T07:12:23,000+0000 R", "RV":1234.996, "RU":"kWh", "RI":"1-1:1.8.1", "RT":"AC", "EF":"ZO", "ST":"G"}, {"TM":"2016-02-17T07:22:23,000+0000 R", "RV":1234.994, "RU":"kWh", "RI":"1-0:1.8.1", "RT":"AC", "EF":"ZO", "ST":"G"}]}|{"SA":"ECDSA-secp256k1-SHA256"}
    // Signature:      304402207f82efb4093d63256494063aae3313b597b9c706a3f44c2f0d8407d351114ff802204658e27247dcb2025ad612816283dede2945bb68b460313f24d8ed6fae259cbb
    // Public key:     0434f725076814e9f953e3a73af1c568d643b599903067e7fca613b395a5b6e92168c676faf09a4f7215572d29441aec928404ec45320e5d265cafcf1418d9849f
    /// <summary>
    /// Parses the ASN.1 encoded public key and combines its point with the elliptic curve parameters for the used curve type. This object is returned.
    /// </summary>
    /// <param name="publicKeyBytes">The ecc public key bytes</param>
    /// <param name="type">The type of the ellipitic curve (e.g. secp256k1)</param>
    /// <returns>ECPublicKeyParameters that holds the elliptic curve parameters for the used curve type from the key.</returns>
    private ECPublicKeyParameters GetPublicKeyParam(byte[] publicKeyBytes, string type)
    {
        // The first 23 bytes are specifically for the ecc public key sequence
        byte[] key = ((DerBitString)((Asn1Sequence)Asn1Object.FromByteArray(publicKeyBytes))[1]).GetBytes();
        // The curve name comes from the "SA" field, so an unknown name makes the steps below fail
        // inside VerifySignature's catch.
        X9ECParameters spec = ECNamedCurveTable.GetByName(type);
        ECDomainParameters parameters = new(spec.Curve, spec.G, spec.N, spec.H, spec.GetSeed());
        // The BIT STRING holds the SEC-encoded point, and DecodePoint rejects a point that is not
        // on the named curve.
        return new ECPublicKeyParameters(spec.Curve.DecodePoint(key), parameters);
    }
    /// <summary>
    /// Convert a hexadecimal string to a bytes object.
    /// </summary>
    /// <param name="inputHex">The hexadecimal that should be converted</param>
    /// <returns>the given hex converted to a bytes object.</returns>
    private byte[] HexStringToBytes(string inputHex)
    {
        // An odd-length input drops its last character. Any non-hex pair makes Convert.ToByte
        // throw FormatException.
        byte[] resultantArray = new byte[inputHex.Length / 2];
        for (int i = 0; i < resultantArray.Length; i++)
        {
            resultantArray[i] = Convert.ToByte(inputHex.Substring(i * 2, 2), 16);
        }
        return resultantArray;
    }
    /// <summary>
    /// Verifies a signature of a message with the given public key.
    /// </summary>
    /// <param name="message">The message whose signature should be verified</param>
    /// <param name="signature">The signature of the message</param>
    /// <param name="publicKey">The public key</param>
    /// <param name="publicKeyType">The type of the ecc curve that is used for the message signatrue verification</param>
    /// <returns>If the signature is valid.</returns>
    public bool VerifySignature(string message, string signature, string publicKey, string publicKeyType)
    {
        try
        {
            byte[] publicKeyBytes;
            // The same lengths as in Button_Click decide the decoding. Any other length is read as
            // Base64.
            if (publicKey.Length == 176 || publicKey.Length == 182) // SECG-uncompressed encoded ECC key
            {
                publicKeyBytes = HexStringToBytes(publicKey);
            }
            else // normal ASN.1 base64 encoded ecc key
            {
                publicKeyBytes = Convert.FromBase64String(publicKey);
            }
            // Convert message, signature and public key to bytes object
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);
            // The signature must be hex of a DER-encoded (r, s) pair, which is the form the
            // SHA-256withECDSA signer expects.
            byte[] signatureBytes = HexStringToBytes(signature);
            ECPublicKeyParameters publicKeyParam = GetPublicKeyParam(publicKeyBytes, publicKeyType);
            // Create SHA256 hash signer that is initialized with the ecc public key parameters and update the signer with the message bytes.
            ISigner signer = SignerUtilities.GetSigner("SHA-256withECDSA");
            // false puts the signer in verification mode with the public key.
            signer.Init(false, publicKeyParam);
            signer.BlockUpdate(messageBytes, 0, messageBytes.Length);
            // Return the result of the signature verificaiton
            return signer.VerifySignature(signatureBytes);
        }
        catch(Exception ex) 
		{
            MessageBox.Show("Verification failed with the error: " + ex.ToString());
            return false;
        }

    }


}
