/*
 * Splits an LDAP-style distinguished name into ordered type/value pairs and extracts the values
 * whose type is exactly CN.
 */
namespace Shared.Utility;


public static class DistinguishedNameParsing
{
    public static List<string> GetCns(string dn)
    {
        return ParseDistinguishedName(dn).Where(pair => pair.Key == "CN").Select(pair => pair.Value).ToList();
    }


    public static List<KeyValuePair<string, string>> ParseDistinguishedName(string input)
    {
        if (String.IsNullOrEmpty(input))
            return new List<KeyValuePair<string, string>>();

        var i = 0;
        var type = "";

        var startIndex = 0;
        string val;

        var pairs = new List<KeyValuePair<string, string>>();

        // A single pass: '=' closes a type and ',' closes a value, while a backslash skips the
        // next character so an escaped ',' stays in the value with its backslash. E.g.
        // CN=a\,b,OU=x yields (CN, a\,b) and (OU, x). Whitespace is not trimmed.
        while (i < input.Length)
        {
            var c = input[i++];

            if (c == '\\')
            {
                i++;
                continue;
            }

            if (c == '=')
            {
                var length = i - startIndex - 1;
                type = input.Substring(startIndex, length);
                startIndex = i;
            }
            else if (c == ',')
            {
                var length = i - startIndex - 1;
                val = input.Substring(startIndex, length);
                pairs.Add(new KeyValuePair<string, string>(type, val));

                startIndex = i;
            }
        }
        // The last value has no trailing comma, so it is added after the loop.
        val = input.Substring(startIndex);
        pairs.Add(new KeyValuePair<string, string>(type, val));
        return pairs;
    }
}
