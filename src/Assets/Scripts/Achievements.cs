/*
 * Maps unlocked dogs and toys onto achievement kinds and reports one to the platform's social
 * service as complete, under an id built from the kind's name in lower case. Nothing is reported
 * unless the local user is already signed in.
 */
using UnityEngine;

public static class Achievements {

  public enum Type {
    Dobermann,
    Chihuahua,
    Poodle,
    Pug,
    SaintBernard,
    Doggo,
    TennisBall,
    Duck,
    Newspaper,
    Slippers,
    Stick,
    Teddy
  }

  /// <summary>
  /// Returns null for any dog type outside these six cases, such as Dog.Type.Original.
  /// </summary>
  public static Type? AchievementForDog(Dog.Type dogType) {
    switch (dogType) {
      case Dog.Type.Dobermann:
        return Type.Dobermann;
      case Dog.Type.Chihuahua:
        return Type.Chihuahua;
      case Dog.Type.Poodle:
        return Type.Poodle;
      case Dog.Type.Pug:
        return Type.Pug;
      case Dog.Type.SaintBernard:
        return Type.SaintBernard;
      case Dog.Type.Doggo:
        return Type.Doggo;
    }

    return null;
  }

  public static Type? AchievementForToy(Toy.Type toyType) {
    switch (toyType) {
      case Toy.Type.TennisBall:
        return Type.TennisBall;
      case Toy.Type.Duck:
        return Type.Duck;
      case Toy.Type.Newspaper:
        return Type.Newspaper;
      case Toy.Type.Slippers:
        return Type.Slippers;
      case Toy.Type.Stick:
        return Type.Stick;
      case Toy.Type.Teddy:
        return Type.Teddy;
    }

    return null;
  }

  public static void Report(Type achievement) {
    if (!Social.localUser.authenticated) {
      return;
    }

    // For Dobermann the id becomes doghouse_unlocked_dobermann, and 100 marks the achievement
    // complete; the callback ignores whether the report succeeded.
    Social.ReportProgress("doghouse_unlocked_" + achievement.ToString().ToLowerInvariant(), 100, (success) => { });
  }

}
