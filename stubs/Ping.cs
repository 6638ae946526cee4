// Stand-in for Unity's Ping (UnityEngine): a real ICMP echo through System.Net.NetworkInformation.
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        private readonly Task<PingReply> reply;

        public Ping(string address)
        {
            reply = new System.Net.NetworkInformation.Ping().SendPingAsync(address);
        }

        public bool isDone => reply.IsCompleted;

        // The round trip in milliseconds, or -1 while it runs or when it failed.
        public int time => reply.IsCompletedSuccessfully && reply.Result.Status == IPStatus.Success ? (int)reply.Result.RoundtripTime : -1;
    }
}
