// Stands in for the store key classes Unity IAP generates (GooglePlayTangle, AppleTangle): the stand-in store's own keys.
using System.Text;

public class GooglePlayTangle
{
    public static byte[] Data()
    {
        return Encoding.UTF8.GetBytes("stand-in Google Play store key");
    }
}

public class AppleTangle
{
    public static byte[] Data()
    {
        return Encoding.UTF8.GetBytes("stand-in Apple root certificate");
    }
}
