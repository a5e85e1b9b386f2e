// Stand-in for the online services' (TELLAVO) back end: the user accounts, player names, user-generated content and
// profile stat definitions it holds, and the tickets it issues at login.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace TELLAVOServer
{
    /// <summary>
    /// A piece of user-generated content as the services keep it.
    /// </summary>
    public sealed class Content
    {
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPublished { get; set; }
        public int PlatformId { get; set; }
        public string UserId { get; set; }
        public float AverageRating { get; set; }
        public string DataJson { get; set; }
    }

    /// <summary>
    /// A profile stat definition of one platform.
    /// </summary>
    public sealed class StatDefinition
    {
        public int PlatformId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Default { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// A ticket issued at login: whose it is, for which title and platform, and until when.
    /// </summary>
    public sealed class Ticket
    {
        public string Username { get; set; }
        public string Title { get; set; }
        public int PlatformId { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }

    /// <summary>
    /// What the stand-in holds. Safe to use from several request threads.
    /// </summary>
    public sealed class OnlineServicesStore
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _playerNames = new Dictionary<string, string>();
        private readonly List<Content> _contents = new List<Content>();
        private readonly List<StatDefinition> _stats = new List<StatDefinition>();
        private readonly Dictionary<string, Ticket> _tickets = new Dictionary<string, Ticket>();

        /// <summary>
        /// How long an issued ticket is accepted.
        /// </summary>
        public TimeSpan TicketLifetime { get; set; } = TimeSpan.FromHours(1);

        public void AddAccount(string username, string password)
        {
            lock (_sync) _passwords[username] = password;
        }

        public void AddPlayer(string userId, string userName)
        {
            lock (_sync) _playerNames[userId] = userName;
        }

        /// <summary>
        /// Adds content; content of the same type and id is replaced.
        /// </summary>
        public void AddContent(Content content)
        {
            lock (_sync)
            {
                _contents.RemoveAll(c => c.ContentType == content.ContentType && c.ContentId == content.ContentId);
                _contents.Add(content);
            }
        }

        public void AddStat(StatDefinition stat)
        {
            lock (_sync) _stats.Add(stat);
        }

        /// <summary>
        /// Issues a ticket when the user name and password match an account; null otherwise.
        /// </summary>
        public string Login(string username, string password, string title, int platformId)
        {
            lock (_sync)
            {
                string stored;
                if (username == null || !_passwords.TryGetValue(username, out stored) || stored != password)
                {
                    return null;
                }

                byte[] bytes = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(bytes);
                }

                string ticket = Convert.ToBase64String(bytes);
                _tickets[ticket] = new Ticket
                {
                    Username = username, Title = title, PlatformId = platformId,
                    ExpiresUtc = DateTime.UtcNow + TicketLifetime
                };
                return ticket;
            }
        }

        /// <summary>
        /// The ticket's details while it is accepted; null for an unknown or expired ticket.
        /// </summary>
        public Ticket FindTicket(string ticket)
        {
            lock (_sync)
            {
                Ticket found;
                return ticket != null && _tickets.TryGetValue(ticket, out found) && found.ExpiresUtc > DateTime.UtcNow
                    ? found : null;
            }
        }

        /// <summary>
        /// Content of the type with the given ids, in the order of the ids (unknown ids skipped),
        /// from offset, at most count items.
        /// </summary>
        public IList<Content> GetContent(string contentType, IEnumerable<string> contentIds, int offset, int count)
        {
            lock (_sync)
            {
                return contentIds
                    .Select(id => _contents.FirstOrDefault(c => c.ContentType == contentType && c.ContentId == id))
                    .Where(c => c != null)
                    .Skip(offset).Take(count)
                    .ToList();
            }
        }

        /// <summary>
        /// The player name of a user id; null when unknown.
        /// </summary>
        public string GetPlayerName(string userId)
        {
            lock (_sync)
            {
                string name;
                return userId != null && _playerNames.TryGetValue(userId, out name) ? name : null;
            }
        }

        public IList<StatDefinition> GetStats(int platformId)
        {
            lock (_sync)
            {
                return _stats.Where(s => s.PlatformId == platformId).OrderBy(s => s.Id).ToList();
            }
        }
    }
}
