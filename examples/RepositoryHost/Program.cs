/*
 * Hosts ServiceMex as app.config describes it (basicHttpBinding on 127.0.0.1 under /repository/mex, the addressFilter
 * behavior) over the repository folder named on the command line: WSDLs are read from dbo.Wsdl of
 * <folder>/LocalRepository.xml, or of <folder>/<database>.xml when a database name follows the folder.
 *   mono examples/RepositoryHost/bin/Debug/net48/RepositoryHost.exe examples/RepositoryHost/Repository [database]
 */
using System;
using System.IO;
using System.ServiceModel;
using LocalRepositoryService;

namespace RepositoryHost
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: RepositoryHost <repository folder> [database]");
                return 1;
            }
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.GetFullPath(args[0]));

            ServiceHost host = new ServiceHost(typeof(ServiceMex));
            host.Extensions.Add(new ServiceExtension() { DatabaseName = args.Length > 1 ? args[1] : null });
            host.Open();
            foreach (var endpoint in host.Description.Endpoints)
                Console.WriteLine("ServiceMex listens on {0}?<wsdl name>", endpoint.Address.Uri);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Close();
            return 0;
        }
    }
}
