namespace PrivaRo.Models
{
    /// <summary>
    /// A message sent from the contact page.
    /// </summary>
    public class ContactUs
    {
        public string Email { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }

        public string ContactUsSubjectId { get; set; }

        public string UserId { get; set; }
    }
}
