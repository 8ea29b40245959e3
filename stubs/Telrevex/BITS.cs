// Stand-in for Vanara.PInvoke.BITS (the Background Intelligent Transfer Service COM API of Windows;
// Vanara's BITS package is not served here). Only the members that Common.telrevex_filedownloader
// calls. A job downloads its file for real over HTTP(S) with HttpWebRequest, in the background,
// into a temporary file that Complete() moves to the job's local file, and reports to the
// IBackgroundCopyCallback as BITS does: JobModification on progress, then JobTransferred or
// JobError (an HTTP status gives an HRESULT of FACILITY_HTTP, e.g. 0x80190194 for 404).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Vanara.PInvoke
{
    public static partial class BITS
    {
        public enum BG_JOB_STATE { BG_JOB_STATE_QUEUED, BG_JOB_STATE_CONNECTING, BG_JOB_STATE_TRANSFERRING, BG_JOB_STATE_SUSPENDED, BG_JOB_STATE_ERROR, BG_JOB_STATE_TRANSIENT_ERROR, BG_JOB_STATE_TRANSFERRED, BG_JOB_STATE_ACKNOWLEDGED, BG_JOB_STATE_CANCELLED }
        public enum BG_JOB_TYPE { BG_JOB_TYPE_DOWNLOAD, BG_JOB_TYPE_UPLOAD, BG_JOB_TYPE_UPLOAD_REPLY }
        [Flags]
        public enum BG_NOTIFY : uint { BG_NOTIFY_JOB_TRANSFERRED = 1, BG_NOTIFY_JOB_ERROR = 2, BG_NOTIFY_DISABLE = 4, BG_NOTIFY_JOB_MODIFICATION = 8, BG_NOTIFY_FILE_TRANSFERRED = 16 }
        public enum BG_JOB_PROXY_USAGE { BG_JOB_PROXY_USAGE_PRECONFIG, BG_JOB_PROXY_USAGE_NO_PROXY, BG_JOB_PROXY_USAGE_OVERRIDE, BG_JOB_PROXY_USAGE_AUTODETECT }
        public enum BG_JOB_ENUM : uint { BG_JOB_ENUM_CURRENT_USER = 0, BG_JOB_ENUM_ALL_USERS = 1 }
        public enum BG_AUTH_TARGET { BG_AUTH_TARGET_SERVER = 1, BG_AUTH_TARGET_PROXY }
        public enum BG_AUTH_SCHEME { BG_AUTH_SCHEME_BASIC = 1, BG_AUTH_SCHEME_DIGEST, BG_AUTH_SCHEME_NTLM, BG_AUTH_SCHEME_NEGOTIATE, BG_AUTH_SCHEME_PASSPORT }
        public enum BG_ERROR_CONTEXT { BG_ERROR_CONTEXT_NONE, BG_ERROR_CONTEXT_UNKNOWN, BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER, BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION, BG_ERROR_CONTEXT_LOCAL_FILE, BG_ERROR_CONTEXT_REMOTE_FILE, BG_ERROR_CONTEXT_GENERAL_TRANSPORT, BG_ERROR_CONTEXT_REMOTE_APPLICATION }

        public struct BG_JOB_PROGRESS
        {
            public ulong BytesTotal;
            public ulong BytesTransferred;
            public uint FilesTotal;
            public uint FilesTransferred;
        }

        public struct BG_AUTH_CREDENTIALS
        {
            public BG_AUTH_TARGET Target;
            public BG_AUTH_SCHEME Scheme;
            public BG_AUTH_CREDENTIALS_UNION Credentials;

            public struct BG_AUTH_CREDENTIALS_UNION
            {
                public BG_BASIC_CREDENTIALS Basic;

                public struct BG_BASIC_CREDENTIALS
                {
                    public string UserName;
                    public string Password;
                }
            }
        }

        public interface IBackgroundCopyCallback
        {
            void JobTransferred(IBackgroundCopyJob pJob);
            void JobError(IBackgroundCopyJob pJob, IBackgroundCopyError pError);
            void JobModification(IBackgroundCopyJob pJob, uint dwReserved);
        }

        public interface IBackgroundCopyError
        {
            void GetError(out BG_ERROR_CONTEXT pContext, out HRESULT pCode);
            string GetErrorDescription(uint LanguageId);
        }

        public interface IBackgroundCopyJob
        {
            void AddFile(string RemoteUrl, string LocalName);
            void Resume();
            void Cancel();
            void Complete();
            BG_JOB_STATE GetState();
            BG_JOB_PROGRESS GetProgress();
            IBackgroundCopyError GetError();
            string GetDisplayName();
            void SetNotifyFlags(BG_NOTIFY val);
            void SetNotifyInterface(object Val);
            void SetNoProgressTimeout(uint Seconds);
            void SetProxySettings(BG_JOB_PROXY_USAGE ProxyUsage, string ProxyList, string ProxyBypassList);
        }

        public interface IBackgroundCopyJob2 : IBackgroundCopyJob
        {
            void SetCredentials(ref BG_AUTH_CREDENTIALS credentials);
        }

        public interface IEnumBackgroundCopyJobs
        {
            IBackgroundCopyJob[] Jobs { get; }
        }

        public interface IBackgroundCopyManager
        {
            void CreateJob(string DisplayName, BG_JOB_TYPE Type, out Guid pJobId, out IBackgroundCopyJob ppJob);
            IEnumBackgroundCopyJobs EnumJobs(BG_JOB_ENUM dwFlags);
        }

        public static IEnumerable<IBackgroundCopyJob> Enumerate(IEnumBackgroundCopyJobs jobs)
        {
            return jobs.Jobs;
        }

        /// <summary>The BITS queue of this process: the jobs not yet completed or cancelled.</summary>
        public class BackgroundCopyManager : IBackgroundCopyManager
        {
            internal static readonly List<IBackgroundCopyJob> Queue = new List<IBackgroundCopyJob>();

            public void CreateJob(string DisplayName, BG_JOB_TYPE Type, out Guid pJobId, out IBackgroundCopyJob ppJob)
            {
                pJobId = Guid.NewGuid();
                ppJob = new BackgroundCopyJob(DisplayName);
                lock (Queue) Queue.Add(ppJob);
            }

            public IEnumBackgroundCopyJobs EnumJobs(BG_JOB_ENUM dwFlags)
            {
                lock (Queue) return new JobList(Queue.ToArray());
            }

            private class JobList : IEnumBackgroundCopyJobs
            {
                public JobList(IBackgroundCopyJob[] jobs) { Jobs = jobs; }
                public IBackgroundCopyJob[] Jobs { get; }
            }
        }

        private class BackgroundCopyError : IBackgroundCopyError
        {
            private readonly BG_ERROR_CONTEXT context;
            private readonly HRESULT code;
            private readonly string description;

            public BackgroundCopyError(BG_ERROR_CONTEXT context, HRESULT code, string description)
            {
                this.context = context; this.code = code; this.description = description;
            }

            public void GetError(out BG_ERROR_CONTEXT pContext, out HRESULT pCode) { pContext = context; pCode = code; }
            public string GetErrorDescription(uint LanguageId) { return description; }
        }

        private class BackgroundCopyJob : IBackgroundCopyJob2
        {
            private readonly string displayName;
            private string remoteUrl, localName;
            private IBackgroundCopyCallback callback;
            private BG_NOTIFY notify = BG_NOTIFY.BG_NOTIFY_JOB_TRANSFERRED | BG_NOTIFY.BG_NOTIFY_JOB_ERROR;
            private IWebProxy proxy = WebRequest.DefaultWebProxy;
            private BG_JOB_PROGRESS progress;
            private volatile bool cancelled;
            private IBackgroundCopyError error;

            public BackgroundCopyJob(string displayName) { this.displayName = displayName; }

            private BG_JOB_STATE state = BG_JOB_STATE.BG_JOB_STATE_SUSPENDED;
            private string TempName => localName + ".bits.tmp";

            public void AddFile(string RemoteUrl, string LocalName) { remoteUrl = RemoteUrl; localName = LocalName; progress.FilesTotal = 1; }
            public BG_JOB_STATE GetState() { return state; }
            public BG_JOB_PROGRESS GetProgress() { return progress; }
            public IBackgroundCopyError GetError() { return error; }
            public string GetDisplayName() { return displayName; }
            public void SetNotifyFlags(BG_NOTIFY val) { notify = val; }
            public void SetNotifyInterface(object Val) { callback = Val as IBackgroundCopyCallback; }
            public void SetNoProgressTimeout(uint Seconds) { }

            public void SetProxySettings(BG_JOB_PROXY_USAGE ProxyUsage, string ProxyList, string ProxyBypassList)
            {
                if (ProxyUsage == BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY)
                    proxy = null;
                else if (ProxyUsage == BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_OVERRIDE)
                    proxy = new WebProxy(ProxyList);
            }

            public void SetCredentials(ref BG_AUTH_CREDENTIALS credentials)
            {
                if (credentials.Target == BG_AUTH_TARGET.BG_AUTH_TARGET_PROXY && proxy != null)
                    proxy.Credentials = new NetworkCredential(credentials.Credentials.Basic.UserName, credentials.Credentials.Basic.Password);
            }

            public void Resume()
            {
                if (remoteUrl == null)
                    throw new InvalidOperationException("The job has no file");
                state = BG_JOB_STATE.BG_JOB_STATE_CONNECTING;
                Task.Run(() => Transfer());
            }

            private void Transfer()
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(remoteUrl);
                    request.Proxy = proxy;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = File.Create(TempName))
                    {
                        progress.BytesTotal = response.ContentLength < 0 ? ulong.MaxValue : (ulong)response.ContentLength;
                        state = BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING;
                        byte[] buffer = new byte[65536];
                        int read;
                        while (!cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            progress.BytesTransferred += (ulong)read;
                            if ((notify & BG_NOTIFY.BG_NOTIFY_JOB_MODIFICATION) != 0)
                                callback?.JobModification(this, 0);
                        }
                    }
                    if (cancelled)
                        return;
                    progress.FilesTransferred = 1;
                    state = BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED;
                    if ((notify & BG_NOTIFY.BG_NOTIFY_JOB_TRANSFERRED) != 0)
                        callback?.JobTransferred(this);
                }
                catch (Exception ex)
                {
                    if (cancelled)
                        return;
                    HttpWebResponse response = (ex as WebException)?.Response as HttpWebResponse;
                    HRESULT code = response != null
                        ? new HRESULT(unchecked((int)(0x80190000u | (uint)response.StatusCode)))
                        : new HRESULT(ex.HResult);
                    error = new BackgroundCopyError(response != null ? BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_REMOTE_FILE : BG_ERROR_CONTEXT.BG_ERROR_CONTEXT_GENERAL_TRANSPORT, code, ex.Message);
                    state = BG_JOB_STATE.BG_JOB_STATE_ERROR;
                    if ((notify & BG_NOTIFY.BG_NOTIFY_JOB_ERROR) != 0)
                        callback?.JobError(this, error);
                }
            }

            public void Complete()
            {
                if (state != BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED)
                    throw new InvalidOperationException("The job is not transferred");
                if (File.Exists(localName))
                    File.Delete(localName);
                File.Move(TempName, localName);
                state = BG_JOB_STATE.BG_JOB_STATE_ACKNOWLEDGED;
                lock (BackgroundCopyManager.Queue) BackgroundCopyManager.Queue.Remove(this);
            }

            public void Cancel()
            {
                if (state == BG_JOB_STATE.BG_JOB_STATE_ACKNOWLEDGED || state == BG_JOB_STATE.BG_JOB_STATE_CANCELLED)
                    throw new InvalidOperationException("The job is already finished");
                cancelled = true;
                state = BG_JOB_STATE.BG_JOB_STATE_CANCELLED;
                lock (BackgroundCopyManager.Queue) BackgroundCopyManager.Queue.Remove(this);
                try { if (localName != null && File.Exists(TempName)) File.Delete(TempName); } catch (IOException) { }
            }
        }
    }
}
