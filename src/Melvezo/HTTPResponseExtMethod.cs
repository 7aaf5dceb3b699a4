/*
 * Reads two headers from a BestHTTP response, mapping every failure to a sentinel:
 * DateTime.MinValue for Last-Modified and -1 for Content-Length.
 */
using System;

using BestHTTP;

namespace Melvezo
{
    public static class HTTPResponseExtMethod
    {
        public static DateTime GetLastModified(this HTTPResponse response)
        {
            if (response == null)
                return DateTime.MinValue;

            string lastModifiedString = response.GetFirstHeaderValue("last-modified");
            if (lastModifiedString == null)
                return DateTime.MinValue;

            // The header's date is read in the invariant culture; a malformed value gives
            // DateTime.MinValue.
            DateTime date;
            if (!DateTime.TryParse(lastModifiedString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                return DateTime.MinValue;
            // A parsed date is converted to UTC, so callers can compare it with other UTC times.
            DateTime lastModified = date.ToUniversalTime();
            return lastModified;
        }

		public static int GetContentLength(this HTTPResponse response)
		{
			if (response == null)
				return -1;

            string contentLengthString = response.GetFirstHeaderValue("content-length");
			// A missing header gives null and a non-numeric one fails to parse; both end in the -1
			// passed to ToInt as its default.
			int contentLength = contentLengthString.ToInt(-1);

			return contentLength;
		}

    }
}
