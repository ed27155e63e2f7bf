/*
 * Turns the header lines of a proxy's reply into a status code and reason text. Only the first
 * line is interpreted. All lines are kept so that ToString can reproduce the reply in error
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Limilabs.Proxy.Exceptions;

namespace Limilabs.Proxy.HttpProxy
{
    internal class HttpResponse
    {
        public HttpResponseCode Code { get; private set; }

        public string Text { get; private set; }

        public List<string> Lines { get; private set; }

        public static HttpResponse Parse(List<string> lines)
        {
            // An empty list means the proxy closed the connection or sent a blank line before any
            // status line.
            if (lines.Count == 0)
            {
                throw new ProxyException("No HTTP response received from proxy.");
            }

            var response = new HttpResponse();
            response.ParseHttp(lines[0]);
            response.Lines = lines;

            return response;
        }

        private void ParseHttp(string line)
        {
            line = line.Trim();

            // A limit of three keeps a multi-word reason whole: "HTTP/1.1 200 Connection
            // established" splits into "HTTP/1.1", "200" and "Connection established".
            var parts = line.Split(new[] {' '}, 3);

            if (!parts[0].ToUpperInvariant().StartsWith("HTTP"))
            {
                throw new ProxyException("No HTTP response received from proxy. Server response: {0}.", line);
            }

            if (parts.Length == 1)
            {
                throw new ProxyException("Incorrect HTTP response received from proxy. Server response: {0}.", line);
            }

            int codeValue;
            if (!int.TryParse(parts[1], out codeValue))
            {
                throw new ProxyException("An invalid response code was received from proxy. Server response: {0}.", line);
            }

            // Cast without checking, so a number with no named member is still stored.
            Code = (HttpResponseCode) codeValue;

            // With only two parts, Text stays null.
            if (parts.Length == 3)
            {
                Text = parts[2].Trim();
            }
        }

        public override string ToString()
        {
            return string.Join("\r\n", Lines.ToArray());
        }
    }
}
