// Test support: the API server stand-in started in-process with a test's seed, and API pointed at it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiServer;
using VRC.Core;
using Xunit;

namespace Security.Tests.Support
{
    /// <summary>
    /// API.BaseUrl and ApiCache are process-wide, so every test class that talks to the stand-in
    /// joins this collection: [Collection(StandInServer.Collection)]; its tests then run one at a time.
    /// </summary>
    [CollectionDefinition(Collection, DisableParallelization = true)]
    public sealed class StandInServer : IDisposable
    {
        public const string Collection = "StandInServer";

        readonly Server server;

        /// <summary>
        /// Starts the server on a free loopback port with the seed (path -> JSON value, "METHOD
        /// path" -> reply), points API at it and empties ApiCache.
        /// </summary>
        public StandInServer(string seedJson)
        {
            server = new Server(seedJson);
            server.Start();
            API.BaseUrl = server.Url;
            ApiCache.Clear();
        }

        /// <summary>
        /// What the server got, in order: method, path (no leading slash), query ("?..."), body.
        /// </summary>
        public IReadOnlyList<ServerRequest> Requests => server.Requests;

        /// <summary>
        /// Runs send with one callback to hand to OnSuccess and OnError alike, and waits (up to
        /// ten seconds) for it.
        /// </summary>
        public static Task<T> Call<T>(Action<Action<T>> send)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            send(result => done.TrySetResult(result));
            return done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        public void Dispose() => server.Dispose();
    }
}
