/*
 * Plain holder for the server's IPv4 and IPv6 endpoints, network type, HTTP tunnel URL suffix and
 * locale.
 */
using System;

namespace CyroNor.TunerLife.Net
{
    public class ServerParameters
    {
        public string Host = String.Empty;
        public int Port = 0;

        public string Host6 = String.Empty;
        public int Port6 = 0;

        public int NetworkType = 0;

        public string HttpTunnelURLSuffix = String.Empty;

        public string Locale = String.Empty;
    }
}
