/*
 * Holds one logon (its APS name, URI and token) together with the services opened through it, kept
 * in a map keyed by id, service name, server and group settings. One reader-writer lock guards the
 * session and its services' state, and ManagedService takes it through LockRead, LockModify and
 * ReleaseLock. GetService finds or creates services. Creation and later repairs go through
 * validateStatelessService or validateStatefulService, which can revalidate a server, log on again
 * to another APS with the token, re-key the map and invalidate the services on a failed server.
 * Expire and Logoff set states that checkValidity turns into a LogonFailoverException on the next
 * call.
 */
namespace BusinessObjects.Enterprise.OcaFramework
{

    using System;
    using System.Collections;
    using System.Threading;

    using BusinessObjects.Enterprise.Lib.Tracing;
    using BusinessObjects.Enterprise.Lib.Collections;
    using BusinessObjects.Enterprise.Lib.Holder;


    /// <summary>
    /// <p>
    /// A shared session object
    /// </p>
    /// </summary>
    internal class ManagedSession
    {

        private static ILogger LOG = TraceManager.getLogger(typeof(ManagedSession).FullName);

        /// <summary>
        /// Session states, separate from ManagedService's state values; only EXPIRED and LOGGED_OFF
        /// make checkValidity throw.
        /// </summary>
        private const int OK = 1;
        private const int INVALID = 2;
        private const int EXPIRED = 3;
        private const int LOGGED_OFF = 4;

        //all are private

        private Int32 m_state;
        private string m_aps;
        private string m_uri;
        private string m_token;

        /// <summary>
        /// Maps a ServiceKey (id, service name, server name, group, group mode) to a
        /// ManagedService; one service can sit under more than one key, such as the spec it was
        /// requested with and its own spec.
        /// </summary>
        private IDictionary m_services;

        /// <summary>
        /// ReaderWriterLock lets a thread holding the writer lock acquire it again, and treats a
        /// read request from that thread as another writer acquisition, counting each level. This
        /// is what lets methods marked as assuming the modify lock call LockModify again and
        /// balance it with their own ReleaseLock.
        /// </summary>
        private ReaderWriterLock m_rwlock;
        /// <summary>
        /// Holds the cookie returned by LockUpgrade for the matching LockDowngrade.
        /// </summary>
        private LockCookie m_lockCookie;
        /// <summary>
        /// Counter for the ids generated by NEW_ID requests.
        /// </summary>
        private int m_lastID;

        private ServiceMgr m_mgr;
        private ManagedSessions m_sessions;

        internal ManagedSession(ServiceMgr mgr, ManagedSessions sessions,
                                string aps, string uri, string token)
        {
            m_mgr = mgr;
            m_sessions = sessions;
            m_aps = aps;
            m_uri = uri;
            m_token = token;
            m_state = OK;
            m_services = new Hashtable();
            m_rwlock = new ReaderWriterLock();
        }

        /// <summary>
        /// Validating first rejects a logged-off session and turns an expired one back to OK.
        /// NEW_ID always creates a new service. Any other id is looked up under the read lock and,
        /// if missing, looked up again under the write lock before creating, since another thread
        /// may have created it between the two locks.
        /// </summary>
        public ManagedService GetService(string id, string svc, ServerSpec spec, IHelperFactory helper) // throws OCAFrameworkException
        {
            this.validate();
            // the session does not attempt to redirect if the requested service
            // is the very CMS portal to which it is connected.
            if (m_sessions.canRedirectServer(spec) && "LB_ID".Equals(id))
            {
                redirectServer(spec);
            }

            ManagedService ms = null;

            if ("NEW_ID".Equals(id))
            {
                this.LockModify();
                try
                {
                    // Post-increment: the first generated id is und:0, the next und:1.
                    id = "und:" + m_lastID++;

                    ms = newService(spec, id, svc, helper);
                }
                finally
                {
                    this.ReleaseLock();
                }

                return ms;
            }
            string server = spec.Name;
            int group = spec.Group;
            int groupMode = spec.GroupMode;

            this.LockRead();
            try
            {
                ms = getService(id, svc, server, group, groupMode);
            }
            finally
            {
                this.ReleaseLock();
            }

            if (ms != null)
            {
                return ms;
            }

            this.LockModify();
            try
            {
                ms = getService(id, svc, server, group, groupMode);
                if (ms != null)
                {
                    return ms;
                }

                ms = newService(spec, id, svc, helper);
            }
            finally
            {
                this.ReleaseLock();
            }

            LOG.assertNotNull(ms, "service");
            return ms;
        }

        /// <summary>
        /// Only EXPIRED is reset; OK and INVALID return unchanged, and LOGGED_OFF throws
        /// LogonFailoverException.
        /// </summary>
        private void validate()
        {
            this.LockRead();
            try
            {
                if (LoggedOff)
                {
                    throw new OCAFrameworkException.LogonFailoverException(m_aps, null);
                }

                if (!(Expired))
                {
                    return;
                }
            }
            finally
            {
                this.ReleaseLock();
            }

            this.LockModify();
            try
            {
                m_state = OK;
            }
            finally
            {
                this.ReleaseLock();
            }
        }

        private void redirectServer(ServerSpec spec)
        {
            // When redirecting a non-APS spec fails, it is retried once under the write lock. The
            // retry targets the session's APS if the spec named a different one and the session is
            // OK; otherwise it comes after ensureAPS has checked, and if needed replaced, the
            // session's APS. A failure for an APS spec is only logged. spec.APS is changed in
            // place.
            try
            {
                m_mgr.redirectServer(spec, m_uri);
                m_sessions.setServerRedirected(true);
            }
            catch (OCAFrameworkException redirectException)
            {
                if (!("aps".Equals(spec.Kind)))
                {
                    this.LockModify();
                    try
                    {
                        // if the session APS is invalid, the session may be reconnected
                        // to a new APS insead of a redirect (which would fail anyway since
                        // the session APS is invalid).
                        if ((!m_aps.Equals(spec.APS)) && (m_state == OK))
                        {
                            spec.APS = m_aps;
                            // try again with the "correct" APS
                            m_mgr.redirectServer(spec, m_uri);
                        }
                        else
                        {
                            ensureAPS(spec);  // fails when all APS is down
                            spec.APS = m_aps;
                            m_mgr.redirectServer(spec, m_uri);
                        }
                        m_sessions.setServerRedirected(true);
                    }
                    catch (OCAFrameworkException redirectException2)
                    {
                        LOG.warn("(redirectServer:316): best effort", redirectException2);
                        throw redirectException2;
                    }
                    finally
                    {
                        this.ReleaseLock();
                    }
                }
                else
                {
                    LOG.warn("(redirectServer:322): this will happen only if all the CMSes dies. Ignore since it is best effort",
                             redirectException);
                    // fails when the CMS listed is not valid, aouch ignore
                }
            }

        }

        // ASSUME MODIFY LOCKED
        private void ensureAPS(ServerSpec spec)
        {
            // Builds an APS-kind spec named after the spec's APS. When the manager reports it
            // invalid, every service on that APS is invalidated, validateServer picks an APS and
            // logs on again with the token, and keys are rebuilt if the APS name changed; a valid
            // APS leaves everything as it is.
            ServerSpec cms = new ServerSpec(spec.APS, "aps", spec.APS, spec.Cluster);
            if (!m_mgr.isServerValid(cms))
            {
                invalidate(cms);

                // let the session find a new CMS
                string oldAPS = m_aps;
                validateServer(cms, m_uri);

                m_state = OK;
                m_sessions.validate(this);

                if (!oldAPS.Equals(m_aps))
                {
                    updateServiceMap();
                }

            }
        }

        // ASSUME MODIFY LOCKED!;
        internal virtual void invalidate(ServerSpec spec)
        {
            // Invalidates each service on the named server, or for an APS spec each service using
            // that APS, then marks the session INVALID so that the next stateless validation
            // revalidates the server.
            this.LockModify();
            try
            {
                if (LOG.isDebugEnabled())
                {
                    LOG.debug("Invalidating");
                }
                String serverName = spec.Name;
                String APS = spec.APS;
             
                IEnumerator i = m_services.GetEnumerator();
                while (i.MoveNext())
                {
                    ManagedService ms = (ManagedService)((DictionaryEntry)i.Current).Value;
                    if (serverName.Equals(ms.getSvr().Name) ||
                        ("aps".Equals(spec.Kind) && (ms.APS.Equals(APS))))
                    {
                        if (LOG.isDebugEnabled())
                        {
                            LOG.debug("Invalidated " + ms);
                        }
                        ms.invalidate();
                    }
                }
                m_state = INVALID;
                m_sessions.invalidate(spec, this);
            }
            finally
            {
                this.ReleaseLock();
            }
        }

        // ASSUME MODIFY LOCKED!;
        private void newStatefulService(ManagedService managed)
        {
            // Re-registers a stateful service: all its keys are dropped and a direct validate is
            // tried. On failure, validateStatefulService verifies the server first and throws if
            // that also fails; on success the service is stored under its current key.
            this.LockModify();
            try
            {
                Remove(managed);
                try
                {
                    managed.validate();
                }
                catch (Exception e)
                {
                    LOG.warn("(newStatefulService:397): fail to validate server, spec:" + managed.getSvr(),
                             e);
                    validateStatefulService(managed);
                }
                putService(managed);
            }
            finally
            {
                this.ReleaseLock();
            }

        }

        // ASSUME MODIFY LOCKED!;
        private void validateStatefulService(ManagedService managed)
        {
            // Verifies the server, then under the write lock re-keys and validates the service;
            // any failure goes to handleConnectionError, which always throws.
            ServerSpec spec = managed.getSvr();
            // DO NOT DO any Locking while verifying the server, since it is slow
            m_mgr.verifyServerStatus(spec, m_uri);

            this.LockModify();

            try
            {
                removeService(managed);

                managed.validate();
                putService(managed);
            }
            catch (Exception e)
            {
                handleConnectionError(spec, e);
            }
            finally
            {
                this.ReleaseLock();
            }

        }

        internal void handleConnectionError(ServerSpec spec, Exception e)
        {
            // Applies a server failure to every service with that server name: stateful ones are
            // killed and removed, stateless ones on a non-replaceable server are suspended, and
            // stateless ones on a replaceable server are left untouched. The manager is told to
            // invalidate the server, and the method always ends by throwing
            // CommunicationErrorException.
            LOG.warn("(handleConnectionError:1): validation failed, spec:" + spec, e);

            ArrayList failedStatefuls = new ArrayList();

            string svrName = spec.Name;

            // A snapshot of the keys is iterated so the map can be changed during the loop.
            Set shotKeys = new Set(m_services.Keys);
            IEnumerator i = shotKeys.GetEnumerator();

            while (i.MoveNext())
            {
                ManagedService ms = (ManagedService)m_services[i.Current];
                if (svrName.Equals(ms.getSvr().Name))
                {
                    if (ms.Helper.isStateful())
                    {
                        if (LOG.isDebugEnabled())
                        {
                            LOG.debug("(handleConnectionError:2):killing " + ms);
                        }
                        ms.kill(e);
                        failedStatefuls.Add(ms);
                    }
                    else if (!ms.getSvr().isReplaceable())
                    {
                        if (LOG.isDebugEnabled())
                        {
                            LOG.debug("(handleConnectionError:3):suspending " + ms);
                        }
                        ms.suspend(e);
                    }
                }
            }

            // Removal waits until the scan is done; Remove drops every key that points to the
            // service.
            foreach (ManagedService ms in failedStatefuls)
                Remove(ms);

            m_mgr.invalidateServer(spec, Uri);
            throw new OCAFrameworkException.CommunicationErrorException(spec.Name, e);
        }

        // ASSUME MODIFY LOCKED!;
        internal virtual void validate(ManagedService managed)
        {
            // APS-kind services take the stateless path even when their helper is stateful.
            if ("aps".Equals(managed.getSvr().Kind))
            {
                validateStatelessService(managed);
            }
            else if (managed.Helper.isStateful())
            {
                validateStatefulService(managed);
            }
            else
            {
                validateStatelessService(managed);
            }
        }

        // ASSUME MODIFY LOCKED!;
        private void validateStatelessService(ManagedService managed)
        {
            // Loops until the service validates or a second failure gives up. Example for server S
            // while the session is OK: a first failure invalidates S and the session, and the next
            // pass revalidates S. If that fails, spec becomes the session's APS and is
            // invalidated; the next pass revalidates the APS, logging on again, switches back to S
            // and loops. If S then fails once more, the exception is rethrown.
            ServerSpec spec = managed.getSvr();
            this.LockModify();
            try
            {
                if (LOG.isDebugEnabled())
                {
                    LOG.debug("Validating: " + managed);
                }

                // Session state at entry: only the first failure of an OK session invalidates the
                // spec, and later failures escalate to the APS or give up.
                bool sessionOK = (m_state == OK);

                bool redirected = false;

                while (true)
                {
                    try
                    {
                        // Server validation runs when the session is INVALID or a non-APS server
                        // is reported invalid; it works on a copy of spec, so the spec's name
                        // changes only through the renaming below.
                        if ((m_state == INVALID) || ((!("aps".Equals(spec.Kind))) && (!(m_mgr.isServerValid(spec)))))
                        {
                            string oldUri = managed.Uri;
                            string oldSvr = spec.Name;

                            string newSvr;

                            newSvr = validateServer(
                                         new ServerSpec(spec), oldUri);

                            // we need to update the service map if the name of the CMS in the managed changes
                            // this will help us when the machine/host name case is used and in general the
                            // name of the CMS changes.
                            if (!oldSvr.Equals(newSvr))
                            {
                                // For an APS the whole map is re-keyed against the session's new
                                // APS. For another server, which here is always the service's own
                                // spec, only this service's key is dropped and its spec renamed,
                                // and putService below stores it under the new name.
                                if ("aps" == spec.Kind)
                                {
                                    updateServiceMap();
                                }
                                else
                                {
                                    removeService(managed);
                                    spec.Name = newSvr;
                                }
                            }
                            // After an escalation to the APS, spec is no longer the service's own;
                            // once the APS is repaired, the loop goes back to revalidate the
                            // service's server.
                            if (spec != managed.getSvr())
                            {
                                spec = managed.getSvr();
                                continue;
                            }
                        }
                        // The session returns to OK and notifies its owner before the service
                        // itself is validated.
                        if (m_state == INVALID)
                        {
                            m_state = OK;

                            m_sessions.validate(this);
                        }
                        managed.validate();
                        putService(managed);
                        break;
                    }
                    catch (OCAFrameworkException fe)
                    {
                        if (sessionOK)
                        {
                            // invalidate marks the session INVALID, so the next pass takes the
                            // server-validation branch.
                            invalidate(spec);
                            sessionOK = false;
                        }
                        else
                        {
                            // APS failed

                            // this condition is needed because if no APS is available the session would
                            // invalidate the APS again and again
                            if (("aps" == spec.Kind) || redirected)
                            {
                                throw fe;
                            }
                            else
                            {
                                spec = new ServerSpec(spec.APS, "aps", spec.APS, spec.Cluster);
                                invalidate(spec);
                                redirected = true;
                            }

                        }
                    }

                }
            }
            finally
            {
                this.ReleaseLock();
            }
        }

        private void updateServiceMap()
        {
            // Points every service at the session's current APS and re-keys APS-kind services
            // under the new APS name; values are copied to a list first because the map changes
            // during the walk.
            IEnumerator i = new ArrayList(m_services.Values).GetEnumerator();

            while (i.MoveNext())
            {
                ManagedService ms = (ManagedService)i.Current;
                ServerSpec spec = ms.getSvr();
                
                spec.APS = m_aps;
                if (spec.Kind.Equals("aps"))
                {
                    removeService(ms);
                    spec.Name = m_aps;

                    putService(ms);
                }
            }

        }

        // ASSUME MODIFY LOCKED!;
        public void Remove(ManagedService service)
        {
            this.LockModify();
            try
            {
                if (LOG.isDebugEnabled())
                {
                    LOG.debug("remove(): removing " + service);
                }
                // Collects every key that maps to this service and then removes them, since a
                // Hashtable cannot be changed while its keys are enumerated; a service that is not
                // in the map leaves it unchanged.
                ArrayList matched = new ArrayList();
                for (IEnumerator i = m_services.Keys.GetEnumerator(); i.MoveNext(); )
                {
                    ManagedService ms = (ManagedService)m_services[i.Current];
                    if (!(service.Equals(ms)))
                    {
                        continue;
                    }
                    matched.Add(i.Current);
                }

                foreach (Object o in matched)
                {
                    m_services.Remove(o);
                }
            }
            finally
            {
                this.ReleaseLock();
            }
        }

        // ASSUME NO LOCKS
        public void Remove(String id, String svc, ServerSpec spec)
        {
            // The read-locked check returns early when nothing matches; otherwise the lookup is
            // repeated under the write lock, since another thread may have removed the service in
            // between.
            string server = spec.Name;
            int group = spec.Group;
            int groupMode = spec.GroupMode;

            // lots of lying here, get out fast
            LockRead();
            try
            {
                if (getService(id, svc, server, group, groupMode) == null)
                {
                    return;
                }
            }
            finally
            {
                ReleaseLock();
            }

            // let's do the hard part
            LockModify();
            try
            {
                ManagedService managed = getService(id, svc, server, group, groupMode);
                if (managed != null)
                {
                    Remove(managed);
                }
            }
            finally
            {
                ReleaseLock();
            }
        }

        // ASSUME MODIFY LOCKED
        private string validateServer(ServerSpec spec, string uri)
        {

            // The manager validates the server and returns its name. For an APS spec the session
            // adopts that name and, if it holds a non-empty token, logs on again through it, with
            // the holders returning the new URI and token. Equals and GetHashCode use the APS and
            // URI, so these assignments change the session's identity.
            String server = m_mgr.validateServer(spec, uri);
            if (spec.Kind == "aps")
            {
                m_aps = server;
                if (m_token.Length > 0)
                {
                    FailoverLogonService fls = new FailoverLogonService();
                    StringHolder uriHolder = new StringHolder(m_uri);
                    StringHolder tokenHolder = new StringHolder(m_token);
                    fls.logonWithToken(m_aps, m_token, uriHolder, tokenHolder);

                    if (LOG.isDebugEnabled())
                    {
                        LOG.debug("Reconnecting: " + this);
                    }

                    m_uri = uriHolder.get();
                    m_token = tokenHolder.get();

                    if (LOG.isDebugEnabled())
                    {
                        LOG.debug("Reconnected: " + this);
                    }
                }
            }

            return server;
        }

        public void LockRead()
        {
            // Both lock calls wait with no timeout.
            m_rwlock.AcquireReaderLock(Timeout.Infinite);
        }

        public void LockModify()
        {
            m_rwlock.AcquireWriterLock(Timeout.Infinite);
        }

        public void LockUpgrade()
        {
            m_lockCookie = m_rwlock.UpgradeToWriterLock(Timeout.Infinite);
        }

        public void LockDowngrade()
        {
            m_rwlock.DowngradeFromWriterLock(ref m_lockCookie);
        }

        public void ReleaseLock()
        {
            // Releases one level of whichever lock this thread holds; a read request counted as a
            // writer acquisition is released as a writer level. Calling this with no lock held
            // throws ApplicationException.
            if (m_rwlock.IsReaderLockHeld)
            {
                m_rwlock.ReleaseReaderLock();
            }
            else if (m_rwlock.IsWriterLockHeld)
            {
                m_rwlock.ReleaseWriterLock();
            }
            else
            {
                throw new ApplicationException("no lock held");
            }

        }

        public override Boolean Equals(Object obj)
        {
            bool equals;

            // Sessions match on APS and URI only, ignoring token and state; GetHashCode sums the
            // same two fields' hashes, which keeps it consistent with Equals.
            if (this == obj)
            {
                equals = true;
            }
            else if (obj is ManagedSession)
            {
                ManagedSession session = (ManagedSession)obj;
                equals = ((m_aps.Equals(session.m_aps)) && (m_uri.Equals(session.m_uri)));
            }
            else
            {
                equals = false;
            }

            return equals;
        }

        override public Int32 GetHashCode()
        {
            return m_aps.GetHashCode() + m_uri.GetHashCode();
        }

        ///<summary> Private Methods</summary>

        private void putService(ManagedService service)
        {
            // Keys the service by its own id, name and spec; an existing entry with the same key
            // is replaced.
            ServiceKey key = new ServiceKey(service.ID, service.getSvc(), service.getSvr().Name, string.Empty, string.Empty,
                                            service.getSvr().Group, service.getSvr().GroupMode);
            m_services[key] = service;
        }

        // PACKAGE METHODS
        internal virtual void putService(ServerSpec spec, ManagedService service)
        {
            // Keys by the given spec instead of the service's own, which lets newService register
            // it under the spec the caller asked for.
            ServiceKey key = new ServiceKey(service.ID, service.getSvc(), spec.Name, string.Empty, string.Empty,
                                            spec.Group, spec.GroupMode);
            m_services[key] = service;
        }

        // PACKAGE METHODS
        internal virtual ManagedService removeService(ManagedService service)
        {
            // Builds the key from the service's current id and spec, so it must be called before
            // either changes. The assertion runs only in debug builds; elsewhere an absent key
            // returns null and removes nothing.
            ServiceKey key = new ServiceKey(service.ID, service.getSvc(), service.getSvr().Name, string.Empty, string.Empty,
                                            service.getSvr().Group, service.getSvr().GroupMode);
            ManagedService ms = (ManagedService)m_services[key];
            System.Diagnostics.Debug.Assert(!(ms == null));

            m_services.Remove(key);
            return ms;
        }

        private ManagedService getService(string id, string service, string server, int group, int groupMode)
        {
            // Returns null when no service has this key.
            ServiceKey key = new ServiceKey(id, service, server, string.Empty, string.Empty, group, groupMode);

            return (ManagedService)m_services[key];
        }

        /// <summary>
        /// Creates, registers and validates a service. orig keeps the spec as requested, since
        /// redirectServer may rewrite spec.APS. The service gets its own copy of the spec and is
        /// stored before validation because validateStatelessService may remove it by key; on
        /// success it is also stored under orig. On failure all its keys are removed;
        /// OCAFrameworkException, SystemException and ApplicationException are rethrown, while any
        /// other exception is logged and the unregistered service is returned.
        /// </summary>
        private ManagedService newService(ServerSpec spec, string id, string svc, IHelperFactory helper)
        {
            // no valid service
            ServerSpec orig = new ServerSpec(spec);

            if (m_sessions.canRedirectServer(spec))
            {
                redirectServer(spec);
            }

            // may still be invalid, but at this point there's
            // no choice other than creating it and validating it
            ManagedService managed = new ManagedService(m_mgr, this, id, svc, new ServerSpec(spec), helper.makeHelper());
            putService(managed);
            try
            {
                validateStatelessService(managed);

                putService(orig, managed);

            }
            catch (Exception t)
            {
                Remove(managed);

                if (t is OCAFrameworkException)
                {
                    LOG.warn("get(): failed to validate new service, svc=" + svc +
                             ",spec=" + spec + ",aps=" + m_aps + ",uri=" + m_uri, t);
                    throw t;
                }
                else if (t is SystemException)
                {
                    LOG.warn("get(): failed to validate new service, svc=" + svc +
                             ",spec=" + spec + ",aps=" + m_aps + ",uri=" + m_uri, t);
                    throw t;
                }
                else if (t is ApplicationException)
                {
                    LOG.warn("get(): failed to validate new service, svc=" + svc +
                             ",spec=" + spec + ",aps=" + m_aps + ",uri=" + m_uri, t);
                    throw t;
                }
                else
                {
                    LOG.error("get(): should never happen, msg=" + t.Message, t);
                }
            }
            return managed;
        }

        internal void Expire()
        {
            // The state is checked under the read lock and the write lock is taken only if a
            // change is needed; an already expired session is left alone.
            this.LockRead();

            if (Expired)
            {
                this.ReleaseLock();
                return;
            }

            this.ReleaseLock();
            this.LockModify();

            if (m_state != EXPIRED)
            {
                m_state = EXPIRED;
            }
            this.ReleaseLock();
        }

        internal void Logoff()
        {
            // Same pattern as Expire; a logged-off session makes validate and checkValidity throw
            // LogonFailoverException.
            this.LockRead();

            if (LoggedOff)
            {
                this.ReleaseLock();
                return;
            }
            this.ReleaseLock();
            this.LockModify();

            if (m_state != LOGGED_OFF)
            {
                m_state = LOGGED_OFF;
            }
            this.ReleaseLock();
        }

        internal virtual void checkValidity()
        {
            // Takes no lock itself; ManagedService.invoke calls it while holding the read lock.
            if (Expired || LoggedOff)
            {
                throw new OCAFrameworkException.LogonFailoverException(m_aps, null);
            }
        }

        public string Cms
        {
            get { return m_aps; }
        }

        public string Uri
        {
            get { return m_uri; }
        }

        public string Token
        {
            get { return m_token; }
        }

        public bool Expired
        {
            get { return (m_state == EXPIRED); }
        }

        public bool LoggedOff
        {
            get { return (m_state == LOGGED_OFF); }
        }

        internal virtual bool Valid
        {
            // True only in OK; INVALID, EXPIRED and LOGGED_OFF all count as not valid.
            get { return m_state == OK; }
        }

    }

}
