namespace PrivaRo
{
    /// <summary>
    /// Static fields initialize top to bottom, so a field built from another must be declared after
    /// it.
    /// </summary>
    public static class Locations
    {
        //do not touch this
        public static readonly string AppServiceUrl = "https://babycare-api.example/";

        //fill in your alternate login site if you are using one
        //if you only support AAD or don't support social signin, set this
        //value to null
        public static readonly string AlternateLoginHost = null;

        //the AAD native client value you wish to support
        public static readonly string AadClientId = "YOUR-AAD-CLIENT-ID";

        //the base URI form your AAD B2C tenant
        public static readonly string Tenant = "babycare-tenant.example";

        //Graph/Web API scopes used by application
        //update both in this file and your AAD B2C instance
        public static string[] Scopes = { "https://babycare-tenant.example/demoapi/read" };


        //Base URL for the API app service, this is for AAD auth client
        public static string ApiEndpoint = "https://babycare-api.example/";


        //consts, do not touch
        public static string ClientID = AadClientId;
        /// <summary>
        /// Policy names are appended to AuthorityBase, e.g. giving
        /// ".../tfp/babycare-tenant.example/B2C_1_Policy" for sign-in.
        /// </summary>
        public static string PolicySignUpSignIn = "B2C_1_Policy";
        public static string PolicyEditProfile = "B2C_1_edit_profile";
        public static string PolicyResetPassword = "B2C_1_reset";

        /* Not changing post this*/
        public static readonly string AadRedirectUri = $"msal{AppServiceUrl}://auth";

        /// <summary>
        /// Base for every authority below; each authority is this base followed by a policy name,
        /// so it must end with a slash.
        /// </summary>
        public static readonly string AuthorityBase =
            $"https://login.microsoftonline.com/tfp/{Tenant}/";

        /// <summary>
        /// Derived from the policy names above; a change to PolicySignUpSignIn only takes effect
        /// here because both are read in declaration order during static initialization.
        /// </summary>
        public static string Authority = $"{AuthorityBase}{PolicySignUpSignIn}";
        public static string AuthorityEditProfile = $"{AuthorityBase}{PolicyEditProfile}";
        public static string AuthorityPasswordReset = $"{AuthorityBase}{PolicyResetPassword}";

        //Locations for Privacy Policy and Terms and Conditions
        public static string PRIVACY_POLICY_BLOB_PATH = "https://babycare-files.example/files/PDF/PrivacyStatement.pdf";
        /// <summary>
        /// Terms document shown to first-time users before they can reach the login page.
        /// </summary>
        public static string TERMS_CONDITIONS_BLOB_PATH = "https://babycare-files.example/files/PDF/TermsConditions.pdf";
    }
}
