// Stand-in for the PrivaRo backend web API: everything it stores, in memory, and the reference data
// it ships (Data/reference-data.json). Tests read the stored rows and the mails through the
// read-only copies below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BabyCareApi
{
    public class Store
    {
        internal readonly object Sync = new object();

        internal readonly List<UserRow> users = new List<UserRow>();
        internal readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        internal readonly List<BabyProfileRow> babyProfiles = new List<BabyProfileRow>();
        internal readonly List<RelationshipRow> relationships = new List<RelationshipRow>();
        internal readonly List<EventRow> events = new List<EventRow>();
        internal readonly List<InvitationRow> invitations = new List<InvitationRow>();
        internal readonly List<ScheduleRow> schedules = new List<ScheduleRow>();
        internal readonly List<MilestoneRow> milestones = new List<MilestoneRow>();
        internal readonly List<PlayedGameRow> playedGames = new List<PlayedGameRow>();
        internal readonly List<ErrorRow> errors = new List<ErrorRow>();
        internal readonly List<ContactUsRow> contactMessages = new List<ContactUsRow>();
        internal readonly List<Mail> mails = new List<Mail>();
        internal readonly Dictionary<string, List<string>> pushTags = new Dictionary<string, List<string>>();

        private Store(ReferenceData reference)
        {
            Reference = reference;
        }

        /// <summary>
        /// Relationship types, ethnicities, tips, milestone titles, frequencies, games and
        /// documents (each document's PDF made at load).
        /// </summary>
        public ReferenceData Reference { get; }

        public IReadOnlyList<UserRow> Users => Copy(users);
        public IReadOnlyList<BabyProfileRow> BabyProfiles => Copy(babyProfiles);
        public IReadOnlyList<RelationshipRow> Relationships => Copy(relationships);
        public IReadOnlyList<EventRow> Events => Copy(events);
        public IReadOnlyList<InvitationRow> Invitations => Copy(invitations);
        public IReadOnlyList<ScheduleRow> Schedules => Copy(schedules);
        public IReadOnlyList<MilestoneRow> Milestones => Copy(milestones);
        public IReadOnlyList<PlayedGameRow> PlayedGames => Copy(playedGames);
        public IReadOnlyList<ErrorRow> Errors => Copy(errors);
        public IReadOnlyList<ContactUsRow> ContactMessages => Copy(contactMessages);

        /// <summary>
        /// Every e-mail the server would have sent, oldest first.
        /// </summary>
        public IReadOnlyList<Mail> Mails => Copy(mails);

        /// <summary>
        /// Push tags registered per installation id.
        /// </summary>
        public IReadOnlyDictionary<string, List<string>> PushTags
        {
            get
            {
                lock (Sync)
                    return pushTags.ToDictionary(p => p.Key, p => p.Value.ToList());
            }
        }

        /// <summary>
        /// Reads the reference data file of the folder (Data/reference-data.json beside the
        /// assembly when none is given).
        /// </summary>
        public static Store Load(string dataFolder = null)
        {
            dataFolder = dataFolder ?? Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "Data");
            string file = Path.Combine(dataFolder, "reference-data.json");
            var reference = JsonConvert.DeserializeObject<ReferenceData>(File.ReadAllText(file));
            foreach (DocumentRow document in reference.Documents)
                document.Pdf = Pdf.TextDocument(document.Title, document.Paragraphs);
            return new Store(reference);
        }

        internal static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        internal UserRow UserOfSession(string token)
        {
            string userId;
            if (string.IsNullOrEmpty(token) || !sessions.TryGetValue(token, out userId))
                return null;
            return users.FirstOrDefault(u => u.Id == userId);
        }

        internal RelationshipRow RelationshipOf(string userId, string babyProfileId)
        {
            return relationships.FirstOrDefault(r => r.UserId == userId && r.BabyProfileId == babyProfileId);
        }

        internal RelationshipTypeRow RelationshipType(string relationshipTypeId)
        {
            return Reference.RelationshipTypes.FirstOrDefault(t => t.Id == relationshipTypeId);
        }

        internal bool IsAdmin(string userId, string babyProfileId)
        {
            RelationshipRow relationship = RelationshipOf(userId, babyProfileId);
            return relationship != null && RelationshipType(relationship.RelationshipTypeId)?.IsAdmin == true;
        }

        /// <summary>
        /// Removes a profile with everything that belongs to it.
        /// </summary>
        internal void RemoveProfile(string babyProfileId)
        {
            babyProfiles.RemoveAll(b => b.Id == babyProfileId);
            relationships.RemoveAll(r => r.BabyProfileId == babyProfileId);
            events.RemoveAll(e => e.BabyProfileId == babyProfileId);
            invitations.RemoveAll(i => i.BabyProfileId == babyProfileId);
            schedules.RemoveAll(s => s.BabyProfileId == babyProfileId);
            milestones.RemoveAll(m => m.BabyProfileId == babyProfileId);
            playedGames.RemoveAll(p => p.BabyProfileId == babyProfileId);
        }

        /// <summary>
        /// "Sends" an e-mail: prints it on the console and keeps it.
        /// </summary>
        internal void SendMail(string to, string subject, string body, params MailAttachment[] attachments)
        {
            var mail = new Mail { To = to, Subject = subject, Body = body };
            mail.Attachments.AddRange(attachments.Where(a => a != null && a.Content != null));
            mails.Add(mail);

            Console.WriteLine($"[mail] To: {to}");
            Console.WriteLine($"[mail] Subject: {subject}");
            Console.WriteLine(body);
            foreach (MailAttachment attachment in mail.Attachments)
                Console.WriteLine($"[mail] Attachment: {attachment.FileName} ({attachment.Content.Length} bytes)");
        }

        private IReadOnlyList<T> Copy<T>(List<T> list)
        {
            lock (Sync)
                return list.ToList();
        }
    }
}
