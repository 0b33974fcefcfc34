// Stand-in for the listing websites that the site classes post to, which can't be reached here:
// mono Sites.exe PORT USER:PASSWORD serves them on 127.0.0.1:PORT, to be used as the HTTP proxy.
using System;
using System.Threading;

namespace Sites
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2 || args[1].IndexOf(':') < 0)
            {
                Console.Error.WriteLine("usage: mono Sites.exe PORT USER:PASSWORD");
                Environment.Exit(2);
            }
            string[] account = args[1].Split(new[] { ':' }, 2);
            new SiteServer(int.Parse(args[0]), account[0], account[1]).Start();
            Console.WriteLine("stand-in sites on http://127.0.0.1:" + args[0] + "/ (use it as http_proxy)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
