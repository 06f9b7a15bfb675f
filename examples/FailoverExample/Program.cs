using System;
using System.Collections;
using BusinessObjects.Enterprise.OcaFramework;
using Stubs;

namespace FailoverExample
{
    /// <summary>
    /// Plays the library's caller: a cluster of an APS and two servers of one kind, a session,
    /// one service, and a call of its remote method with the command line's arguments. The first
    /// server goes down before the call, so the call fails over to the second.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ServiceMgr mgr = new ServiceMgr(new ServerSpec("aps1", "aps", "aps1", "cluster1"),
                                            new ServerSpec("server1", "report", "aps1", "cluster1"),
                                            new ServerSpec("server2", "report", "aps1", "cluster1"));
            ManagedSession session = new ManagedSession(mgr, new ManagedSessions(mgr), "aps1", "aps://aps1", "token");
            StubServers servers = new StubServers(false);

            ManagedService service = session.GetService("example", "echo",
                                                        new ServerSpec("server1", "report", "aps1", "cluster1"), servers);
            Console.WriteLine("Service on " + service.getSvr().Name + "; server1 goes down");
            servers.SetDown("server1", true);

            object result = service.invoke(typeof(RemoteService).GetMethod("Answer"), new object[] { args }, new Hashtable());
            Console.WriteLine(result);
            Console.WriteLine("Service now on " + service.getSvr().Name);
        }
    }
}
