/*
 * Android implementation of IIntercom, registered with the Xamarin.Forms DependencyService, which
 * forwards to the shared Intercom client. Show opens the messenger. RegisterUser first identifies
 * the user by id, then sends profile, company and custom attributes in a separate update.
 */
using Binding.Intercom.Android;
using Binding.Intercom.Android.Identity;
using Thread.Xamarin.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Thread.Xamarin.Droid.AndroidIntercom))]

namespace Thread.Xamarin.Droid {
  public class AndroidIntercom : IIntercom {
    public void Show() {
      Binding.Intercom.Android.Intercom.Client().DisplayMessenger();
    }

    public void RegisterUser(string userName, string userId, string email, string orgId, string orgName, string orgType, string role) {
      // Registration carries only the user id; name, email and company are attached by the later
      // update.
      Binding.Intercom.Android.Identity.Registration registeredUser = Registration.Create().WithUserId(userId);
      Binding.Intercom.Android.Intercom.Client().RegisterIdentifiedUser(registeredUser);

      Binding.Intercom.Android.UserAttributes attributes = new UserAttributes.Builder()
        .WithUserId(userId)
        .WithName(userName)
        .WithEmail(email)
        .WithCompany(new Binding.Intercom.Android.Company.Builder()
            .WithName(orgName)
            .WithCompanyId(orgId)
            .Build()
        )
        .WithCustomAttribute("org_type", orgType)
        .WithCustomAttribute("role", role)
        .Build();

      // Runs after registration, so these attributes go to the user just identified.
      Binding.Intercom.Android.Intercom.Client().UpdateUser(attributes);
    }
  }
}
