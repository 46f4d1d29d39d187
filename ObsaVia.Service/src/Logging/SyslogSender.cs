/*
 * Formats each Message as a priority-prefixed syslog line and sends it as UTF-8 over UDP to an
 * endpoint fixed at construction.
 */
using EvsaRix.Common.Helpers;
using System.Net;
using System.Net.Sockets;
using System.Text;
namespace ObsaVia.Service.Logging
{
    public class SyslogSender
    {
        private readonly UdpClient udpClient;
        private IPEndPoint SyslogHost;
        public SyslogSender(string host)
        {
            udpClient = new UdpClient();
            // IPAddress.Parse accepts only an IP literal, not a host name.
            host = host ?? "10.0.2.5";
            this.SyslogHost = new IPEndPoint(IPAddress.Parse(host), EnvironmentVariables.SyslogPort);
        }
        public void Send(Message message)
        {
            // Messages with null Content are dropped without sending anything.
            if (message.Content != null)
                this.Send($"<{(int)message.SeverityType}>{message.EventTime.ToString("MMM d HH:mm:ss")} {message.HostName} {message.AppName} : {message.Content}");
        }
        private void Send(string message)
        {
            var msg = Encoding.UTF8.GetBytes(message);
            udpClient.SendAsync(msg, msg.Length, this.SyslogHost);
        }
    }
}
