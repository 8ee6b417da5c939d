/*
 * Accepts TCP connections on port 13763 on every local address and hands each accepted socket to a
 * new ProcessAccessRequest, which runs ARProcess on its own thread, so a slow client does not hold
 * up the next accept. DoWork blocks in AcceptSocket and loops until RequestStop sets the flag. The
 * flag is only checked between accepts, so a stop takes effect after the next connection arrives.
 * Any exception ends the loop and is printed to the console, and finally stops the listener.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace WirelessWizard
{
    public class AccessListener
    {
        public const int PORTNUMBER = 13763;
        private TcpListener myListener;
        private WWizard wWizard;

        public AccessListener(WWizard wiz)
        {
            wWizard = wiz;
        }

        private volatile bool _shouldStop;
        public void RequestStop()
        {
            _shouldStop = true;
        }
        public void DoWork()
        {
            _shouldStop = false;
            try
            {
                // Listen on port 13763
                IPAddress localAddr = IPAddress.Any; // all local ip address
                myListener = new TcpListener(localAddr, PORTNUMBER);
                myListener.Start();

                Console.WriteLine("TCP socket listening on port {0}...", PORTNUMBER);
                Console.WriteLine("Waiting for a connection.....");

                while (!_shouldStop)
                {
                    Socket s = null;
                    // Accept a client socket
                    s = myListener.AcceptSocket();
                    ProcessAccessRequest PARClass = new ProcessAccessRequest(wWizard);
                    // The socket has to be set before the thread starts, because ARProcess reads
                    // it straight away.
                    PARClass.socket = s;
                    Thread aThread = new Thread(new
                      ThreadStart(PARClass.ARProcess));
                    aThread.Start();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error..... " + e.StackTrace + e.Message +
                  e.Source);
            }
            finally
            {
                if (myListener != null)
                {
                    myListener.Stop();
                }
            }
        }
    }
}
