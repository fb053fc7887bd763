// Stand-in for the Intercom Android binding: the support chat service, its user kept on the phone, its messenger on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using global::Android.App;
using Binding.Intercom.Android.Identity;

namespace Binding.Intercom.Android
{
    public class Intercom
    {
        private static Intercom _client;
        private readonly string _appId;
        private Registration _user;
        private UserAttributes _attributes;

        private Intercom(string appId) => _appId = appId;

        /// <summary>
        /// The application and the API key are ignored here, and only the app id is kept, for the
        /// messenger's title; the real SDK uses both to start and to authenticate with the Intercom
        /// service.
        /// </summary>
        public static void Initialize(Application application, string apiKey, string appId) => _client = new Intercom(appId);

        public static Intercom Client() => _client ?? throw new InvalidOperationException("Intercom.Initialize has not been called.");

        public void RegisterIdentifiedUser(Registration registration)
        {
            _user = registration;
            _attributes = null;
            Phone.Log("Intercom", "registered user " + registration.UserId);
        }

        public void UpdateUser(UserAttributes attributes)
        {
            // Each call replaces the attributes kept from the last one, where the real service
            // keeps any attribute that a later update does not name.
            _attributes = attributes;
            Phone.Log("Intercom", "updated user: " + string.Join(", ", attributes.Values.Select(a => a.Key + "=" + a.Value)));
        }

        public void DisplayMessenger()
        {
            // This overlay lists the registered user id and the last attributes, in place of the
            // real messenger and its conversations.
            var messenger = new Overlay { Kind = "messenger", Title = "Messenger (" + _appId + ")" };
            if (_user == null)
            {
                messenger.Texts.Add("No user is registered");
            }
            else
            {
                messenger.Texts.Add("registered user: " + _user.UserId);
                messenger.Texts.AddRange((_attributes?.Values ?? new List<KeyValuePair<string, object>>()).Select(a => a.Key + ": " + a.Value));
            }
            messenger.Back = () => Phone.Close(messenger);
            Phone.Open(messenger);
        }
    }

    public class UserAttributes
    {
        internal List<KeyValuePair<string, object>> Values { get; } = new List<KeyValuePair<string, object>>();

        public class Builder
        {
            private readonly UserAttributes _attributes = new UserAttributes();

            public Builder WithUserId(string userId) => With("user_id", userId);
            public Builder WithName(string name) => With("name", name);
            public Builder WithEmail(string email) => With("email", email);
            public Builder WithCompany(Company company) => With("company", company);
            public Builder WithCustomAttribute(string key, object value) => With(key, value);
            public UserAttributes Build() => _attributes;

            private Builder With(string key, object value)
            {
                _attributes.Values.Add(new KeyValuePair<string, object>(key, value));
                return this;
            }
        }
    }

    public class Company
    {
        public string Name { get; private set; }
        public string CompanyId { get; private set; }

        public override string ToString() => Name + " (" + CompanyId + ")";

        public class Builder
        {
            private readonly Company _company = new Company();

            public Builder WithName(string name) => With(() => _company.Name = name);
            public Builder WithCompanyId(string companyId) => With(() => _company.CompanyId = companyId);

            public Company Build() => _company;

            private Builder With(Action set)
            {
                set();
                return this;
            }
        }
    }
}

namespace Binding.Intercom.Android.Identity
{
    public class Registration
    {
        public string UserId { get; private set; }

        public static Registration Create() => new Registration();

        public Registration WithUserId(string userId)
        {
            UserId = userId;
            return this;
        }
    }
}
