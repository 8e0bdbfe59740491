// Stand-in for Unity Gaming Services (Core, Authentication, Relay): sign-in needs no server, and
// Relay allocations are small files in a folder under the system's temp directory, so that a second
// running copy of the game can join the code that the first one shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public bool IsSignedIn { get; private set; }
        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            IsSignedIn = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation { public Guid AllocationId { get; set; } }
    public class JoinAllocation : Allocation { }
}

namespace Unity.Services.Relay
{
    public readonly record struct RelayServerData(Guid AllocationId, string ConnectionType);

    public static class AllocationUtils
    {
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType) =>
            new RelayServerData(allocation.AllocationId, connectionType);
    }

    public class RelayService
    {
        private const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "relay-standin");
        public static RelayService Instance { get; } = new RelayService();

        public Task<Allocation> CreateAllocationAsync(int maxConnections) =>
            Task.FromResult(new Allocation { AllocationId = Guid.NewGuid() });

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            string code = new string(Enumerable.Range(0, 6).Select(_ => CodeLetters[Random.Shared.Next(CodeLetters.Length)]).ToArray());
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, code), allocationId.ToString());
            return Task.FromResult(code);
        }

        // Throws for an empty or unknown code, as the service does.
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            string file = Path.Combine(Folder, joinCode ?? "");
            if (string.IsNullOrEmpty(joinCode) || !joinCode.All(char.IsLetterOrDigit) || !File.Exists(file))
                throw new KeyNotFoundException($"no allocation has the join code '{joinCode}'");
            return Task.FromResult(new JoinAllocation { AllocationId = Guid.Parse(File.ReadAllText(file)) });
        }
    }
}
