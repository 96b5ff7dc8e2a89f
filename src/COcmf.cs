/*
 * Splits an OCMF string into its meter-data JSON and signature JSON, then reads the signature
 * value, curve name and readings from them; each getter re-parses the stored text.
 */
using System.Text.Json;

namespace WpfApp1;
internal class COcmf
{
	string mMeterJson;
	string mSignatureJson;
    public COcmf(string file)
    {
		// Drops the five-character prefix, e.g. "OCMF|", so the split leaves meter JSON at index 0
		// and signature JSON at index 1.
		file = file.Remove(0, 5);
		string[] fileSplit = file.Split('|');
		mMeterJson = fileSplit[0];
		mSignatureJson = fileSplit[1];
    }
    public string GetSignature()
	{
		using (JsonDocument doc = JsonDocument.Parse(mSignatureJson))
		{
			JsonElement root = doc.RootElement;
			JsonElement sd = root.GetProperty("SD");
            return sd.GetString();
        }
	}

	public string GetPublicKeyType()
	{
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(mSignatureJson))
            {
                JsonElement root = doc.RootElement;
                JsonElement sa = root.GetProperty("SA");
                // "ECDSA-secp256k1-SHA256" yields "secp256k1"; a missing "SA" property throws
                // KeyNotFoundException, which falls back to the same curve.
                return sa.GetString().Split('-')[1];
            }
        }
		catch (KeyNotFoundException) 
		{
			return "secp256k1";
		}
    }

	public string GetJSON()
	{
		return mMeterJson;
	}
	public List<string> GetReadings()
	{
		List<string> itemList = new List<string>();
        using (JsonDocument doc = JsonDocument.Parse(mMeterJson))
        {
            JsonElement root = doc.RootElement;
            JsonElement rd = root.GetProperty("RD");
            for (int i = 0; i < rd.GetArrayLength(); i++)
            {
                string time = rd[i].GetProperty("TM").GetString();
                double value = rd[i].GetProperty("RV").GetDouble();
                string unit = rd[i].GetProperty("RU").GetString();
                // The double is formatted with the current culture.
                itemList.Add(time + ": " + value + " " + unit);
            }
            return itemList;
        }
    }
}
