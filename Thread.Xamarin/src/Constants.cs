/*
 * Holds compile-time string constants shared across the app: names of stored settings, keys for
 * third-party services, single sign-on client settings and messaging identifiers. Because these
 * are const, each value is copied into every assembly that uses it when that assembly compiles, so
 * changing one means rebuilding those callers too.
 */
namespace Thread.Xamarin
{
    public static class Constants
    {
        /// <summary>
        /// The value is the key name under which the base URL is stored, not a URL.
        /// </summary>
        public const string BASE_URL_KEY = "BASE_URL_KEY";

        /// <summary>
        /// App center
        /// </summary>
        public const string APPCENTER_ANALYTICS_API_KEY_IOS = "YOUR_APPCENTER_IOS_KEY";
        /// <summary>
        /// iOS and Android each get their own key, so both must be set.
        /// </summary>
        public const string APPCENTER_ANALYTICS_API_KEY_ANDROID = "YOUR_APPCENTER_ANDROID_KEY";

        /// <summary>
        /// Intercom
        /// </summary>
        public const string PROD_INTERCOM_IOS_KEY = "YOUR_PROD_INTERCOM_IOS_KEY";
        public const string PROD_INTERCOM_ANDROID_KEY = "YOUR_PROD_INTERCOM_ANDROID_KEY";
        public const string PROD_INTERCOM_ID = "YOUR_PROD_INTERCOM_ID";

        /// <summary>
        /// Test counterparts of the production Intercom values above, with one TEST_ constant for
        /// each PROD_ one.
        /// </summary>
        public const string TEST_INTERCOM_IOS_KEY = "YOUR_TEST_INTERCOM_IOS_KEY";
        public const string TEST_INTERCOM_ANDROID_KEY = "YOUR_TEST_INTERCOM_ANDROID_KEY";
        public const string TEST_INTERCOM_ID = "YOUR_TEST_INTERCOM_ID";

        /// <summary>
        /// Syncfusion
        /// </summary>
        public const string SYNCFUSION_LICENSE_KEY = "YOUR_SYNCFUSION_LICENSE_KEY";

        /// <summary>
        /// Client Platform Key Constants 
        /// </summary>
        public const string BIOMETRIC_AUTH_ENABLED = "BIOMETRIC_AUTH_ENABLED";
        /// <summary>
        /// Like BASE_URL_KEY, each value here is a lookup name equal to its constant's name.
        /// </summary>
        public const string BIOMETRIC_SETUP_ACTIVE = "BIOMETRIC_SETUP_ACTIVE";
        /// <summary>
        /// Names the stored entry holding the database password, not the password itself.
        /// </summary>
        public const string DB_PASSWORD_KEY = "DB_PASSWORD_KEY";
        public const string PWA_VERSION_KEY = "PWA_VERSION_KEY";

        /// <summary>
        /// SSO
        /// </summary>
        public const string SSO_CALLBACK_URL = "com.telmevex:/oauthredirect";
        /// <summary>
        /// Redirect target after sign-out; it must match what the identity provider has registered
        /// for this client.
        /// </summary>
        public const string SSO_LOGOUT_CALLBACK_URL = "com.telmevex:/oauthpostlogout";
        public const string SSO_CLIENT_ID = "ThreadXamarin";
        /// <summary>
        /// Space-separated OAuth scopes: openid asks for an OpenID Connect identity token, and
        /// offline_access asks for a refresh token.
        /// </summary>
        public const string SSO_SCOPE = "openid offline_access ThreadApi StitchApi";

        /// <summary>
        /// Xamarin messenger message ids
        /// </summary>
        public const string REFRESH_TOKEN_MESSAGE = "REFRESH_TOKEN_MESSAGE";
        public const string ONLINE_STATUS_CHANGE_MESSAGE = "ONLINE_STATUS_CHANGE_MESSAGE";

        /// <summary>
        /// Unlike the other keys, this value is camelCase and differs from its constant's name, so
        /// lookups must use this exact string.
        /// </summary>
        public const string OFFLINE_LINK_ATTEMPT_IDS = "offlineLinkAttemptIds";
    }
}
