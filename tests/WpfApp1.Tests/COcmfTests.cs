/*
 * Builds records in the form "OCMF|meter JSON|signature JSON" and checks that COcmf returns the
 * middle section unchanged, the SD value, the curve named in SA, and one "TM: RV RU" string for
 * each RD entry.
 */
using Xunit;

namespace WpfApp1.Tests;

/// <summary>
/// Tests of COcmf, the part of the Verify job that splits an OCMF record.
/// </summary>
public class COcmfTests
{
	const string MeterJson = "{\"RD\": [{\"TM\":\"2016-02-17T07:02:23,000+0000 R\", \"RV\":1000, \"RU\":\"kWh\"}, {\"TM\":\"2016-02-17T07:12:23,000+0000 R\", \"RV\":1012, \"RU\":\"kWh\"}]}";

	[Fact]
	public void SplitsRecordAsVerifyUsesIt()
	{
		COcmf ocmf = new("OCMF|" + MeterJson + "|{\"SA\":\"ECDSA-secp256r1-SHA256\",\"SD\":\"3044022000\"}");

		Assert.Equal(MeterJson, ocmf.GetJSON());
		Assert.Equal("3044022000", ocmf.GetSignature());
		// The expected curve is the middle dash-separated part of the SA value
		// "ECDSA-secp256r1-SHA256".
		Assert.Equal("secp256r1", ocmf.GetPublicKeyType());
		Assert.Equal(new List<string> { "2016-02-17T07:02:23,000+0000 R: 1000 kWh", "2016-02-17T07:12:23,000+0000 R: 1012 kWh" }, ocmf.GetReadings());
	}

	[Fact]
	public void MissingSignatureAlgorithmGivesSecp256k1()
	{
		// With SA left out, the expected key type is secp256k1.
		COcmf ocmf = new("OCMF|" + MeterJson + "|{\"SD\":\"3044022000\"}");

		Assert.Equal("secp256k1", ocmf.GetPublicKeyType());
	}
}
