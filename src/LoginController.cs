/*
 * Signs the user in with Google and hands the result to the game. Start retries automatically when
 * a token is already stored. GoogleLogin writes the plugin configuration and starts a coroutine
 * that signs out, then signs in. The task's continuation logs failures or cancellation. On success
 * it passes the display name and ID token to game.Auth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

using Google;

public class LoginController : GeneralController
{
    private string username;
    private GoogleSignInConfiguration configuration;

    public void Start()
    {
        previousScene = ENV.SCENE_CONNECTION;
        
        if (PlayerPrefs.HasKey("parasite-google-token")) {
            AlertsService.CreateLoading("Authenticating");
            GoogleLogin();
        }
    }

    public void GoogleLogin()
    {
        AddLog("Calling Google Login...");
        // The configuration asks for both an ID token and an auth code. Only the ID token is used
        // afterwards.
        configuration = new GoogleSignInConfiguration() {
            WebClientId = ENV.GOOGLE_CLIENT_ID,
            RequestIdToken = true,
            RequestAuthCode = true
        };

        GoogleSignIn.Configuration = configuration;
        GoogleSignIn.Configuration.UseGameSignIn = false;
        GoogleSignIn.Configuration.RequestIdToken = true;
        GoogleSignIn.Configuration.RequestAuthCode = true;

        StartCoroutine(MakeGoogleLogin());
    }

    private IEnumerator MakeGoogleLogin() {
        // Signing out first drops any current session, so each call starts a new sign-in.
        GoogleSignIn.DefaultInstance.SignOut();

        GoogleSignIn.DefaultInstance
             .SignIn().ContinueWith(OnAuthenticationFinished, TaskScheduler.FromCurrentSynchronizationContext());
        // This wait only delays the end of the coroutine. The sign-in result arrives through the
        // continuation, whenever the task completes.
        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// Runs as a task continuation on the main thread; only the success path calls into the game.
    /// </summary>
    internal void OnAuthenticationFinished(Task<GoogleSignInUser> task)
    {
        if (task.IsFaulted) {
            // Only the first inner exception is logged. It is cast to SignInException to read its
            // Status.
            using (IEnumerator<Exception> enumerator =
                    task.Exception.InnerExceptions.GetEnumerator()) {
                if (enumerator.MoveNext())
                {
                    GoogleSignIn.SignInException error =
                            (GoogleSignIn.SignInException)enumerator.Current;
                    AddLog("Got Error: " + error.Status + " " + error.Message);
                } else
                {
                    AddLog("Got Unexpected Exception?!?" + task.Exception);
                }
            }
        } else if (task.IsCanceled) {
            AddLog("Canceled");
        } else {
            GoogleSignInUser result = task.Result;
            AddLog("Received username " + result.DisplayName);
            // The loading alert stays up while game.Auth runs.
            AlertsService.CreateLoading("Authenticating");
            game.Auth(result.DisplayName, result.IdToken);
        }
    }
}
