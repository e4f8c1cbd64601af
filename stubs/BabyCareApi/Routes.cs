// Stand-in for the PrivaRo backend web API: every path the app calls, answered from what it stores.
// Paths match case-insensitively (ASP.NET Core routing) and Server drops a trailing "/".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BabyCareApi
{
    internal static class Routes
    {
        internal const string CallerKey = "BabyCareApi.Caller";

        /// <summary>
        /// Range upload paths: the kind they store and the array property of their body.
        /// </summary>
        private static readonly Dictionary<string, (EventKind Kind, string Items)> Ranges =
            new Dictionary<string, (EventKind, string)>(StringComparer.OrdinalIgnoreCase)
            {
                ["sleeptimerange"] = (EventKind.sleeptime, "Sleeps"),
                ["tummytimerange"] = (EventKind.tummytime, "Tummies"),
                ["nursingrange"] = (EventKind.nursing, "Nursings"),
                ["bottlerange"] = (EventKind.bottle, "Bottles"),
                ["solidrange"] = (EventKind.solid, "Solids"),
                ["bathtimerange"] = (EventKind.bath, "Baths"),
                ["diaperrange"] = (EventKind.diaper, "Diapers"),
            };

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            MapSignIn(app, store);
            MapReferenceData(app, store);
            MapProfiles(app, store);
            MapInvitations(app, store);
            MapEvents(app, store);
            MapSchedules(app, store);
            MapMilestones(app, store);
            MapMessages(app, store);
        }

        private static void MapSignIn(IEndpointRouteBuilder app, Store store)
        {
            // Client flow login: the body carries the sign-in service's token (an unsigned JWT whose
            // claims give oid, name and emails). The account is created on its first login.
            app.Post("/.auth/login/{provider}", async c =>
            {
                JObject body = await Object(c);
                string token = (string)(Field(body, "access_token") ?? Field(body, "id_token") ?? Field(body, "authenticationToken"));
                // App Service authentication has the named provider validate the token. This stub
                // does less: it ignores {provider} and only base64-decodes the token's payload
                // without checking its signature. Any token with an oid or sub claim, and no exp
                // already past, signs that account in.
                JObject claims = Claims(token);
                string objectId = (string)(claims?["oid"] ?? claims?["sub"]);
                if (string.IsNullOrEmpty(objectId))
                    throw Fail(401, "The token names no account.");
                long? expires = (long?)claims["exp"];
                if (expires.HasValue && DateTimeOffset.FromUnixTimeSeconds(expires.Value) < DateTimeOffset.UtcNow)
                    throw Fail(401, "The token has expired.");
                string email = (string)(claims["emails"]?.FirstOrDefault() ?? claims["email"] ?? claims["preferred_username"]);
                string name = (string)claims["name"] ?? email;

                lock (store.Sync)
                {
                    UserRow user = store.users.FirstOrDefault(u => u.ObjectId == objectId);
                    if (user == null)
                    {
                        user = new UserRow { Id = Store.NewId(), ObjectId = objectId };
                        store.users.Add(user);
                    }
                    user.UserName = name;
                    user.Email = email;

                    string session = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    store.sessions[session] = user.Id;
                    return Json(new JObject
                    {
                        ["authenticationToken"] = session,
                        ["user"] = new JObject { ["userId"] = user.Id },
                    });
                }
            });

            // The caller's own record.
            app.Get("/tables/user", c =>
            {
                lock (store.Sync)
                    return Json(Caller(c));
            });

            app.Put("/tables/user", async c =>
            {
                UserRow body = await Body<UserRow>(c);
                UserRow caller = Caller(c);
                if (body.Id != null && body.Id != caller.Id)
                    throw Fail(403, "A user can only change their own record.");
                lock (store.Sync)
                {
                    caller.UserName = body.UserName ?? caller.UserName;
                    caller.Email = body.Email ?? caller.Email;
                    caller.ContactMe = body.ContactMe;
                    return Json(caller);
                }
            });
        }

        private static void MapReferenceData(IEndpointRouteBuilder app, Store store)
        {
            ReferenceData reference = store.Reference;
            app.Get("/tables/tip", c => Json(reference.Tips));
            app.Get("/tables/milestonestitles", c => Json(reference.MilestoneTitles));
            app.Get("/tables/ethnicity", c => Json(reference.Ethnicities));
            app.Get("/tables/RelationshipType", c => Json(reference.RelationshipTypes));

            app.Get("/tables/tip/informationpdf", c =>
            {
                DocumentRow document = reference.Documents.First(d => d.Name == "Information");
                return Json(new JObject { ["Image"] = document.FileName, ["ImageStream"] = document.Pdf });
            });

            app.Get("/tables/agreementdocument/pdffile", c =>
            {
                int type = int.Parse(Query(c, "typeOfDocument") ?? "1", CultureInfo.InvariantCulture);
                DocumentRow document = reference.Documents.FirstOrDefault(d => d.TypeOfDocument == type);
                if (document == null)
                    throw Fail(404, $"There is no document of type {type}.");
                return Json(new JObject { ["pdfStream"] = document.Pdf });
            });

            // The PDFs themselves, where Locations.PRIVACY_POLICY_BLOB_PATH and
            // TERMS_CONDITIONS_BLOB_PATH point (no session needed).
            app.Get("/files/PDF/{fileName}", c =>
            {
                string fileName = Route(c, "fileName");
                DocumentRow document = reference.Documents.FirstOrDefault(d => string.Equals(d.FileName, fileName, StringComparison.OrdinalIgnoreCase));
                if (document == null)
                    throw Fail(404, $"There is no file {fileName}.");
                return Results.File(document.Pdf, "application/pdf");
            });

            // The game the caller has played least often for this baby.
            app.Get("/tables/Game", c =>
            {
                string babyProfileId = Query(c, "babyProfileId");
                string userId = Query(c, "userId") ?? Caller(c).Id;
                lock (store.Sync)
                {
                    GameRow game = reference.Games
                        .OrderBy(g => store.playedGames.Count(p => p.GameId == g.Id && p.UserId == userId && p.BabyProfileId == babyProfileId))
                        .FirstOrDefault();
                    return game == null ? Json(new JObject()) : Json(game);
                }
            });

            app.Post("/tables/playedgame", async c =>
            {
                PlayedGameRow played = await Body<PlayedGameRow>(c);
                played.Id = Store.NewId();
                played.UserId = played.UserId ?? Caller(c).Id;
                if (!reference.Games.Any(g => g.Id == played.GameId))
                    throw Fail(400, $"There is no game {played.GameId}.");
                lock (store.Sync)
                {
                    store.playedGames.Add(played);
                    return Json(played);
                }
            });
        }

        private static void MapProfiles(IEndpointRouteBuilder app, Store store)
        {
            // A new profile, with the caller's relationship; answers the new id as a JSON string.
            app.Post("/tables/BabyProfile", async c =>
            {
                JObject body = await Object(c);
                BabyProfileRow profile = body.ToObject<BabyProfileRow>();
                string typeId = FirstRelationship(body)?.RelationshipTypeId;
                if (store.RelationshipType(typeId) == null)
                    throw Fail(400, "The profile needs the caller's relationship type.");
                profile.Id = Store.NewId();
                lock (store.Sync)
                {
                    store.babyProfiles.Add(profile);
                    store.relationships.Add(new RelationshipRow { Id = Store.NewId(), UserId = Caller(c).Id, BabyProfileId = profile.Id, RelationshipTypeId = typeId });
                    return Json(profile.Id);
                }
            });

            // Changes a profile; the photo only when one is sent, and the caller's relationship
            // type when the body carries one.
            app.Put("/tables/BabyProfile", async c =>
            {
                JObject body = await Object(c);
                BabyProfileRow changes = body.ToObject<BabyProfileRow>();
                string id = Query(c, "id") ?? changes.Id;
                string typeId = FirstRelationship(body)?.RelationshipTypeId;
                lock (store.Sync)
                {
                    BabyProfileRow profile = Profile(store, id);
                    RelationshipRow relationship = Related(store, Caller(c), id);
                    profile.BabyName = changes.BabyName;
                    profile.DateOfBirth = changes.DateOfBirth;
                    profile.Gender = changes.Gender;
                    profile.Length = changes.Length;
                    profile.Weight = changes.Weight;
                    profile.EthnicityId = changes.EthnicityId;
                    profile.Zipcode = changes.Zipcode;
                    profile.ReturnWorkDate = changes.ReturnWorkDate;
                    if (changes.ImageStream != null)
                    {
                        profile.ImageStream = changes.ImageStream;
                        profile.Picture = changes.Picture;
                        profile.ImageType = changes.ImageType;
                    }
                    if (store.RelationshipType(typeId) != null)
                        relationship.RelationshipTypeId = typeId;
                    return Json(ProfileJson(profile, relationship));
                }
            });

            // The user's profiles, each with only that user's relationship.
            app.Get("/tables/BabyProfile/BabyProfileByUserId/{userId}", c =>
            {
                string userId = Route(c, "userId");
                if (userId != Caller(c).Id)
                    throw Fail(403, "A user can only list their own profiles.");
                lock (store.Sync)
                {
                    var profiles = new JArray();
                    foreach (RelationshipRow relationship in store.relationships.Where(r => r.UserId == userId))
                    {
                        BabyProfileRow profile = store.babyProfiles.FirstOrDefault(b => b.Id == relationship.BabyProfileId);
                        if (profile != null)
                            profiles.Add(ProfileJson(profile, relationship));
                    }
                    return Json(profiles);
                }
            });

            // An admin removes the whole profile; anyone else only their own relationship.
            app.Delete("/tables/babyprofile/{id}", c =>
            {
                string id = Route(c, "id");
                string userId = Query(c, "userId") ?? Caller(c).Id;
                if (userId != Caller(c).Id)
                    throw Fail(403, "A user can only remove their own link to a profile.");
                lock (store.Sync)
                {
                    Profile(store, id);
                    RelationshipRow relationship = Related(store, Caller(c), id);
                    if (store.IsAdmin(userId, id))
                        store.RemoveProfile(id);
                    else
                        store.relationships.Remove(relationship);
                    return Json(true);
                }
            });

            app.Get("/tables/Relationship/RelationshipBabyProfileId", c =>
            {
                string babyProfileId = Query(c, "babyProfileId");
                lock (store.Sync)
                {
                    var list = new JArray();
                    foreach (RelationshipRow relationship in store.relationships.Where(r => r.BabyProfileId == babyProfileId))
                    {
                        JObject json = RelationshipJson(store, relationship);
                        UserRow user = store.users.FirstOrDefault(u => u.Id == relationship.UserId);
                        json["User"] = user == null ? null : JObject.FromObject(user);
                        list.Add(json);
                    }
                    return Json(list);
                }
            });

            // Links the caller to a profile (accepting an invitation).
            app.Post("/tables/relationship", async c =>
            {
                RelationshipRow body = await Body<RelationshipRow>(c);
                UserRow caller = Caller(c);
                if (body.UserId != null && body.UserId != caller.Id)
                    throw Fail(403, "A user can only link themselves to a profile.");
                if (store.RelationshipType(body.RelationshipTypeId) == null)
                    throw Fail(400, $"There is no relationship type {body.RelationshipTypeId}.");
                lock (store.Sync)
                {
                    Profile(store, body.BabyProfileId);
                    RelationshipRow relationship = store.RelationshipOf(caller.Id, body.BabyProfileId);
                    if (relationship == null)
                    {
                        relationship = new RelationshipRow { Id = Store.NewId(), UserId = caller.Id, BabyProfileId = body.BabyProfileId };
                        store.relationships.Add(relationship);
                    }
                    relationship.RelationshipTypeId = body.RelationshipTypeId;
                    return Json(RelationshipJson(store, relationship));
                }
            });

            // Unlinks a user (body: the relationship): the user themselves or an admin of the baby.
            app.Delete("/tables/relationship", async c =>
            {
                RelationshipRow body = await Body<RelationshipRow>(c);
                UserRow caller = Caller(c);
                lock (store.Sync)
                {
                    RelationshipRow relationship = store.relationships.FirstOrDefault(r => body.Id != null && r.Id == body.Id)
                        ?? store.RelationshipOf(body.UserId, body.BabyProfileId);
                    if (relationship == null)
                        throw Fail(404, "There is no such relationship.");
                    if (relationship.UserId != caller.Id && !store.IsAdmin(caller.Id, relationship.BabyProfileId))
                        throw Fail(403, "Only an administrator of the profile can remove someone else.");
                    store.relationships.Remove(relationship);
                    return Json(true);
                }
            });
        }

        private static void MapInvitations(IEndpointRouteBuilder app, Store store)
        {
            // A new invitation gets a six-digit code that is mailed to the invited address.
            app.Post("/tables/Invitation", async c =>
            {
                InvitationRow body = await Body<InvitationRow>(c);
                UserRow caller = Caller(c);
                if (string.IsNullOrWhiteSpace(body.Email))
                    throw Fail(400, "The invitation needs an e-mail address.");
                if (store.RelationshipType(body.RelationshipTypeId) == null)
                    throw Fail(400, $"There is no relationship type {body.RelationshipTypeId}.");
                lock (store.Sync)
                {
                    Profile(store, body.BabyProfileId);
                    Related(store, caller, body.BabyProfileId);
                    var invitation = new InvitationRow
                    {
                        Id = Store.NewId(),
                        Code = NewCode(store),
                        Email = body.Email.Trim(),
                        UserId = caller.Id,
                        BabyProfileId = body.BabyProfileId,
                        IsActive = true,
                        RelationshipTypeId = body.RelationshipTypeId,
                    };
                    store.invitations.Add(invitation);
                    MailInvitation(store, invitation);
                    return Json(invitation);
                }
            });

            app.Post("/tables/Invitation/ReSendInvitation", async c =>
            {
                InvitationRow body = await Body<InvitationRow>(c);
                lock (store.Sync)
                {
                    InvitationRow invitation = store.invitations.FirstOrDefault(i => i.Id == body.Id && i.IsActive);
                    if (invitation == null)
                        throw Fail(404, "There is no such pending invitation.");
                    MailInvitation(store, invitation);
                    return Json(invitation);
                }
            });

            app.Get("/tables/Invitation/ActiveInvitation", c =>
            {
                string babyProfileId = Query(c, "babyProfileId");
                lock (store.Sync)
                    return Json(store.invitations.Where(i => i.BabyProfileId == babyProfileId && i.IsActive).ToList());
            });

            // The pending invitation with that code, or {} when there is none (unknown or used).
            app.Get("/tables/Invitation/InvitationByCode", c =>
            {
                string code = (Query(c, "Code") ?? string.Empty).Trim();
                lock (store.Sync)
                {
                    InvitationRow invitation = store.invitations.FirstOrDefault(i => i.IsActive && i.Code == code);
                    return invitation == null ? Json(new JObject()) : Json(invitation);
                }
            });

            // The invited user accepted it: the code is used up.
            app.Put("/tables/Invitation", async c =>
            {
                InvitationRow body = await Body<InvitationRow>(c);
                lock (store.Sync)
                {
                    InvitationRow invitation = store.invitations.FirstOrDefault(i => i.Id == body.Id);
                    if (invitation == null)
                        throw Fail(404, "There is no such invitation.");
                    invitation.IsActive = false;
                    return Json(invitation);
                }
            });

            app.Delete("/tables/Invitation", async c =>
            {
                InvitationRow body = await Body<InvitationRow>(c);
                lock (store.Sync)
                {
                    if (store.invitations.RemoveAll(i => i.Id == body.Id) == 0)
                        throw Fail(404, "There is no such invitation.");
                    return Json(true);
                }
            });
        }

        private static void MapEvents(IEndpointRouteBuilder app, Store store)
        {
            // Range uploads (/tables/SleepTimeRange and the six others): upsert by id, answer the
            // number of rows stored. Times without a zone are UTC (the app's local copy loses it).
            app.Post("/tables/{range}", async c =>
            {
                (EventKind Kind, string Items) range;
                if (!Ranges.TryGetValue(Route(c, "range"), out range))
                    throw Fail(404, $"There is no table {Route(c, "range")}.");
                JArray items = Field(await Object(c), range.Items) as JArray;
                if (items == null)
                    throw Fail(400, $"The body needs the array {range.Items}.");
                UserRow caller = Caller(c);
                lock (store.Sync)
                {
                    foreach (JToken item in items)
                    {
                        EventRow row = item.ToObject<EventRow>();
                        row.Kind = range.Kind;
                        row.Id = string.IsNullOrEmpty(row.Id) ? Store.NewId() : row.Id;
                        row.Start = Utc(row.Start);
                        row.End = Utc(row.End);
                        row.UserId = row.UserId ?? caller.Id;
                        store.events.RemoveAll(e => e.Id == row.Id);
                        store.events.Add(row);
                    }
                    return Json(items.Count);
                }
            });

            // A baby's events of one kind (idEvent: the app's EventTypeEnum number), oldest first,
            // each with the relationship name of the user who recorded it.
            app.Get("/tables/EventByBabyProfileId", c =>
            {
                string babyProfileId = Query(c, "babyProfileId");
                EventKind kind = Kind(Query(c, "idEvent"));
                lock (store.Sync)
                {
                    var list = new JArray();
                    foreach (EventRow e in store.events.Where(e => e.BabyProfileId == babyProfileId && e.Kind == kind).OrderBy(e => e.Start))
                    {
                        RelationshipRow relationship = store.RelationshipOf(e.UserId, e.BabyProfileId);
                        list.Add(new JObject
                        {
                            ["Id"] = e.Id,
                            ["Start"] = e.Start,
                            ["End"] = e.End,
                            ["Left"] = e.Left,
                            ["Right"] = e.Right,
                            ["Formula"] = e.Formula,
                            ["Amount"] = kind == EventKind.bottle ? e.BottleAmount : kind == EventKind.solid ? e.SolidAmount : 0,
                            ["Fruit"] = e.Fruit,
                            ["Veggie"] = e.Veggie,
                            ["Meat"] = e.Meat,
                            ["Other"] = e.Other,
                            ["Pee"] = e.Pee,
                            ["Poop"] = e.Poop,
                            ["RealtionshipType"] = relationship == null ? string.Empty : store.RelationshipType(relationship.RelationshipTypeId)?.RelationshipName ?? string.Empty,
                        });
                    }
                    return Json(list);
                }
            });

            app.Delete("/tables/DeleteEventId", c =>
            {
                string id = Query(c, "id");
                lock (store.Sync)
                {
                    if (store.events.RemoveAll(e => e.Id == id) == 0)
                        throw Fail(404, $"There is no event {id}.");
                    return Json(true);
                }
            });

            // One chart item per stored event of that kind, on the device's wall clock (UTC +
            // hourdiff, sent without a zone). Amount: minutes for sleep, tummy time and nursing;
            // ounces for bottle and solid; 1 for diaper and bath.
            app.Get("/tables/graphitem", c =>
            {
                string babyProfileId = Query(c, "babyprofileid");
                EventKind kind = Kind(Query(c, "eventtype"));
                double hourDiff = double.Parse((Query(c, "hourdiff") ?? "0").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
                lock (store.Sync)
                {
                    var list = new JArray();
                    foreach (EventRow e in store.events.Where(e => e.BabyProfileId == babyProfileId && e.Kind == kind).OrderBy(e => e.Start))
                    {
                        DateTime date = DateTime.SpecifyKind(e.Start.AddHours(hourDiff), DateTimeKind.Unspecified);
                        DateTime end = DateTime.SpecifyKind(e.End.AddHours(hourDiff), DateTimeKind.Unspecified);
                        DateTime saturday = date.Date.AddDays(((int)DayOfWeek.Saturday - (int)date.DayOfWeek + 7) % 7);
                        DateTime sunday = saturday.AddDays(-6);
                        list.Add(new JObject
                        {
                            ["Date"] = date,
                            ["End"] = end,
                            ["KeyDay"] = $"{date.Month}/{date.Day}",
                            ["KeyWeek"] = $"{sunday.Month}/{sunday.Day} - {saturday.Month}/{saturday.Day}",
                            ["KeyMonth"] = $"{date.Month}/{date.Year}",
                            ["Amount"] = Amount(e),
                            ["TypeofDTO"] = new JArray(ChartTypes(e).Cast<object>().ToArray()),
                        });
                    }
                    return Json(list);
                }
            });
        }

        private static void MapSchedules(IEndpointRouteBuilder app, Store store)
        {
            app.Post("/tables/Schedule", async c =>
            {
                ScheduleRow schedule = await Body<ScheduleRow>(c);
                if (!store.Reference.Frequencies.Any(f => f.Id == schedule.FrequencyId))
                    throw Fail(400, $"There is no frequency {schedule.FrequencyId}.");
                schedule.Id = Store.NewId();
                schedule.OriginDate = Utc(schedule.OriginDate);
                schedule.UserId = schedule.UserId ?? Caller(c).Id;
                lock (store.Sync)
                {
                    Profile(store, schedule.BabyProfileId);
                    store.schedules.Add(schedule);
                    return Json(ScheduleJson(store, schedule, schedule.OriginDate));
                }
            });

            // A baby's reminders of one event type ("1" sleep .. "4" bath), as scheduled.
            app.Get("/tables/Schedule", c =>
            {
                string babyProfileId = Query(c, "id");
                string eventTypeId = Query(c, "idEvent");
                lock (store.Sync)
                {
                    var list = new JArray(store.schedules
                        .Where(s => s.BabyProfileId == babyProfileId && (eventTypeId == null || s.EventTypeId == eventTypeId))
                        .OrderBy(s => s.OriginDate)
                        .Select(s => ScheduleJson(store, s, s.OriginDate)));
                    return Json(list);
                }
            });

            // All of a baby's reminders, each at its next time from now (the home page only looks
            // 15 minutes ahead and does not repeat them itself).
            app.Get("/tables/schedule/{babyProfileId}", c =>
            {
                string babyProfileId = Route(c, "babyProfileId");
                DateTime now = DateTime.UtcNow;
                lock (store.Sync)
                {
                    var list = new JArray(store.schedules
                        .Where(s => s.BabyProfileId == babyProfileId)
                        .Select(s => ScheduleJson(store, s, NextTime(s, now))));
                    return Json(list);
                }
            });

            app.Delete("/tables/Schedule", c =>
            {
                string id = Query(c, "id");
                lock (store.Sync)
                {
                    if (store.schedules.RemoveAll(s => s.Id == id) == 0)
                        throw Fail(404, $"There is no reminder {id}.");
                    return Json(true);
                }
            });
        }

        private static void MapMilestones(IEndpointRouteBuilder app, Store store)
        {
            app.Get("/tables/Milestones/{babyProfileId}", c =>
            {
                string babyProfileId = Route(c, "babyProfileId");
                lock (store.Sync)
                {
                    var list = new JArray(store.milestones
                        .Where(m => m.BabyProfileId == babyProfileId)
                        .OrderBy(m => m.Date)
                        .Select(m => MilestoneJson(store, m)));
                    return Json(list);
                }
            });

            app.Post("/tables/milestone", async c =>
            {
                MilestoneRow milestone = await Body<MilestoneRow>(c);
                milestone.Id = Store.NewId();
                lock (store.Sync)
                {
                    Profile(store, milestone.BabyProfileId);
                    store.milestones.Add(milestone);
                    return Json(MilestoneJson(store, milestone));
                }
            });

            // Changes a milestone; the photo only when one is sent.
            app.Put("/tables/milestone", async c =>
            {
                MilestoneRow changes = await Body<MilestoneRow>(c);
                lock (store.Sync)
                {
                    MilestoneRow milestone = store.milestones.FirstOrDefault(m => m.Id == changes.Id);
                    if (milestone == null)
                        throw Fail(404, $"There is no milestone {changes.Id}.");
                    milestone.Title = changes.Title;
                    milestone.MilestoneTitleTypeId = changes.MilestoneTitleTypeId;
                    milestone.Description = changes.Description;
                    milestone.Date = changes.Date;
                    if (changes.ImageStream != null)
                    {
                        milestone.ImageStream = changes.ImageStream;
                        milestone.ImageType = changes.ImageType;
                        milestone.ImagePath = changes.ImagePath;
                    }
                    return Json(MilestoneJson(store, milestone));
                }
            });

            app.Delete("/tables/milestone/{id}", c =>
            {
                string id = Route(c, "id");
                lock (store.Sync)
                {
                    if (store.milestones.RemoveAll(m => m.Id == id) == 0)
                        throw Fail(404, $"There is no milestone {id}.");
                    return Json(true);
                }
            });
        }

        private static void MapMessages(IEndpointRouteBuilder app, Store store)
        {
            // Mails the chosen milestones, with their photos attached.
            app.Post("/tables/sharemilestone", async c =>
            {
                JObject body = await Object(c);
                string to = (string)Field(body, "Mail");
                List<MilestoneRow> shared = (Field(body, "Milestones") as JArray)?.ToObject<List<MilestoneRow>>() ?? new List<MilestoneRow>();
                if (string.IsNullOrWhiteSpace(to))
                    throw Fail(400, "There is no address to send the milestones to.");
                UserRow caller = Caller(c);
                lock (store.Sync)
                {
                    string babyName = shared.Select(m => store.babyProfiles.FirstOrDefault(b => b.Id == m.BabyProfileId)?.BabyName).FirstOrDefault(n => n != null) ?? "Your baby";
                    var text = new StringBuilder($"{caller.UserName} shared {babyName}'s milestones with you:\n");
                    var attachments = new List<MailAttachment>();
                    foreach (MilestoneRow m in shared)
                    {
                        string title = string.IsNullOrEmpty(m.Title) ? store.Reference.MilestoneTitles.FirstOrDefault(t => t.Id == m.MilestoneTitleTypeId)?.Title : m.Title;
                        text.Append($"- {m.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)} {title}: {m.Description}\n");
                        byte[] image = m.ImageStream ?? store.milestones.FirstOrDefault(s => s.Id == m.Id)?.ImageStream;
                        if (image != null)
                            attachments.Add(new MailAttachment { FileName = $"{m.Id ?? Store.NewId()}{m.ImageType ?? ".jpg"}", Content = image });
                    }
                    store.SendMail(to.Trim(), $"{babyName}'s milestones", text.ToString(), attachments.ToArray());
                    return Json(true);
                }
            });

            // Mails a chart (the PDF the app made).
            app.Post("/tables/sharegraph", async c =>
            {
                JObject body = await Object(c);
                string to = (string)Field(body, "Email");
                if (string.IsNullOrWhiteSpace(to))
                    throw Fail(400, "There is no address to send the chart to.");
                string userName = (string)Field(body, "UserName") ?? Caller(c).UserName;
                string babyName = (string)Field(body, "BabyProfileName") ?? "your baby";
                byte[] pdf = Field(body, "Stream")?.ToObject<byte[]>();
                lock (store.Sync)
                {
                    store.SendMail(to.Trim(), $"{babyName}'s chart from {userName}",
                        $"{userName} shared a chart of {babyName}'s day with you. It is attached.",
                        new MailAttachment { FileName = "chart.pdf", Content = pdf });
                    return Json(true);
                }
            });

            // Kept, and mailed to the support address.
            app.Post("/tables/ContactUs", async c =>
            {
                ContactUsRow message = await Body<ContactUsRow>(c);
                if (string.IsNullOrWhiteSpace(message.Message))
                    throw Fail(400, "The message is empty.");
                message.UserId = message.UserId ?? Caller(c).Id;
                string subject = store.Reference.ContactSubjects.FirstOrDefault(s => s.Id == message.ContactUsSubjectId)?.Name ?? "Other";
                lock (store.Sync)
                {
                    store.contactMessages.Add(message);
                    store.SendMail(store.Reference.SupportEmail, $"Contact: {subject}",
                        $"From: {message.Name} <{message.Email}> (user {message.UserId})\n\n{message.Message}");
                    return Json(true);
                }
            });

            app.Post("/tables/error", async c =>
            {
                ErrorRow error = await Body<ErrorRow>(c);
                error.Id = error.Id ?? Store.NewId();
                lock (store.Sync)
                    store.errors.Add(error);
                Console.WriteLine($"[app error] {error.Source}: {error.Message}");
                return Json(true);
            });

            // Push notification tags of an installation (the id may be empty).
            RouteHandler updateTags = async c =>
            {
                JArray tags = await ReadJson(c) as JArray;
                if (tags == null)
                    throw Fail(400, "The body must be an array of tags.");
                string installationId = Route(c, "installationId") ?? string.Empty;
                lock (store.Sync)
                {
                    List<string> known;
                    if (!store.pushTags.TryGetValue(installationId, out known))
                        store.pushTags[installationId] = known = new List<string>();
                    known.AddRange(tags.Select(t => (string)t).Where(t => t != null && !known.Contains(t)));
                    return Json(true);
                }
            };
            app.Post("/xamunotifications/updatetags/{installationId}", updateTags);
            app.Post("/xamunotifications/updatetags", updateTags);
        }

        // ---- answers ----

        private static JObject ProfileJson(BabyProfileRow profile, RelationshipRow relationship)
        {
            JObject json = JObject.FromObject(profile);
            json["Relationships"] = new JArray(JObject.FromObject(relationship));
            return json;
        }

        private static JObject RelationshipJson(Store store, RelationshipRow relationship)
        {
            JObject json = JObject.FromObject(relationship);
            RelationshipTypeRow type = store.RelationshipType(relationship.RelationshipTypeId);
            json["relationshipType"] = type == null ? null : JObject.FromObject(type);
            return json;
        }

        private static JObject ScheduleJson(Store store, ScheduleRow schedule, DateTime originDate)
        {
            JObject json = JObject.FromObject(schedule);
            json["OriginDate"] = originDate;
            FrequencyRow frequency = store.Reference.Frequencies.FirstOrDefault(f => f.Id == schedule.FrequencyId);
            json["Frequency"] = frequency == null ? null : new JObject { ["FrequencyName"] = frequency.FrequencyName };
            ScheduleEventTypeRow eventType = store.Reference.ScheduleEventTypes.FirstOrDefault(t => t.Id == schedule.EventTypeId);
            json["EventType"] = eventType == null ? null : new JObject { ["Name"] = eventType.Name };
            return json;
        }

        private static JObject MilestoneJson(Store store, MilestoneRow milestone)
        {
            JObject json = JObject.FromObject(milestone);
            MilestoneTitleRow title = store.Reference.MilestoneTitles.FirstOrDefault(t => t.Id == milestone.MilestoneTitleTypeId);
            json["MilestoneTitleType"] = title == null ? null : JObject.FromObject(title);
            return json;
        }

        /// <summary>
        /// The first time at or after now of a daily, weekly or monthly reminder; a one-time
        /// reminder keeps its time.
        /// </summary>
        private static DateTime NextTime(ScheduleRow schedule, DateTime now)
        {
            DateTime origin = schedule.OriginDate;
            if (origin >= now)
                return origin;
            switch (schedule.FrequencyId)
            {
                case "1":
                    return origin.AddDays(Math.Ceiling((now - origin).TotalDays));
                case "2":
                    return origin.AddDays(7 * Math.Ceiling((now - origin).TotalDays / 7));
                case "3":
                    int months = (now.Year - origin.Year) * 12 + now.Month - origin.Month;
                    return origin.AddMonths(months) >= now ? origin.AddMonths(months) : origin.AddMonths(months + 1);
                default:
                    return origin;
            }
        }

        private static int Amount(EventRow e)
        {
            switch (e.Kind)
            {
                case EventKind.bottle:
                    return (int)Math.Round(e.BottleAmount, MidpointRounding.AwayFromZero);
                case EventKind.solid:
                    return (int)Math.Round(e.SolidAmount, MidpointRounding.AwayFromZero);
                case EventKind.diaper:
                case EventKind.bath:
                    return 1;
                default:
                    return (int)Math.Round((e.End - e.Start).TotalMinutes, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Names of the app's TypeOfDTO a chart stacks the event under.
        /// </summary>
        private static IEnumerable<string> ChartTypes(EventRow e)
        {
            switch (e.Kind)
            {
                case EventKind.bath:
                    return new[] { "Bath" };
                case EventKind.diaper:
                    var kinds = new List<string>();
                    if (e.Pee)
                        kinds.Add("Pee");
                    if (e.Poop || !e.Pee)
                        kinds.Add("Poop");
                    return kinds;
                case EventKind.solid:
                    return new[] { e.Fruit ? "Fruit" : e.Veggie ? "Veggie" : e.Meat ? "Meat" : "Other" };
                default:
                    return new string[0];
            }
        }

        private static void MailInvitation(Store store, InvitationRow invitation)
        {
            UserRow inviter = store.users.FirstOrDefault(u => u.Id == invitation.UserId);
            string babyName = store.babyProfiles.FirstOrDefault(b => b.Id == invitation.BabyProfileId)?.BabyName ?? "a baby";
            string relationship = store.RelationshipType(invitation.RelationshipTypeId)?.RelationshipName ?? "caregiver";
            store.SendMail(invitation.Email, $"You are invited to follow {babyName} on PrivaRo",
                $"{inviter?.UserName} ({inviter?.Email}) invited you to follow {babyName} as {relationship}.\n"
                + $"In PrivaRo choose \"Profile Invitation\" and enter this code: {invitation.Code}");
        }

        /// <summary>
        /// Six digits, not used by another pending invitation.
        /// </summary>
        private static string NewCode(Store store)
        {
            string code;
            do
                code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(CultureInfo.InvariantCulture);
            while (store.invitations.Any(i => i.IsActive && i.Code == code));
            return code;
        }

        // ---- helpers ----

        private delegate Task<IResult> RouteHandler(HttpContext context);

        private static void Get(this IEndpointRouteBuilder app, string pattern, Func<HttpContext, IResult> handler)
        {
            app.MapGet(pattern, c => handler(c).ExecuteAsync(c));
        }

        private static void Post(this IEndpointRouteBuilder app, string pattern, RouteHandler handler)
        {
            app.MapPost(pattern, async c => await (await handler(c)).ExecuteAsync(c));
        }

        private static void Put(this IEndpointRouteBuilder app, string pattern, RouteHandler handler)
        {
            app.MapPut(pattern, async c => await (await handler(c)).ExecuteAsync(c));
        }

        private static void Delete(this IEndpointRouteBuilder app, string pattern, Func<HttpContext, IResult> handler)
        {
            app.MapDelete(pattern, c => handler(c).ExecuteAsync(c));
        }

        private static void Delete(this IEndpointRouteBuilder app, string pattern, RouteHandler handler)
        {
            app.MapDelete(pattern, async c => await (await handler(c)).ExecuteAsync(c));
        }

        private static IResult Json(object value)
        {
            JToken json = value as JToken ?? JToken.FromObject(value);
            return Results.Content(json.ToString(Formatting.None), "application/json", Encoding.UTF8);
        }

        private static ApiException Fail(int status, string message)
        {
            return new ApiException(status, message);
        }

        private static UserRow Caller(HttpContext c)
        {
            return (UserRow)c.Items[CallerKey];
        }

        private static string Query(HttpContext c, string key)
        {
            string value = c.Request.Query[key];
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static string Route(HttpContext c, string key)
        {
            return c.Request.RouteValues[key] as string;
        }

        /// <summary>
        /// The request body as JSON; null when there is none.
        /// </summary>
        private static async Task<JToken> ReadJson(HttpContext c)
        {
            using (var reader = new StreamReader(c.Request.Body, Encoding.UTF8))
            {
                string text = await reader.ReadToEndAsync();
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                using (var json = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                    return JToken.ReadFrom(json);
            }
        }

        private static async Task<JObject> Object(HttpContext c)
        {
            JObject body = await ReadJson(c) as JObject;
            if (body == null)
                throw Fail(400, "The body must be a JSON object.");
            return body;
        }

        private static async Task<T> Body<T>(HttpContext c)
        {
            return (await Object(c)).ToObject<T>();
        }

        private static JToken Field(JObject json, string name)
        {
            JToken value = json?.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return value == null || value.Type == JTokenType.Null ? null : value;
        }

        private static RelationshipRow FirstRelationship(JObject profile)
        {
            return (Field(profile, "Relationships") as JArray)?.FirstOrDefault()?.ToObject<RelationshipRow>();
        }

        private static BabyProfileRow Profile(Store store, string id)
        {
            BabyProfileRow profile = store.babyProfiles.FirstOrDefault(b => b.Id == id);
            if (profile == null)
                throw Fail(404, $"There is no baby profile {id}.");
            return profile;
        }

        /// <summary>
        /// The caller's relationship to the profile; 403 when there is none.
        /// </summary>
        private static RelationshipRow Related(Store store, UserRow caller, string babyProfileId)
        {
            RelationshipRow relationship = store.RelationshipOf(caller.Id, babyProfileId);
            if (relationship == null)
                throw Fail(403, "The caller is not linked to this baby profile.");
            return relationship;
        }

        private static EventKind Kind(string value)
        {
            EventKind kind;
            if (value == null || !Enum.TryParse(value, true, out kind) || !Enum.IsDefined(typeof(EventKind), kind))
                throw Fail(400, $"There is no event type {value}.");
            return kind;
        }

        /// <summary>
        /// A time with no zone is taken as UTC.
        /// </summary>
        private static DateTime Utc(DateTime time)
        {
            return time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();
        }

        private static JObject Claims(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return null;
            string[] parts = token.Trim().Split('.');
            if (parts.Length < 2)
                return null;
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException)
            {
                return null;
            }
        }
    }
}
