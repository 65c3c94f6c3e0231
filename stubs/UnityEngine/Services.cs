// Stand-ins for the outside services: sign-in and the game service (Social and the Google Play
// Games plugin), the store (Unity IAP), ads (Unity Ads), and two small plugins (a pixel-perfect
// camera and a vector extension). Data lives in memory for the run; no network.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IScore
    {
        string leaderboardID { get; set; }
        long value { get; set; }
        string userID { get; }
        DateTime date { get; }
        int rank { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        void ReportProgress(Action<bool> callback);
    }

    public enum UserScope { Global, FriendsOnly }

    public enum TimeScope { Today, Week, AllTime }

    public struct Range
    {
        public int from;
        public int count;
        public Range(int fromValue, int valueCount) { from = fromValue; count = valueCount; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { get; set; }
        TimeScope timeScope { get; set; }
        Range range { get; set; }
        IScore[] scores { get; }
        IScore localUserScore { get; }
        void SetUserFilter(string[] userIDs);
        void LoadScores(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser { get { return GameService.LocalUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback) { callback(GameService.Report(score, board)); }

        public static ILeaderboard CreateLeaderboard() { return new GameService.Leaderboard(); }

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            // Only IDs that signed in during this run are found and any other ID is dropped,
            // whereas Social asks the service for them; the callback runs before LoadUsers
            // returns.
            callback(userIDs.Where(GameService.Users.ContainsKey).Select(u => (IUserProfile)GameService.Users[u]).ToArray());
        }

        public static IAchievement CreateAchievement() { return new GameService.Achievement(); }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            var mine = GameService.LocalUser.authenticated && GameService.Achievements.TryGetValue(GameService.LocalUser.id, out var stored)
                ? stored.Select(p => (IAchievement)new GameService.Achievement { id = p.Key, percentCompleted = p.Value }).ToArray()
                : new IAchievement[0];
            callback(mine);
        }
    }

    /// <summary>
    /// The sign-in and game-service stand-in. Sign-in succeeds only when GAME_SIGNIN_USER names
    /// the local user; scores and achievements are kept per user for the run.
    /// </summary>
    public static class GameService
    {
        public class Score : IScore
        {
            public string leaderboardID { get; set; }
            public long value { get; set; }
            public string userID { get; internal set; }
            public DateTime date { get; internal set; }
            public int rank { get; internal set; }
        }

        public class LocalProfile : ILocalUser
        {
            public string userName { get; private set; }
            public string id { get; private set; }
            public Texture2D image { get { return null; } }
            public bool authenticated { get { return id != null; } }

            public void Authenticate(Action<bool> callback)
            {
                var user = Environment.GetEnvironmentVariable("GAME_SIGNIN_USER");
                id = userName = string.IsNullOrEmpty(user) ? null : user;
                if (id != null) Users[id] = new PlayGamesUserProfile(user, user, null);
                callback(authenticated);
            }
        }

        public class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100; } }

            public void ReportProgress(Action<bool> callback)
            {
                if (!LocalUser.authenticated)
                {
                    callback(false);
                    return;
                }
                if (!Achievements.ContainsKey(LocalUser.id)) Achievements[LocalUser.id] = new Dictionary<string, double>();
                Achievements[LocalUser.id][id] = percentCompleted;
                callback(true);
            }
        }

        public class Leaderboard : ILeaderboard
        {
            private string[] _userFilter;
            public string id { get; set; }
            public UserScope userScope { get; set; }
            public TimeScope timeScope { get; set; } = TimeScope.AllTime;
            public UnityEngine.SocialPlatforms.Range range { get; set; } = new UnityEngine.SocialPlatforms.Range(1, 10);
            public IScore[] scores { get; private set; } = new IScore[0];
            public IScore localUserScore { get; private set; }

            public void SetUserFilter(string[] userIDs) { _userFilter = userIDs; }

            public void LoadScores(Action<bool> callback)
            {
                var ranked = Ranked(id, timeScope, userScope);
                localUserScore = ranked.FirstOrDefault(s => s.userID == LocalUser.id);
                scores = _userFilter != null
                    ? ranked.Where(s => _userFilter.Contains(s.userID)).ToArray()
                    : ranked.Skip(Math.Max(0, range.from - 1)).Take(range.count).ToArray();
                callback(scores.Length > 0);
            }
        }

        public static readonly LocalProfile LocalUser = new LocalProfile();
        public static readonly Dictionary<string, IUserProfile> Users = new Dictionary<string, IUserProfile>();
        public static readonly List<Score> Reported = new List<Score>();
        public static readonly Dictionary<string, Dictionary<string, double>> Achievements = new Dictionary<string, Dictionary<string, double>>();

        internal static bool Report(long value, string board)
        {
            if (!LocalUser.authenticated) return false;
            Reported.Add(new Score { leaderboardID = board, value = value, userID = LocalUser.id, date = DateTime.Now });
            return true;
        }

        /// <summary>Each user's best score on the board within the time scope, best first, ranked from 1.</summary>
        public static Score[] Ranked(string board, TimeScope time, UserScope users)
        {
            var since = time == TimeScope.Today ? DateTime.Today : time == TimeScope.Week ? DateTime.Now.AddDays(-7) : DateTime.MinValue;
            var best = Reported
                .Where(s => s.leaderboardID == board && s.date >= since && (users == UserScope.Global || s.userID == LocalUser.id))
                .GroupBy(s => s.userID)
                .Select(g => g.OrderByDescending(s => s.value).First())
                .OrderByDescending(s => s.value)
                .ToArray();
            return best.Select((s, i) => new Score { leaderboardID = board, value = s.value, userID = s.userID, date = s.date, rank = i + 1 }).ToArray();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesUserProfile : IUserProfile
    {
        /// <summary>
        /// avatarUrl is ignored and image stays null, whereas the plugin loads the avatar picture
        /// from that URL.
        /// </summary>
        public PlayGamesUserProfile(string displayName, string playerId, string avatarUrl)
        {
            userName = displayName;
            id = playerId;
        }

        public string userName { get; private set; }
        public string id { get; private set; }
        public UnityEngine.Texture2D image { get { return null; } }
    }

    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate() { return Instance; }

        /// <summary>
        /// The rows come from scores reported in this run and the callback runs before LoadScores
        /// returns, whereas the plugin fetches them from the service and answers later.
        /// </summary>
        public void LoadScores(string leaderboardId, BasicApi.LeaderboardStart start, int rowCount, BasicApi.LeaderboardCollection collection,
            BasicApi.LeaderboardTimeSpan timeSpan, Action<BasicApi.LeaderboardScoreData> callback)
        {
            var time = timeSpan == BasicApi.LeaderboardTimeSpan.Daily ? TimeScope.Today : timeSpan == BasicApi.LeaderboardTimeSpan.Weekly ? TimeScope.Week : TimeScope.AllTime;
            var ranked = UnityEngine.GameService.Ranked(leaderboardId, time, collection == BasicApi.LeaderboardCollection.Social ? UserScope.FriendsOnly : UserScope.Global);
            var player = ranked.FirstOrDefault(s => s.userID == UnityEngine.GameService.LocalUser.id);
            var first = start == BasicApi.LeaderboardStart.PlayerCentered && player != null ? Math.Max(0, player.rank - 1 - rowCount / 2) : 0;
            var rows = ranked.Skip(first).Take(rowCount).Cast<IScore>().ToArray();
            callback(new BasicApi.LeaderboardScoreData { Id = leaderboardId, Valid = rows.Length > 0, Scores = rows, PlayerScore = player });
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardStart { TopScores, PlayerCentered }

    public enum LeaderboardCollection { Public, Social }

    public enum LeaderboardTimeSpan { Daily, Weekly, AllTime }

    /// <summary>Only ever cast to its number by the scripts.</summary>
    public enum ResponseStatus { }

    public class LeaderboardScoreData
    {
        public string Id { get; internal set; }
        public bool Valid { get; internal set; }
        public IScore[] Scores { get; internal set; }
        public IScore PlayerScore { get; internal set; }
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum AppStore { NotSpecified, GooglePlay }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance(AppStore store = AppStore.NotSpecified) { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public string localizedTitle;
        public string localizedDescription = "";
        /// <summary>
        /// The price text is fixed, whereas Unity IAP fills the metadata from the store.
        /// </summary>
        public string localizedPriceString = "n/a";
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// Always true, whereas Unity IAP reports availability from the store.
        /// </summary>
        public bool availableToPurchase { get { return true; } }

        public Product(string id) : this(new ProductDefinition { id = id, storeSpecificId = id }) { }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedTitle = definition.id };
        }
    }

    public class ProductCollection
    {
        internal List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    /// <summary>
    /// The store stand-in: it lists the products the builder names, answers every purchase unpaid
    /// through OnPurchaseFailed and restores nothing.
    /// </summary>
    public static class UnityPurchasing
    {
        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            internal IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(Product product) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable); }

            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

            public void RestoreTransactions(Action<bool> callback) { callback(true); }
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { listener = listener };
            store.products.all.AddRange(builder.products.Select(d => new Product(d)));
            // OnInitialized is called before Initialize returns and initialization never fails
            // here, whereas Unity IAP initializes asynchronously and calls the listener once the
            // store answers.
            listener.OnInitialized(store, store);
        }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    /// <summary>The ads stand-in: plays no video and reports it finished.</summary>
    public static class Advertisement
    {
        public static bool isShowing { get { return false; } }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Advertisement shown: " + placementId);
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}

namespace AdvancedPixelCamera2D
{
    public class PixelPerfectCamera : UnityEngine.MonoBehaviour { }
}

namespace Doozy.Engine.Extensions
{
    public static class Vector3Extensions
    {
        public static UnityEngine.Vector2 xy(this UnityEngine.Vector3 v) { return new UnityEngine.Vector2(v.x, v.y); }
    }
}
