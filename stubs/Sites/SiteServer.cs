// Stand-in for the listing websites that the site classes post to, which can't be reached here:
// one HTTP server, used as the proxy, that hands each request to the site of its host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace Sites
{
    public class SiteServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Site> sites = new List<Site>();

        public SiteServer(int port, string user, string password)
        {
            User = user;
            Password = password;
            listener.Prefixes.Add("http://*:" + port + "/");
            sites.Add(new A0598Site(this));
            sites.Add(new CnHouseSite(this));
            sites.Add(new Fc596Site(this));
            sites.Add(new House364000Site(this));
            sites.Add(new PtfdcSite(this));
            sites.Add(new QzfcSite(this));
            sites.Add(new XmFishSite(this));
        }

        public string User { get; private set; }

        public string Password { get; private set; }

        public T Site<T>() where T : Site
        {
            return sites.OfType<T>().First();
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Site site = sites.FirstOrDefault(s => s.Hosts.Contains(context.Request.Url.Host));
                try
                {
                    if (site == null)
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        site.Serve(new Exchange(context, site));
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(context.Request.Url + ": " + ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }
    }
}
