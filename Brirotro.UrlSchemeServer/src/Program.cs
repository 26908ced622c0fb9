using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;

namespace Brirotro.UrlSchemeServer
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine($"Client exe started...");
            try
            {

                if (args.Length == 0)
                {
                    Console.WriteLine("No arguments were passed...");
                    Console.ReadKey();
                    return;
                }

                var arg = args[0];

                var cryptshareArgWithoutProtocol = arg.Split(new char[]{':'}, 2)[1];

                //if the value after the protocol also contains a colon wich probably means a path\domain
                if (cryptshareArgWithoutProtocol.Contains(":"))
                {
                    var cryptshareArgArray = cryptshareArgWithoutProtocol.Split(new char[] { ':'}, 2);
                    var firstValue = cryptshareArgArray[0];
                    var secondValue = cryptshareArgArray[1];
                    switch (firstValue)
                    {
                        //should not appear, for repair purposes
                        case "reroute":
                            SendStringToPipeServer(secondValue);
                            break;
                        //opens a file or directory, secondValue is the path value.
                        case "path":
                            Process.Start(secondValue.IsUrlEncoded() ? StringHelper.UrlDecode(secondValue) : secondValue);
                            break;
                        default:
                            break;
                    }
                    
                }
                else
                {
                    SendStringToPipeServer(cryptshareArgWithoutProtocol);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.ReadKey();
                throw;
            }
        }

        private static void SendStringToPipeServer(string value)
        {
            Console.WriteLine($"Send string to pipe server...");
            using (var communicationChannel = new NamedPipeClientStream("TelneViaProtocolPipe"))
            {
                Console.WriteLine($"Try to connect...");
                communicationChannel.Connect();
                Console.WriteLine($"Connected.");

                var sWriter = new StreamWriter(communicationChannel);
                sWriter.WriteLine(value);
                sWriter.Flush();

                communicationChannel.Close();
            }
        }
    }

}
