// Stand-in for the PrivaRo backend web API: the rows it stores. JSON names are the app's (its
// models in 001_PrivaRo/src/Models); reading is case-insensitive as Newtonsoft's is.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BabyCareApi
{
    /// <summary>
    /// Kinds of event; the numbers are the app's EventTypeEnum (idEvent of EventByBabyProfileId),
    /// the names its graphitem eventtype.
    /// </summary>
    public enum EventKind
    {
        sleeptime = 1,
        tummytime = 2,
        solid = 3,
        nursing = 4,
        bottle = 5,
        diaper = 6,
        bath = 7
    }

    public class UserRow
    {
        public string Id { get; set; }
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("ContactMe")]
        public bool ContactMe { get; set; }
    }

    public class RelationshipTypeRow
    {
        public string Id { get; set; }
        public string RelationshipName { get; set; }
        public bool IsAdmin { get; set; }
    }

    public class EthnicityRow
    {
        public string Id { get; set; }
        public string EthnicityName { get; set; }
    }

    public class TipRow
    {
        public string Id { get; set; }
        public string TipDescription { get; set; }
    }

    public class MilestoneTitleRow
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
    }

    public class FrequencyRow
    {
        public string Id { get; set; }
        public string FrequencyName { get; set; }
    }

    /// <summary>
    /// Event type of a reminder: "1" sleep, "2" tummy time, "3" feeding, "4" bath.
    /// </summary>
    public class ScheduleEventTypeRow
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ContactSubjectRow
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class GameRow
    {
        public string Id { get; set; }
        public string Question { get; set; }
        public string Image { get; set; }
        public byte[] ImageStream { get; set; }
        public string TellMeMore { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// The right answer: true for "yes".
        /// </summary>
        public bool IsCorrect { get; set; }
        public string Explanation { get; set; }
    }

    /// <summary>
    /// A document the server serves as a PDF: by file name under /files/PDF/ and by
    /// typeOfDocument at /tables/agreementdocument/pdffile.
    /// </summary>
    public class DocumentRow
    {
        public string Name { get; set; }
        public int TypeOfDocument { get; set; }
        public string FileName { get; set; }
        public string Title { get; set; }
        public List<string> Paragraphs { get; set; }
        [JsonIgnore]
        public byte[] Pdf { get; set; }
    }

    public class BabyProfileRow
    {
        public string Id { get; set; }
        public string BabyName { get; set; }
        public DateTime DateOfBirth { get; set; }
        /// <summary>
        /// The app's Gender enum as a number (Boy, Girl, NotSpecified).
        /// </summary>
        public int Gender { get; set; }
        public double Length { get; set; }
        public double Weight { get; set; }
        public string EthnicityId { get; set; }
        public string Zipcode { get; set; }
        public DateTime ReturnWorkDate { get; set; }
        public string Picture { get; set; }
        public string ImageType { get; set; }
        public byte[] ImageStream { get; set; }
    }

    public class RelationshipRow
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string BabyProfileId { get; set; }
        [JsonProperty("relationshipTypeId")]
        public string RelationshipTypeId { get; set; }
    }

    /// <summary>
    /// Any kind of event; the fields of the other kinds stay false or 0. Start and End are UTC.
    /// </summary>
    public class EventRow
    {
        public string Id { get; set; }
        public EventKind Kind { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string UserId { get; set; }
        public string BabyProfileId { get; set; }
        public bool Left { get; set; }
        public bool Right { get; set; }
        public double BottleAmount { get; set; }
        public bool Breast { get; set; }
        public bool Formula { get; set; }
        public bool Fruit { get; set; }
        public bool Veggie { get; set; }
        public bool Meat { get; set; }
        public bool Other { get; set; }
        public double SolidAmount { get; set; }
        public bool Pee { get; set; }
        public bool Poop { get; set; }
    }

    public class InvitationRow
    {
        public string Id { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("userId")]
        public string UserId { get; set; }
        [JsonProperty("babyProfileId")]
        public string BabyProfileId { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        [JsonProperty("relationshipTypeId")]
        public string RelationshipTypeId { get; set; }
    }

    /// <summary>
    /// A reminder. OriginDate is UTC; FrequencyId "1" daily, "2" weekly, "3" monthly, "4" once.
    /// </summary>
    public class ScheduleRow
    {
        public string Id { get; set; }
        public DateTime OriginDate { get; set; }
        public string EventTypeId { get; set; }
        public string FrequencyId { get; set; }
        public string UserId { get; set; }
        public string BabyProfileId { get; set; }
    }

    public class MilestoneRow
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string MilestoneTitleTypeId { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public string BabyProfileId { get; set; }
        public byte[] ImageStream { get; set; }
        public string ImageType { get; set; }
        public string ImagePath { get; set; }
    }

    public class PlayedGameRow
    {
        public string Id { get; set; }
        [JsonProperty("isAnswerCorrect")]
        public bool IsAnswerCorrect { get; set; }
        [JsonProperty("clickedOnTellMeMore")]
        public bool ClickedOnTellMeMore { get; set; }
        [JsonProperty("babyProfileId")]
        public string BabyProfileId { get; set; }
        [JsonProperty("userId")]
        public string UserId { get; set; }
        [JsonProperty("gameId")]
        public string GameId { get; set; }
    }

    public class ErrorRow
    {
        public string Id { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public string RequestUri { get; set; }
        public string StackTrace { get; set; }
    }

    public class ContactUsRow
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public string ContactUsSubjectId { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// An e-mail the server would send; it is printed on the console instead.
    /// </summary>
    public class Mail
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<MailAttachment> Attachments { get; set; } = new List<MailAttachment>();
    }

    public class MailAttachment
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// The reference data file (Data/reference-data.json).
    /// </summary>
    public class ReferenceData
    {
        public List<RelationshipTypeRow> RelationshipTypes { get; set; }
        public List<EthnicityRow> Ethnicities { get; set; }
        public List<TipRow> Tips { get; set; }
        public List<MilestoneTitleRow> MilestoneTitles { get; set; }
        public List<FrequencyRow> Frequencies { get; set; }
        public List<ScheduleEventTypeRow> ScheduleEventTypes { get; set; }
        public List<ContactSubjectRow> ContactSubjects { get; set; }
        public string SupportEmail { get; set; }
        public List<GameRow> Games { get; set; }
        public List<DocumentRow> Documents { get; set; }
    }
}
