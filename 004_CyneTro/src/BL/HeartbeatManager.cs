/*
 * Sends an authenticated GET to v2/Configuration/Ping on Setting.Server when Identity is
 * authenticated, and waits synchronously for the reply.
 */
using System;
using System.Net.Http;


namespace CyneTro.BL
{
    /// <summary>
    /// Ping server
    /// </summary>
    internal class HeartbeatManager : BaseManager
    {
        public HeartbeatManager()
            : base(typeof(HeartbeatManager))
        {
        }

        /// <summary>
        /// Ping server.
        /// </summary>
        public void Ping()
        {
            if (!Identity.IsAuthenticated) 
                return;

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Setting.Server);
                string token = " bearer " + Identity.Token;
                client.DefaultRequestHeaders.Add("Authorization", token); 
                // Result blocks until the response arrives. The response is not examined, so an
                // error status does not raise anything here.
                HttpResponseMessage response = client.GetAsync("v2/Configuration/Ping").Result;

            }

        }

    }
}
