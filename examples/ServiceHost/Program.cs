// Example host: does the service host's part for IServiceModule plug-ins, and no more. It
// composes the plug-in folder by MEF, hands each plug-in the SqlParams of the service's
// Config.xml, calls Start(), then Stop(), and prints what they return.
//   ServiceHost <plug-in folder>
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using BridaRioServiceCommon;
using BridaRioServiceCommon.Classes;

namespace ServiceHost
{
    class Program
    {
        [ImportMany(typeof(IServiceModule))]
        public IEnumerable<IServiceModule> Modules { get; set; }

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("ServiceHost <plug-in folder>");
                return 2;
            }
            var program = new Program();
            using (var container = new CompositionContainer(new DirectoryCatalog(System.IO.Path.GetFullPath(args[0]), "*.dll")))
            {
                container.ComposeParts(program);
                var sqlParams = new ConfigClass(true).config.bridarioConnection.ToSqlParams();
                foreach (IServiceModule module in program.Modules)
                {
                    module.SetSqlParams(sqlParams);
                    Console.WriteLine("{0} Start: {1}", module.GetType().Name, module.Start());
                    Console.WriteLine("{0} Stop: {1}", module.GetType().Name, module.Stop());
                }
            }
            return 0;
        }
    }
}
