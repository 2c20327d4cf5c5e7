namespace FIM.Extensions.Common.Library
{
	using System;
	using System.Text;

    using System.Net.NetworkInformation;

    public class networkUtils
    {
        
        /// <summary>
        /// send a ping request to a host or ip
        /// </summary>
        /// <param name="args">name or ip of the host to send the ping</param>
        /// <returns>true=reachable, false=not reachable</returns>
        public bool pingHost(String args)
        {
            try
            {
                //Create the ping object
                using (Ping pingSender = new Ping())
                {
                    //Create the ping options
                    PingOptions options = new PingOptions();

                    //Don't fragment the packet
                    options.DontFragment = true;

                    //Create a buffer of 32 bytes of data to be transmitted.
                    string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);

                    // Wait milliseconds for a reply.
                    int timeout = 120;

                    //Send the ping and store the reply.  
                    PingReply reply = pingSender.Send(args, timeout, buffer, options);
                
                    if (reply.Status == IPStatus.Success)
                    {
                        return (true);
                    }
                    else
                    {
                        return(false);
                    }
                }
            }
            catch (Exception) // if there is no network, the host is unknown, etc.
            {
                return (false);
            }
        }

    }
}
