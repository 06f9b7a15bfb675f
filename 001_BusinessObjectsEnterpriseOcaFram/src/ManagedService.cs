/*
 * Wraps one remote service stub for a session and runs calls on it by reflection, repairing the
 * stub when calls fail. invoke copies the state, the stub and a failover ticket under the
 * session's read lock, then calls that copy. On a recoverable failure it marks the service FAILED,
 * takes the session's write lock, invalidates the stub and asks the session to validate it again.
 * It then bumps the ticket so other threads notice the new stub, and retries up to a limit. The
 * session's reader-writer lock guards this object's state, and the methods marked as assuming a
 * lock expect the caller to hold the write lock. A service that cannot be repaired ends DEAD or
 * SUSPENDED with a recorded cause, is removed from the session, and that cause is rethrown
 * wrapped.
 */
namespace BusinessObjects.Enterprise.OcaFramework {

    using System;
    using System.Collections;
    using System.Reflection;

    using BusinessObjects.ThirdParty.OMG.CORBA;

    using BusinessObjects.Enterprise.Lib.Tracing;
    using System.Runtime.CompilerServices;

    /**
     * <p>
     * A managed service object
     * </p>
     */

    internal class ManagedService : IManagedService, IProxyHandler {

        private static ILogger LOG = TraceManager.getLogger(typeof(ManagedService).FullName);
        /// <summary>
        /// State values held in m_state; they belong to this class and are separate from the
        /// session's own state constants, even where the numbers coincide.
        /// </summary>
        private const int OK = 1;
        private const int INVALID = 2;					// state after disconnection
        private const int FAILED = 5;
        private const int DEAD = 6;
        private const int SUSPENDED = 7;
        /// <summary>
        /// Default retry limit for invoke when the context gives none; retries counts up from 0 and
        /// stops once it reaches this, so with 5 a call gets at most six attempts.
        /// </summary>
        private const int INVOKE_LOOP_INSANITY = 5;

        /// <summary>
        /// Gates the release of the old stub in invalidate; nothing in this class assigns it after
        /// initialization, so invalidate only drops the reference.
        /// </summary>
        private bool TESTS_ENABLED = false;

        private ServiceMgr m_mgr;
        private ManagedSession m_session;
        private string m_svc;
        private ServerSpec m_spec;
        private string m_id;

        /// <summary>
        /// Narrowed remote object that invoke calls through reflection; set to null by invalidate,
        /// kill, suspend and release, and rebuilt by validate.
        /// </summary>
        private object m_stub;
        private IStubHelper m_helper;
        private int m_state;

        /// <summary>
        /// Exception that invoke rethrows, wrapped, once it stops trying; set when a repair fails,
        /// or by kill and suspend.
        /// </summary>
        private Exception m_causeOfDeath;

        /// <summary>
        /// Incremented by invoke after each successful revalidation; invoke compares its own copy
        /// against this to detect that another thread already replaced the stub.
        /// </summary>
        private int m_failoverticket;

        /// <summary>
        /// Starts INVALID with no stub; validate must run under the session's write lock before
        /// invoke can use the service.
        /// </summary>
        public ManagedService(ServiceMgr mgr, ManagedSession session, string id, string svc,
                              ServerSpec spec, IStubHelper narrower)
        {
            m_mgr = mgr;
            m_session = session;
            m_svc = svc;
            m_spec = spec;
            m_helper = narrower;
            m_state = INVALID;
            m_id = id;
        }

        #region IManagedService Members
        public virtual string getSvc()
        {
            return m_svc;
        }

        public ServerSpec getSvr()
        {
            return m_spec;
        }

        public virtual object invoke(MethodInfo method, object[] args, IDictionary context)
        {
            int retries = 0;
            bool res;
            bool moreTry = true;
            int numofRetries = INVOKE_LOOP_INSANITY;
            // An absent key yields null from the dictionary, and a value that is not a boxed int
            // fails the cast, so in both cases the default of 5 is kept.
            if (context["NUM_OF_RETRIES"] != null)
            {
                try
                {
                    numofRetries = (int)context["NUM_OF_RETRIES"];
                }
                catch (Exception) { }
            }
            
            m_mgr.pulse();

            do
            {
                // get latest narrowed service object
                //
                int state;
                int ticket;
                object stub = new object();
                try
                {
                    // State, ticket and stub are copied together under the read lock so they
                    // describe one consistent generation of the stub.
                    m_session.LockRead();
                    try
                    {
                        m_session.checkValidity();
                    }
                    catch (OCAFrameworkException e)
                    {
                        // An expired or logged-off session surfaces as ManagedExpiredException
                        // before any call is made.
                        throw new ManagedExpiredException(e);
                    }
                    state = m_state;
                    ticket = m_failoverticket;
                    stub = m_stub;
                }
                finally
                {
                    m_session.ReleaseLock();
                }

                // invoke (SET MAX 5)
                //
                if (state == OK)
                {
                    try
                    {
                        // Arguments are written only when debug logging is on, although each is
                        // logged at info level.
                        if (LOG.isDebugEnabled())
                        {
                            LOG.debug("invoke(): invoking: " + method + ",retries=" +
                                 retries);
                            if (args != null)
                            {
                                for (int i = 0; i < args.Length; i++)
                                {
                                    object arg = args[i];

                                    LOG.info("invoke(): argument " + i + ":" + arg);
                                }
                            }
                        }

                        

                        // The snapshot is invoked, so a concurrent invalidation cannot swap the stub
                        // under this call.
                        object result = method.Invoke(stub, args);

                        return result;
                    }
                    catch (System.UnauthorizedAccessException e)
                    {
                        // Reflection failures are logged and not rethrown; with the state still OK
                        // and the ticket unchanged, control reaches the invalidate-and-revalidate
                        // path below and the call is retried.
                        LOG.error("invoke(): this should never happen", e);
                    }
                    catch (System.ArgumentException e)
                    {
                        LOG.error("invoke(): this should never happen", e);
                    }
                    catch (System.Reflection.TargetInvocationException e)
                    {
                        // The stub's own exception arrives wrapped by reflection; the innermost
                        // exception is what the helper judges for recoverability.
                        Exception ex = e.GetBaseException();
                        handleRecoverableException(ex, retries, numofRetries, ticket);
                    }
                    catch (Exception ex)
                    {
                        // A recoverable failure marks the service FAILED and falls through; any
                        // other exception leaves invoke unwrapped.
                        handleRecoverableException(ex, retries, numofRetries, ticket);
                    }
                }
                else if (m_state == DEAD)
                {
                    break;
                }

                // A changed ticket means another thread revalidated after the copy was taken, so
                // the call can be retried on the new stub without taking the write lock.
                if (state == OK)
                {
                    m_session.LockRead();
                    try
                    {
                        if (m_state == OK)
                        {
                            if (ticket != m_failoverticket)
                            {
                                res = true;
                            }
                            else
                                res = false;
                        }
                        else
                        {
                            res = false;
                        }
                    }
                    finally
                    {
                        m_session.ReleaseLock();
                    }
                }
                else
                {
                    res = false;
                }

                if (!res)
                {
                    // Reached when this thread may have to repair the stub itself; from here on,
                    // res true means a retry is worthwhile.
                    try
                    {
                        m_session.LockModify();

                        // This is checked again under the write lock, because another thread may
                        // have changed the state since the read lock was released. A FAILED call
                        // is invalidated and revalidated on this same pass.
                        if (m_state == OK || m_state == FAILED)
                        {
                            if (ticket == m_failoverticket)
                            {
                                try
                                {
                                    if (LOG.isInfoEnabled())
                                    {
                                        LOG.info("invoke(): Invalidating " + this);
                                    }
                                    // invalidate drops the stub and leaves the state INVALID, so
                                    // the block below revalidates it on this same pass.
                                    invalidate();

                                    m_state = INVALID;

                                    // A stateful service is not reconnected here: the throw lands
                                    // in the catch below, which marks it DEAD, records the error
                                    // and removes it from the session.
                                    if (m_helper.isStateful())
                                    {
                                        throw new OCAFrameworkException.CommunicationErrorException(m_spec.Name, null);
                                    }

                                }
                                catch (Exception e)
                                {
                                    // getRecoverState gives DEAD for stateful helpers and
                                    // SUSPENDED otherwise; a SUSPENDED service is still
                                    // revalidated just below.
                                    m_state = getRecoverState();
                                    m_causeOfDeath = e;

                                    LOG.fatal("invoke(): the service is dead " + this, e);
                                    m_session.Remove(this);
                                }
                            }
                            else
                            {
                                // Another thread has already revalidated, so the stub is fresh
                                // and the call is retried.
                                res = true;
                            }

                        }

                        if (m_state == INVALID || m_state == SUSPENDED)
                        {
                            int waittime = 0;
                            // The pause happens only when the key holds a positive int, in seconds
                            // (3 becomes 3000 ms), and it runs while this thread holds the
                            // session's write lock.
                            if (context["WAIT_SECONDS_BETWEEN_RETRIES"] != null)
                            {
                                try
                                {
                                    waittime = (int)context["WAIT_SECONDS_BETWEEN_RETRIES"];
                                }
                                catch (Exception) { }
                                if (waittime > 0)
                                {
                                    LOG.debug("Waiting " + waittime + " seconds before retrying");
                                    System.Threading.Thread.Sleep(waittime * 1000);
                                }
                            }

                            try
                            {
                                if (LOG.isInfoEnabled())
                                {
                                    LOG.info("invoke(): Validating " + this);
                                }
                                // The session chooses stateless or stateful validation, which ends
                                // by building a new stub; bumping the ticket afterwards tells
                                // threads holding the old ticket that the stub was replaced.
                                m_session.validate(this);

                                m_state = OK;
                                m_failoverticket++;
                                res = true;

                            }

                            catch (System.Exception e)
                            {
                                // A failed repair sets res to false, so the loop ends and the
                                // cause just recorded is rethrown.
                                m_state = getRecoverState();
                                m_causeOfDeath = e;
                                res = false;

                                LOG.fatal("invoke(): the service is dead", e);
                                m_session.Remove(this);
                            }
                        }

                    }
                    finally
                    {
                        m_session.ReleaseLock();
                    }

                    if (res)
                    {
                        // Even after a successful revalidation the caller may forbid retries, and
                        // this exception then reports that the call was not repeated.
                        if (!retryAllowed(context))
                            throw new ManagedServiceRetryException();

                        // If revalidation succeeds when the limit is already reached, the loop
                        // ends and the recorded cause, if any, is thrown.
                        if (retries < numofRetries)
                        {
                            moreTry = true;
                            retries++;
                        }
                        else
                        {
                            moreTry = false;
                        }
                    }
                    else
                    {
                        moreTry = false;
                    }
                }
            } while (moreTry);

            // Converts the recorded cause into the exception the caller sees: a logon failover
            // becomes ManagedExpiredException, anything else ManagedServiceFatalException. With no
            // recorded cause, throwing null raises NullReferenceException, which the second catch
            // wraps.
            try
            {
                throw m_causeOfDeath;
            }
            catch (OCAFrameworkException.LogonFailoverException e)
            {
                throw new ManagedExpiredException(e);
            }
            catch (Exception t)
            {
                throw new ManagedServiceFatalException(t);
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Decides whether invoke may go on: an exception the helper calls recoverable, while under
        /// the limit, marks the service FAILED; anything else is rethrown to invoke's caller.
        /// ticket is the generation of the stub that failed.
        /// </summary>
        private void handleRecoverableException(System.Exception ex, int retries, int numofRetries, int ticket)
        {
            if (m_helper.isRecoverable(ex) && (retries < numofRetries))
            {
                LOG.warn("invoke(): recoverable Exception", ex);
                // Set under the session's lock, and only while the failed stub is still current,
                // so the fresh OK state of another thread's revalidation is not overwritten.
                m_session.LockModify();
                try
                {
                    if (ticket == m_failoverticket)
                        m_state = FAILED;
                }
                finally
                {
                    m_session.ReleaseLock();
                }
            }
            else
            {
                LOG.warn("invoke(): irrecoverable Exception", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Retries are refused only when SERVICE_NO_RETRIES holds the string "True" exactly;
        /// string.Equals with an object argument is false for any non-string, so a boxed bool true
        /// does not block retries.
        /// </summary>
        private bool retryAllowed(IDictionary context)
        {
            return context["SERVICE_NO_RETRIES"] == null ||
                !Boolean.TrueString.Equals(context["SERVICE_NO_RETRIES"]);
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Used in log lines; shows the numeric state, service name, server name and the session's
        /// CMS and URI, with a fixed mask as the last field.
        /// </summary>
        override public string ToString()
        {
            return
                "ManagedService(" +
                m_state + "," +
                m_svc + ", " +
                m_spec.Name + ", " +
                m_session.Cms + ", " +
                m_session.Uri + ", " +
                "***" + ")";
        }
        #endregion

        // PACKAGE

        public virtual int getRecoverState()
        {
            // Stateful services end as DEAD, which invoke never revalidates; stateless ones end as
            // SUSPENDED, which a later invoke can revalidate.
            return m_helper.isStateful() ? DEAD : SUSPENDED;
        }

        //PACKAGE METHODS

        public string ID
        {
            get {return m_id;}
            // Changing the id re-keys the service in the session map: it is removed under its old
            // key, renamed, then stored under a key built from its current spec. The read lock is
            // given up before the write lock is taken, and the final ReleaseLock frees whichever
            // one is held.
            set
            {
                m_session.LockRead();
                try
                {
                    if (!m_id.Equals(value))
                    {
                        m_session.ReleaseLock();
                        m_session.LockModify();
                        m_session.removeService(this);
                        m_id = value;
                        m_session.putService(m_spec, this);
                    }
                }
                finally
                {
                    m_session.ReleaseLock();
                }
            }
        }

        public IStubHelper Helper
        {
            get { return m_helper; }
        }

        // ASSUME LOCKED
        internal virtual void invalidate()
        {
            // Caller holds the session's write lock; the ticket is not touched here, so invoke
            // bumps it after revalidation.
            if (TESTS_ENABLED)
                if (m_stub != null)
                    release();
            m_stub = null;
            m_state = INVALID;
        }

        // ASSUME LOCKED
        internal virtual void kill(Exception cause)
        {
            m_stub = null;
            m_state = DEAD;
            // A null cause is replaced by a CORBA UNKNOWN exception so that invoke always has a
            // cause to rethrow.
            m_causeOfDeath = (cause == null) ? new UNKNOWN() : cause;
        }

        // ASSUME LOCKED
        internal virtual void suspend(Exception cause)
        {
            m_stub = null;
            m_state = SUSPENDED;
            // Unlike kill, this leaves a state that a later invoke can revalidate.
            m_causeOfDeath = (cause == null) ? new UNKNOWN() : cause;
        }

        public virtual bool Dead
        {
            get {
                // The state is read under the session's read lock so it agrees with writers that
                // hold the write lock.
                m_session.LockRead();
                bool isDead = m_state == DEAD;
                m_session.ReleaseLock();
                return isDead;
            }
        }

        public virtual void terminate(Exception e)
        {
            // Marks the service DEAD and drops every key pointing at it in one write-locked step.
            m_session.LockModify();
            try
            {
                kill(e);
                m_session.Remove(this);
            }
            finally
            {
                m_session.ReleaseLock();
            }
        }

        /// <summary>
        /// Locks on this instance rather than on the session's lock; errors from the helper's
        /// release are ignored and the stub reference is cleared either way.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal virtual void release()
        {
            try
            {
                m_helper.release(m_stub);
            }
            catch (Exception)
            {}
            m_stub = null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal virtual void setSvc(string svc)
        {
            m_svc = svc;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal virtual void setSvr(ServerSpec svr)
        {
            m_spec = svr;
        }

        internal ManagedSession Session
        {
            get { return m_session; }
        }

        // ASSUME LOCKED
        internal virtual void validate()
        {
            // Asks the helper for the remote object using the session's URI and token, narrows it
            // and sets OK. A null object becomes ServiceNotFoundException and a CORBA system error
            // becomes CommunicationErrorException, and in both cases the state is left unchanged.
            LOG.assertLog(m_state == INVALID, "validate(): must be invald to be validated");

            try
            {
                BusinessObjects.ThirdParty.OMG.CORBA.Object obj = m_helper.getService(m_svc, m_spec, Uri, Token);
                if (obj == null)
                    throw new OCAFrameworkException.ServiceNotFoundException(m_svc, m_spec.Name);
                m_stub = m_helper.narrow(obj);

                m_state = OK;
            }
            catch (BusinessObjects.ThirdParty.OMG.CORBA.SystemException e)
            {
                LOG.warn("validate(): failed to narrow object", e);
                throw new OCAFrameworkException.CommunicationErrorException(m_spec.Name, e);
            }
        }

        #region IProxyHandler Members

        /// <summary>
        /// These proxy handler members expose this service's APS and the session's current URI and
        /// token, which change when the session logs on again.
        /// </summary>
        public string APS
        {
            get { return m_spec.APS; }
        }

        public string Uri
        {
            get { return m_session.Uri; }
        }

        public string Token
        {
            get { return m_session.Token; }
        }

        #endregion
    }
}
