using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Uds.ClientEvents.Services;
using Evritra.Uds.ClientEvents.Utilities;

namespace Tests.EvritraUdsClientEvents
{
    /// <summary>Stands in for the policy and upload servers: answers from fields, records what was asked.</summary>
    internal sealed class FakeHttp : IHttpClient
    {
        public bool Online = true;
        public ManualResetEventSlim Gate;                   // when set, IsConnectedToInternet waits on it
        public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
        public HttpResult PolicyAnswer = new HttpResult(404, null);
        public Func<string, HttpResult> PostAnswer = _ => new HttpResult(200, "{}");
        public readonly List<string> SentEtags = new List<string>();
        public readonly List<string> Posts = new List<string>();

        public Task<HttpResult> MakeGetRequestAsync(Uri uri) => MakeGetRequestAsync(uri, null);

        public Task<HttpResult> MakeGetRequestAsync(Uri uri, string eTag)
        {
            SentEtags.Add(eTag);
            return Task.FromResult(PolicyAnswer);
        }

        public Task<HttpResult> PostAsync(Uri uri, string content)
        {
            Posts.Add(content);
            return Task.FromResult(PostAnswer(content));
        }

        public Task<string> GetEtagAsync(Uri uri) => Task.FromResult<string>(null);

        public bool IsConnectedToInternet()
        {
            Entered.Set();
            Gate?.Wait();
            return Online;
        }
    }

    internal sealed class FakeValidator : IValidator
    {
        public bool ValidateToken(string token) => true;
    }

    internal static class Temp
    {
        public static string Dir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "uds051-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
