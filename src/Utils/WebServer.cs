/*
 * The constructor registers the prefix and starts the HttpListener at once, so a malformed or
 * refused prefix throws during construction. Run then starts a background accept loop that passes
 * each request context to Respond, which sends the responder's string as UTF-8.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace NorsaRia.Utils
{
    /// <summary>
    /// Answers every request on the prefix with the text of the method, each request on its own
    /// thread, until the program ends.
    /// </summary>
    public class WebServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> responderMethod;

        public WebServer(Func<HttpListenerRequest, string> method, string prefix)
        {
            responderMethod = method;
            listener.Prefixes.Add(prefix);
            listener.Start();
        }

        public void Run()
        {
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    new Thread(() => Respond(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Respond(HttpListenerContext context)
        {
            try
            {
                var buffer = Encoding.UTF8.GetBytes(responderMethod(context.Request));
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                Program.Logger.WriteMessage(typeof(WebServer), "Eroare raspuns web", ex);
            }
            finally
            {
                // Closing the stream in finally ends the response even when the responder throws.
                // The client then gets whatever was written, which is nothing if the responder
                // failed.
                context.Response.OutputStream.Close();
            }
        }
    }
}
