using System;
using System.Collections;
using System.Reflection;
using BusinessObjects.Enterprise.OcaFramework;
using BusinessObjects.ThirdParty.OMG.CORBA;
using Stubs;
using Xunit;

namespace Tests
{
    public class SessionTests
    {
        private static readonly MethodInfo Answer = typeof(RemoteService).GetMethod("Answer");
        private static readonly MethodInfo Throw = typeof(RemoteService).GetMethod("Throw");

        /// <summary>
        /// The first spec is the APS. server1 and server2 share its cluster, which lets failover
        /// pick either one.
        /// </summary>
        private readonly ServiceMgr m_mgr = new ServiceMgr(new ServerSpec("aps1", "aps", "aps1", "cluster1"), Spec("server1"), Spec("server2"));
        private readonly StubServers m_servers = new StubServers(false);
        private readonly ManagedSession m_session;

        /// <summary>
        /// xUnit makes a new instance per test, so no cached service carries over between tests.
        /// </summary>
        public SessionTests()
        {
            m_session = new ManagedSession(m_mgr, new ManagedSessions(m_mgr), "aps1", "aps://aps1", "token");
        }

        private static ServerSpec Spec(string name)
        {
            return new ServerSpec(name, "report", "aps1", "cluster1");
        }

        private ManagedService Get(string id)
        {
            return m_session.GetService(id, "echo", Spec("server1"), m_servers);
        }

        private static object Call(ManagedService service, IDictionary context)
        {
            return service.invoke(Answer, new object[] { new[] { "hi" } }, context);
        }

        [Fact]
        public void GetServiceValidatesThenCachesAndNewIdsAreNumbered()
        {
            ManagedService service = Get("id");
            // The first call is answered by server1, the spec's server. A second lookup by the
            // same id returns the cached instance.
            Assert.Equal("hi (answered by server1)", Call(service, new Hashtable()));
            Assert.Same(service, Get("id"));

            ManagedService first = Get("NEW_ID");
            ManagedService second = Get("NEW_ID");
            // NEW_ID is never cached under that name: each lookup makes a fresh service, numbered
            // from und:0.
            Assert.Equal(new[] { "und:0", "und:1" }, new[] { first.ID, second.ID });
            Assert.NotSame(first, second);
        }

        [Fact]
        public void LbIdRedirectsEvenACachedRequestToTheNextServerInTurn()
        {
            ManagedService service = Get("LB_ID");
            ServerSpec spec = Spec("server2");
            // Asking for server2 under LB_ID still returns the cached service and rewrites the
            // caller's spec to server1, so the spec passed in also serves as an out value.
            Assert.Same(service, m_session.GetService("LB_ID", "echo", spec, m_servers));
            Assert.Equal("server1", spec.Name);
        }

        [Fact]
        public void RecoverableFailureFailsOverToAnotherServer()
        {
            ManagedService service = Get("id");
            m_servers.SetDown("server1", true);

            // With server1 down, the recoverable failure moves the call to server2, and the
            // service stays on server2 afterwards.
            Assert.Equal("hi (answered by server2)", Call(service, new Hashtable()));
            Assert.Equal("server2", service.getSvr().Name);
        }

        [Fact]
        public void RetriesAreBoundedThenTheOriginalExceptionOrNoneAtAll()
        {
            UNKNOWN failure = new UNKNOWN();
            Hashtable context = new Hashtable();
            // Two retries on top of the first attempt make three calls, after which the original
            // exception object is rethrown.
            context["NUM_OF_RETRIES"] = 2;
            Assert.Same(failure, Assert.Throws<UNKNOWN>(() => Get("id").invoke(Throw, new object[] { failure }, context)));
            Assert.Equal(3, m_servers.Calls);

            // With retries switched off by the string "True", only one call is made, and the
            // failure comes wrapped in ManagedServiceRetryException instead.
            context["SERVICE_NO_RETRIES"] = "True";
            Assert.Throws<ManagedServiceRetryException>(() => Get("id").invoke(Throw, new object[] { failure }, context));
            Assert.Equal(4, m_servers.Calls);
        }

        [Fact]
        public void CallThatFailsAfterAnotherCallFailedOverRetriesOnTheFreshStub()
        {
            Renumbered servers = new Renumbered();
            ManagedService service = m_session.GetService("id", "echo", Spec("server1"), servers);
            // Set after the lookup, so that stub 1's first call finds it and makes the nested
            // call.
            servers.Service = service;

            // Trace: the outer call runs on stub 1. Its nested call fails on stub 1 and fails over
            // to stub 2. The outer call then throws UNKNOWN and must retry on stub 2 rather than
            // look up a stub 3, so the answer is 2.
            Assert.Equal(2, service.invoke(Renumbered.Number, null, new Hashtable()));
        }

        [Fact]
        public void UpgradedLockDowngradesBackToTheReaderLock()
        {
            m_session.LockRead();
            m_session.LockUpgrade();
            m_session.LockDowngrade();
            m_session.ReleaseLock();
            // Downgrading leaves just the reader lock, so one release empties it and a second
            // release throws.
            Assert.Throws<ApplicationException>(() => m_session.ReleaseLock());
        }

        [Fact]
        public void IrrecoverableExceptionReachesTheCallerAsItIs()
        {
            InvalidOperationException failure = new InvalidOperationException();
            Assert.Same(failure, Assert.Throws<InvalidOperationException>(() => Get("id").invoke(Throw, new object[] { failure }, new Hashtable())));
            // An exception the stubs don't count as recoverable gets exactly one call and no
            // retry.
            Assert.Equal(1, m_servers.Calls);
        }

        [Fact]
        public void StatefulServiceDiesAndLeavesTheSessionsMap()
        {
            StubServers stateful = new StubServers(true);
            ManagedService service = m_session.GetService("id", "echo", Spec("server1"), stateful);
            // Marking server1 down after the lookup makes the next call fail on a stateful stub.
            stateful.SetDown("server1", true);

            ManagedServiceFatalException fatal = Assert.Throws<ManagedServiceFatalException>(() => Call(service, new Hashtable()));
            Assert.IsType<OCAFrameworkException.CommunicationErrorException>(fatal.InnerException);
            Assert.True(service.Dead);
            // The dead service has left the map, so the same key builds a new instance.
            Assert.NotSame(service, m_session.GetService("id", "echo", Spec("server1"), stateful));
        }

        [Fact]
        public void ExpiredSessionRevivesButLoggedOffSessionMustLogOnAgain()
        {
            ManagedService service = Get("id");
            m_session.Expire();
            Assert.Throws<ManagedExpiredException>(() => Call(service, new Hashtable()));
            // After expiry a call fails, but a lookup revives the session and returns the same
            // cached service, which then answers again.
            Assert.Same(service, Get("id"));
            Assert.Equal("hi (answered by server1)", Call(service, new Hashtable()));

            m_session.Logoff();
            Assert.Throws<ManagedExpiredException>(() => Call(service, new Hashtable()));
            // After logoff even the lookup fails and asks for a new logon.
            Assert.Throws<OCAFrameworkException.LogonFailoverException>(() => Get("id"));
        }

        [Fact]
        public void RemoveTerminateAndANewIdChangeWhatTheSessionHolds()
        {
            ManagedService removed = Get("a");
            m_session.Remove("a", "echo", Spec("server1"));
            Assert.NotSame(removed, Get("a"));

            ManagedService terminated = Get("b");
            terminated.terminate(new Exception("gone"));
            Assert.True(terminated.Dead);
            Assert.NotSame(terminated, Get("b"));

            ManagedService renamed = Get("c");
            // Changing ID re-keys the service, so a lookup by the new id on its current server
            // finds the same instance.
            renamed.ID = "d";
            Assert.Same(renamed, m_session.GetService("d", "echo", Spec(renamed.getSvr().Name), m_servers));
        }

        [Fact]
        public void ConnectionErrorKillsStatefulsAndSuspendsIrreplaceableStatelessServices()
        {
            // Services on the session's own APS, in no cluster, so none is redirected or replaced.
            ServerSpec lone = new ServerSpec("aps1", "aps", "aps1", "");
            ServiceMgr mgr = new ServiceMgr(lone);
            ManagedSession session = new ManagedSession(mgr, new ManagedSessions(mgr), "aps1", "aps://aps1", "token");
            StubServers stateful = new StubServers(true);
            ManagedService killed = session.GetService("s", "echo", new ServerSpec(lone), stateful);
            ManagedService suspended = session.GetService("t", "echo", new ServerSpec(lone), m_servers);
            Exception cause = new Exception("connection lost");

            Assert.Same(cause, Assert.Throws<OCAFrameworkException.CommunicationErrorException>(
                () => session.handleConnectionError(lone, cause)).InnerException);
            Assert.True(killed.Dead);
            Assert.NotSame(killed, session.GetService("s", "echo", new ServerSpec(lone), stateful));
            Assert.StartsWith("ManagedService(7,", suspended.ToString());
            // The manager now treats the lost server as invalid.
            Assert.False(mgr.isServerValid(lone));
        }
    }

    /// <summary>
    /// Servers whose stubs are numbered by lookup. The first stub fails every call, and its first
    /// call first makes a call of its own on the same service, which fails over to stub 2.
    /// </summary>
    internal class Renumbered : BusinessObjects.ThirdParty.OMG.CORBA.Object, IHelperFactory, IStubHelper
    {
        /// <summary>
        /// Found by name, so renaming GetNumber breaks this lookup.
        /// </summary>
        public static readonly MethodInfo Number = typeof(Renumbered).GetMethod("GetNumber");

        public ManagedService Service;
        private readonly Renumbered m_servers;
        private readonly int m_number;
        private int m_lookups;

        public Renumbered()
        {
            // The public instance is the factory and holds the shared Service slot. Every stub it
            // hands out points back to it.
            m_servers = this;
        }

        private Renumbered(Renumbered servers, int number)
        {
            m_servers = servers;
            m_number = number;
        }

        public int GetNumber()
        {
            ManagedService nested = m_servers.Service;
            // Cleared before use, so only the first call, on any stub, makes the nested call.
            m_servers.Service = null;
            if (nested != null)
                nested.invoke(Number, null, new Hashtable());
            // Stub 1 always throws UNKNOWN, which isRecoverable accepts, so the session may fail
            // over.
            if (m_number == 1)
                throw new UNKNOWN();
            return m_number;
        }

        public IStubHelper makeHelper() { return this; }
        public bool isStateful() { return false; }
        public bool isRecoverable(Exception e) { return e is UNKNOWN; }
        public void release(object stub) { }
        public object narrow(BusinessObjects.ThirdParty.OMG.CORBA.Object obj) { return obj; }

        public BusinessObjects.ThirdParty.OMG.CORBA.Object getService(string svc, ServerSpec spec, string uri, string token)
        {
            // Each lookup gives the next number, so a fresh lookup in place of a retry on the
            // current stub would show up as 3.
            return new Renumbered(this, ++m_lookups);
        }
    }
}
