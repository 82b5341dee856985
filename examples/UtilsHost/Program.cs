// Example host: does the payroll program's part of a Utils call, and no more. It writes the
// parameters XML into Queue_Paramters under a new Id, sets Connection.LinqCon and calls
// Class.Method(guid), then prints what the function returns. A method that takes two strings
// (SQLExec.ScriptRunner.SSMSExecSQL) gets the connection string and the file's text instead.
//   UtilsHost <connection string> <Namespace.Class.Method> <params.xml | script.sql>
using System;
using System.IO;
using System.Reflection;
using Db.Utils;
using LinqToDB;
using LinqToDB.Data;

namespace UtilsHost
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("UtilsHost <connection string> <Namespace.Class.Method> <params.xml>");
                return 2;
            }
            string typeName = args[1].Substring(0, args[1].LastIndexOf('.'));
            string methodName = args[1].Substring(args[1].LastIndexOf('.') + 1);
            MethodInfo method = typeof(Utils.Utils).Assembly.GetType(typeName, true).GetMethod(methodName);
            if (method.GetParameters().Length == 2)
            {
                Console.WriteLine(method.Invoke(null, new object[] { args[0], File.ReadAllText(args[2]) }));
                return 0;
            }

            using (Connection.LinqCon = new DataConnection("SqlServer", args[0]))
            {
                Guid id = Guid.NewGuid();
                Connection.LinqCon.Insert(new Db.Model.Ceg.QueueParamter { Id = id, Paramter = File.ReadAllText(args[2]) });
                object result = method.Invoke(null, new object[] { id.ToString() });
                Console.WriteLine(result);
            }
            return 0;
        }
    }
}
