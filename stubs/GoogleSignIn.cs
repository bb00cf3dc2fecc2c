// Stand-in for the Google Sign-In plug-in (a sign-in service, not rebuilt): signs in the account that
// the host names in GoogleSignIn.Account, with an id token the game server stand-in reads the name
// from; with no account the task faults with a SignInException.
using System;
using System.Threading.Tasks;

namespace Google
{
    public class GoogleSignInConfiguration
    {
        public string WebClientId;
        public bool RequestIdToken, RequestAuthCode, UseGameSignIn;
    }

    public class GoogleSignInUser
    {
        public string DisplayName, IdToken;
    }

    public class GoogleSignIn
    {
        public static GoogleSignInConfiguration Configuration;
        public static readonly GoogleSignIn DefaultInstance = new GoogleSignIn();
        public static string Account;

        public Task<GoogleSignInUser> SignIn() => string.IsNullOrEmpty(Account)
            ? Task.FromException<GoogleSignInUser>(new SignInException("SignInRequired", "No account on this device"))
            : Task.FromResult(new GoogleSignInUser { DisplayName = Account, IdToken = "google:" + Account });

        public void SignOut() { }

        public class SignInException : Exception
        {
            public string Status;
            public SignInException(string status, string message) : base(message) { Status = status; }
        }
    }
}
