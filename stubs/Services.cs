// Stand-in for Unity Gaming Services: initialisation, anonymous sign-in and leaderboards, kept in memory
// for the life of the process. Each task is finished when it is returned. Written here from the game's
// calls; it is not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        internal static bool Initialized { get; private set; }

        public static Task InitializeAsync()
        {
            Initialized = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    /// <summary>
    /// The signed-in player, if any.
    /// </summary>
    public sealed class AuthenticationService
    {
        private static readonly AuthenticationService instance = new AuthenticationService();
        private readonly Dictionary<string, string> names = new Dictionary<string, string>();

        public static AuthenticationService Instance
        {
            get
            {
                if (!Core.UnityServices.Initialized)
                {
                    throw new InvalidOperationException("Unity Services have not been initialized: call UnityServices.InitializeAsync first");
                }
                return instance;
            }
        }

        public bool IsSignedIn => PlayerId != null;
        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            if (IsSignedIn)
            {
                throw new InvalidOperationException("The player is already signed in");
            }
            PlayerId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }

        public Task<string> UpdatePlayerNameAsync(string playerName)
        {
            RequireSignIn();
            names[PlayerId] = playerName;
            return Task.FromResult(playerName);
        }

        internal void RequireSignIn()
        {
            if (!IsSignedIn)
            {
                throw new InvalidOperationException("The player is not signed in");
            }
        }

        internal string NameOf(string playerId) => names.TryGetValue(playerId, out string name) ? name : null;
    }
}

namespace Unity.Services.Leaderboards
{
    public sealed class GetScoresOptions
    {
        public int? Limit { get; set; }
    }

    /// <summary>
    /// Boards by id, each keeping every player's best score.
    /// </summary>
    public sealed class LeaderboardsService
    {
        private static readonly LeaderboardsService instance = new LeaderboardsService();
        private readonly Dictionary<string, Dictionary<string, double>> boards = new Dictionary<string, Dictionary<string, double>>();

        public static LeaderboardsService Instance => instance;

        public Task<LeaderboardEntry> AddPlayerScoreAsync(string leaderboardId, double score)
        {
            AuthenticationService auth = AuthenticationService.Instance;
            auth.RequireSignIn();
            if (!boards.TryGetValue(leaderboardId, out var board))
            {
                boards[leaderboardId] = board = new Dictionary<string, double>();
            }
            if (!board.TryGetValue(auth.PlayerId, out double best) || score > best)
            {
                board[auth.PlayerId] = score;
            }
            return Task.FromResult(Ranked(leaderboardId).First(e => e.PlayerId == auth.PlayerId));
        }

        public Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options = null)
        {
            AuthenticationService.Instance.RequireSignIn();
            var results = Ranked(leaderboardId).Take(options?.Limit ?? 10).ToList();
            return Task.FromResult(new LeaderboardScoresPage { Results = results });
        }

        private IEnumerable<LeaderboardEntry> Ranked(string leaderboardId)
        {
            return boards.GetValueOrDefault(leaderboardId, new Dictionary<string, double>())
                .OrderByDescending(s => s.Value)
                .Select((s, rank) => new LeaderboardEntry
                {
                    PlayerId = s.Key,
                    PlayerName = AuthenticationService.Instance.NameOf(s.Key),
                    Rank = rank,
                    Score = s.Value
                });
        }
    }
}

namespace Unity.Services.Leaderboards.Models
{
    public sealed class LeaderboardEntry
    {
        public string PlayerId { get; set; }
        public string PlayerName { get; set; }
        public int Rank { get; set; }
        public double Score { get; set; }
    }

    public sealed class LeaderboardScoresPage
    {
        public List<LeaderboardEntry> Results { get; set; }
    }
}
