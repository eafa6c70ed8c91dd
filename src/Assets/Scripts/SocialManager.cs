/*
 * Signs the local user in to the platform's social service when needed, and opens the achievements
 * view only once signed in.
 */
using UnityEngine;

public static class SocialManager {

  public static void Init() {
    if (Social.localUser.authenticated) {
      return; // already signed in
    }

    Social.localUser.Authenticate((success) => { });
  }

  public static void ShowAchievementUI() {
    if (Social.localUser.authenticated) {
      Social.ShowAchievementsUI();
    } else {
      Init();
    }
  }

}
