// Stand-in for the local service, which cannot be had here: a console program that answers the
// library's requests from what it was told. LocalService.exe [project [controller ...]]
namespace LocalService
{
    using System;
    using System.Linq;
    using System.Threading;
    using CaoSQLExternalTriggerDispatcher.LocalSocket;

    public static class Program
    {
        public static void Main(string[] args)
        {
            var project = args.Length > 0 ? args[0] : "Project1";
            var controllers = args.Length > 1 ? args.Skip(1).ToArray() : new[] { "Controller1" };
            new StandInService(project, controllers).Start();
            Console.WriteLine("Stand-in service: project {0}, controllers {1}, port {2}; Ctrl+C stops it.",
                project, string.Join(", ", controllers), LocalSocketClient.GetServerPort());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
