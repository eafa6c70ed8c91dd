// The host's part: the scenes and prefabs that Unity's editor would hold, built in code (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GAF.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Builds shared assets and prefabs once, then registers one builder per scene; Engine runs a
/// builder on every load of its scene, so each load makes fresh objects that reuse the same static
/// assets.
/// </summary>
public static class Scenes {

  /// <summary>
  /// 26 letters and 10 digits plus 7 punctuation names give 43 glyph names, which get a prefix for
  /// each font size.
  /// </summary>
  static readonly string[] glyphs = "abcdefghijklmnopqrstuvwxyz0123456789".Select(c => c.ToString())
    .Concat(new[] { "stop", "comma", "hyphen", "exclamation", "question", "apostrophe", "colon" }).ToArray();
  /// <summary>
  /// Dog i of these lists is placed at x = i - 3, so the seven stand from -3 to 3; both lists hold
  /// the same seven breeds in different orders.
  /// </summary>
  static readonly Dog.Type[] titleDogs = { Dog.Type.SaintBernard, Dog.Type.Pug, Dog.Type.Doggo, Dog.Type.Original,
    Dog.Type.Dobermann, Dog.Type.Poodle, Dog.Type.Chihuahua };
  static readonly Dog.Type[] endDogs = { Dog.Type.SaintBernard, Dog.Type.Original, Dog.Type.Doggo, Dog.Type.Pug,
    Dog.Type.Dobermann, Dog.Type.Poodle, Dog.Type.Chihuahua };

  /// <summary>
  /// Made once by MakeAssets and handed to every scene build, so each load reuses the same atlas,
  /// clip and controller instances.
  /// </summary>
  static SpriteAtlas tiles, active, menu, alphabet;
  static Material fontMaterial;
  static Dictionary<string, AudioClip> clips;
  static Dictionary<string, RuntimeAnimatorController> dogAnims;
  static RuntimeAnimatorController boneAnims;
  /// <summary>
  /// Built once and kept out of every scene; scenes reach them only through the sprite holder's
  /// fields set in Common.
  /// </summary>
  static GameObject cross, tutorialBone, tutorialTileFree, tutorialTileHorz, tutorialPowerline;

  /// <summary>
  /// Assets and prefabs must exist before any builder runs, because the builders read these static
  /// fields; the builders themselves run only when Engine loads their scene.
  /// </summary>
  public static void Register() {
    MakeAssets();
    MakePrefabs();
    Engine.RegisterScene("Loading", () => {
      Common();
      Obj("Loading Screen").AddComponent<LoadingScreen>();
    });
    Engine.RegisterScene("Ralnozo Intro", () => {
      Common();
      var intro = Obj("Ralnozo Intro");
      intro.AddComponent<GAFMovieClip>();
      intro.AddComponent<RalnozoIntro>();
    });
    Engine.RegisterScene("Title Screen", TitleScene);
    Engine.RegisterScene("Level Select", LevelSelectScene);
    Engine.RegisterScene("Game", GameScene);
    Engine.RegisterScene("Credits", CreditsScene);
    Engine.RegisterScene("End", EndScene);
  }

  static void MakeAssets() {
    // With a 2048-pixel texture and 90-pixel cells, 22 tiles fit in each row.
    tiles = Atlas("tiles", 2048, 90, TileNames().Select(n => (n, 90f, 90f)));
    active = Atlas("active", 128, 90, new[] { ("active", 90f, 90f) });
    menu = Atlas("menu", 128, 90, new[] { ("menu", 90f, 90f) });
    var sizes = new[] { ("text_doghouse_", 18f, 25f), ("text_new_", 10f, 13f), ("text_newoutline_", 13f, 16f), ("text_small_", 8f, 10f) };
    // Four font sizes times 43 glyphs give 172 sprites, such as "text_small_a"; at 16 cells per
    // 512-pixel row they take 11 rows.
    alphabet = Atlas("alphabet", 512, 32, sizes.SelectMany(s => glyphs.Select(g => (s.Item1 + g, s.Item2, s.Item3))));
    fontMaterial = new Material("fontMaterial");
    // The keys are the names of DoghouseAudio's AudioClip fields, which is what Fill looks up
    // later, so each field gets a clip named after itself.
    clips = Fields<AudioClip>(typeof(DoghouseAudio)).ToDictionary(n => n, n => new AudioClip(n));
    dogAnims = Fields<RuntimeAnimatorController>(typeof(DoghouseSprites)).ToDictionary(n => n, n => new RuntimeAnimatorController(n));
    boneAnims = new RuntimeAnimatorController("Bone", "Base Layer", "Wiggle");
  }

  static void MakePrefabs() {
    var lift = new GameObject("Lift");
    lift.AddComponent<Lift>();
    lift.AddComponent<SpriteRenderer>();
    Engine.RegisterPrefab("Lift", lift);
    var cat = new GameObject("Cat");
    cat.AddComponent<Cat>();
    cat.AddComponent<SpriteRenderer>();
    cat.AddComponent<Animator>();
    Engine.RegisterPrefab("Cat", cat);
    var gate = new GameObject("Gate");
    gate.AddComponent<Gate>();
    gate.AddComponent<Animator>();
    // Registered under a path with a folder part, "Gate/Gate", unlike Lift and Cat.
    Engine.RegisterPrefab("Gate/Gate", gate);
    var clip = new AnimationClip("Cross", 0.5f);
    // The half-second cross clip fires its "Finished" event at its very end, 0.5 s.
    clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "Finished" });
    var crossAnims = new RuntimeAnimatorController("Cross");
    crossAnims.AddClip(clip);
    cross = Prefab("Cross", crossAnims);
    cross.AddComponent<Cross>();
    tutorialBone = Prefab("tutorialBone", null);
    tutorialTileFree = Prefab("tutorialTileFree", null);
    tutorialTileHorz = Prefab("tutorialTileHorz", null);
    tutorialPowerline = Prefab("tutorialPowerline", null);
  }

  /// <summary>
  /// A null path only marks the object as outside every scene, so it cannot be looked up by path
  /// and is reached only through the fields set in Common; anims may be null.
  /// </summary>
  static GameObject Prefab(string name, RuntimeAnimatorController anims) {
    var go = new GameObject(name);
    go.AddComponent<SpriteRenderer>();
    go.AddComponent<Animator>().runtimeAnimatorController = anims;
    Engine.RegisterPrefab(null, go);
    return go;
  }

  /// <summary>
  /// Tile names come from the level files. Each row's text is split on commas, and each cell is cut
  /// at its first colon, trimmed and stripped of trailing '*', so " grass*:2" gives "grass". Cells
  /// "-" and "anchor" are skipped, and "inset" is always added. With no Levels folder the atlas
  /// holds only "inset".
  /// </summary>
  static IEnumerable<string> TileNames() {
    var dir = Path.Combine(Engine.ResourcesPath, "Levels");
    var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0];
    return files.SelectMany(f => XDocument.Load(f).Descendants("row"))
      .SelectMany(row => row.Value.Split(','))
      .Select(cell => cell.Split(':')[0].Trim().TrimEnd('*'))
      .Where(name => name != "-" && name != "anchor")
      .Append("inset").Distinct();
  }

  /// <summary>
  /// Sprites fill a grid left to right, row after row: with cell 90 and 22 per row, sprite index 23
  /// sits at (90, 90). Each rect takes its width and height from the tuple, which can be smaller
  /// than the cell.
  /// </summary>
  static SpriteAtlas Atlas(string name, int size, int cell, IEnumerable<(string, float, float)> sprites) {
    var texture = new Texture(name, size, size);
    var perRow = size / cell;
    return new SpriteAtlas(name, sprites.Select((s, i) =>
      new Sprite(s.Item1, texture, new Rect(i % perRow * cell, i / perRow * cell, s.Item2, s.Item3))).ToArray());
  }

  static Sprite Blank(string name) {
    // Each blank gets its own 64-pixel texture.
    return new Sprite(name, new Texture(name, 64, 64), new Rect(0, 0, 64, 64));
  }

  static Sprite[] Blanks(string name, int count) {
    // Numbering starts at 1, so Blanks("level", 50) yields "level1" to "level50".
    return Enumerable.Range(1, count).Select(i => Blank(name + i)).ToArray();
  }

  static IEnumerable<string> Fields<T>(Type owner) {
    // Only public fields whose type is exactly T are listed, and GetFields also returns public
    // static fields.
    return owner.GetFields().Where(f => f.FieldType == typeof(T)).Select(f => f.Name);
  }

  /// <summary>
  /// Throws KeyNotFoundException if the target has a field of type T with no asset of that name;
  /// the keys come from Fields on the same type, so they match when the target is exactly that
  /// type.
  /// </summary>
  static void Fill<T>(object target, Dictionary<string, T> assets) {
    foreach (var f in target.GetType().GetFields().Where(f => f.FieldType == typeof(T))) {
      f.SetValue(target, assets[f.Name]);
    }
  }

  static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0) {
    var go = new GameObject(name);
    if (parent != null) {
      // SetParent with false keeps local values, and the position is then set locally, with z
      // always 0.
      go.transform.SetParent(parent, false);
    }
    go.transform.localPosition = new Vector3(x, y, 0);
    return go;
  }

  static Button Btn(string name, Transform parent, UnityAction onClick) {
    var button = Obj(name, parent).AddComponent<Button>();
    button.onClick.AddListener(onClick);
    return button;
  }

  static void Switch(string name, Transform parent, UnityAction onChange) {
    // The listener drops the toggle's new value, so onChange runs on every change, whether on or
    // off.
    Obj(name, parent).AddComponent<Toggle>().onValueChanged.AddListener(on => onChange());
  }

  /// <summary>
  /// A sized label whose DoghouseFont variant is set before it joins the parent, keeping its local
  /// values.
  /// </summary>
  static DoghouseFont Label(string name, Transform parent, float width, float height, DoghouseFont.Variant variant) {
    var go = new GameObject(name);
    go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    go.AddComponent<CanvasRenderer>();
    var font = go.AddComponent<DoghouseFont>();
    font.variant = variant;
    go.transform.SetParent(parent, false);
    return font;
  }

  /// <summary>
  /// Each scene builds its own Global holder, audio sources, camera and event system, since Engine
  /// destroys the previous scene's root objects on load; only the Game scene passes tracking to add
  /// CameraTracking.
  /// </summary>
  static void Common(bool tracking = false) {
    var global = Obj("Global");
    global.AddComponent<Global>();
    var sprites = global.AddComponent<DoghouseSprites>();
    sprites.tiles = tiles;
    sprites.active = active;
    sprites.menu = menu;
    sprites.alphabet = alphabet;
    Fill(sprites, dogAnims);
    sprites.fontMaterial = fontMaterial;
    sprites.clickCrossPrefab = cross;
    sprites.tutorialBone = tutorialBone;
    sprites.tutorialTileFree = tutorialTileFree;
    sprites.tutorialTileHorz = tutorialTileHorz;
    sprites.tutorialPowerline = tutorialPowerline;
    var audio = Obj("Doghouse Audio Source", global.transform);
    audio.AddComponent<AudioSource>();
    Fill(audio.AddComponent<DoghouseAudio>(), clips);
    Obj("Hold Audio Source", audio.transform).AddComponent<AudioSource>();
    Obj("Hold Audio Source 2", audio.transform).AddComponent<AudioSource>();
    var camera = Obj("Main Camera");
    camera.transform.position = new Vector3(0, 0, -10);
    camera.AddComponent<Camera>().orthographicSize = 2;
    if (tracking) {
      camera.AddComponent<CameraTracking>();
    }
    Obj("EventSystem").AddComponent<EventSystem>();
  }

  /// <summary>
  /// Both switches and all buttons are children of the menu and call its handlers; the Credits
  /// child holds two 62-unit-wide labels of different font variants.
  /// </summary>
  static CogMenu MakeCogMenu(Transform parent) {
    var cog = Obj("Cog Menu", parent).AddComponent<CogMenu>();
    var t = cog.transform;
    Switch("Btn Music", t, cog.OnClickMusic);
    Switch("Btn Sound", t, cog.OnClickSound);
    var credits = Obj("Credits", t).transform;
    Label("Small Text", credits, 62, 10, DoghouseFont.Variant.Small);
    Label("Large Text", credits, 62, 16, DoghouseFont.Variant.New);
    Btn("Achievements", t, cog.OnClickAchievements);
    Btn("More Ralnozo", t, cog.OnClickMoreRalnozo);
    Btn("Share", t, cog.OnClickShare);
    Btn("Close", t, cog.OnClickClose);
    Btn("Exit To Menu", t, cog.OnClickExitToMenu);
    return cog;
  }

  static void MakeToy(float x, float y) {
    var toy = Obj("toy", null, x, y);
    toy.AddComponent<TitleToy>();
    toy.AddComponent<SpriteRenderer>();
    toy.AddComponent<Animator>();
    // The 0.6 by 0.6 collider is what Engine's pointer checks test against.
    toy.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
  }

  static void MakeDog(string name, float x, float y, Dog.Type? type) {
    // Original uses "animsOriginalDog", and any other type uses "anims" plus its enum name, so Pug
    // gives "animsPug"; a name with no matching field throws KeyNotFoundException, and null gives
    // no controller. Body and head share the controller, and the body is scaled by 2 in x and y.
    var anims = type == null ? null : dogAnims["anims" + (type == Dog.Type.Original ? "OriginalDog" : type.ToString())];
    var dog = Obj(name, null, x, y);
    dog.transform.localScale = new Vector3(2, 2, 1);
    dog.AddComponent<TitleDog>();
    dog.AddComponent<SpriteRenderer>();
    dog.AddComponent<Animator>().runtimeAnimatorController = anims;
    var head = Obj("head", dog.transform);
    head.AddComponent<SpriteRenderer>();
    head.AddComponent<Animator>().runtimeAnimatorController = anims;
  }

  static void TitleScene() {
    Common();
    var canvas = Obj("Canvas");
    canvas.AddComponent<Animator>();
    var title = canvas.AddComponent<TitleScreen>();
    var cog = MakeCogMenu(canvas.transform);
    var toy = Obj("Toy", canvas.transform, 0, 1.2f);
    toy.AddComponent<NonDrawingGraphic>();
    // The receiver's PointerDownEvent is created here and forwards to title.OnPointerDownToy.
    var receiver = toy.AddComponent<PointerEventReceiver>();
    receiver.PointerDownEvent = new UnityEvent();
    receiver.PointerDownEvent.AddListener(title.OnPointerDownToy);
    Obj("Bone", toy.transform).AddComponent<Animator>().runtimeAnimatorController = boneAnims;
    Btn("Left", canvas.transform, title.OnClickLeft);
    Btn("Right", canvas.transform, title.OnClickRight);
    // The cog button opens the menu built just above.
    Btn("Cog", canvas.transform, cog.Show);
    MakeToy(0, -1.7f);
    for (var i = 0; i < 7; i++) {
      MakeDog("dog" + (i + 1), i - 3, -1.75f, titleDogs[i]);
    }
  }

  static void LevelSelectScene() {
    Common();
    var select = Obj("Level Select").AddComponent<LevelSelect>();
    select.levelSprites = Blanks("level", 50);
    select.pictureFrames = Blanks("pictureFrame", 5);
    select.pictureFrameLocked = Blank("pictureFrameLocked");
    var t = select.transform;
    Btn("Left", t, select.OnClickLeft);
    Btn("Right", t, select.OnClickRight);
    Btn("Back", t, select.OnClickBack);
    Btn("Credits", t, select.OnClickCredits);
    Btn("Cog", t, MakeCogMenu(t).Show);
    // Level gets a RectTransform, is placed under Level Scroller, and holds Frame, Number and Pic
    // children.
    var level = new GameObject("Level");
    level.AddComponent<RectTransform>();
    level.transform.SetParent(Obj("Level Scroller").transform, false);
    Obj("Frame", level.transform).AddComponent<Image>();
    Label("Number", level.transform, 60, 30, DoghouseFont.Variant.Normal);
    Obj("Pic", level.transform).AddComponent<Image>();
    level.AddComponent<LevelSelectButton>();
    MakeToy(0, -1.75f);
    // A null type gives this dog no animator controller.
    MakeDog("dog", 0, -1.75f, null);
  }

  static void GameScene() {
    Common(true);
    Obj("Level").AddComponent<Level>();
    Obj("TileSystem").AddComponent<TileSystem>();
    var dogs = Obj("Dog").transform;
    var dog = Obj("dog", dogs);
    dog.AddComponent<Dog>();
    dog.AddComponent<SpriteRenderer>();
    dog.AddComponent<Animator>();
    // Body and head are siblings under "Dog", whereas the title dogs nest the head inside the
    // body.
    var head = Obj("head", dogs);
    head.AddComponent<SpriteRenderer>();
    head.AddComponent<Animator>();
    Obj("DogMask", dogs);
    var toy = Obj("Toy");
    toy.AddComponent<Toy>();
    toy.AddComponent<SpriteRenderer>();
    toy.AddComponent<Animator>();
    toy.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
    var sky = Obj("Sky").AddComponent<Sky>();
    sky.backgroundSprites = new[] { Blank("night"), Blank("rain"), Blank("sunset") };
    sky.rainParticleSprites = Blanks("rainParticle", 4);
    Obj("graphic", sky.transform).AddComponent<SpriteRenderer>();
    var box = Obj("TargetBox").AddComponent<TargetBox>().transform;
    Obj("Box", box).AddComponent<SpriteRenderer>();
    foreach (var arrow in new[] { "Horz", "Vert", "Free", "Turn" }) {
      Obj(arrow, box);
    }
    var guide = Obj("DarkenGuide").AddComponent<DarkenGuide>();
    Obj("one", guide.transform).AddComponent<SpriteRenderer>();
    var ui = Obj("Ingame UI").AddComponent<IngameUI>();
    var t = ui.transform;
    Label("Level Number", t, 200, 40, DoghouseFont.Variant.Normal);
    MakeCogMenu(t);
    var complete = Obj("Level Complete Menu", t).AddComponent<LevelCompleteMenu>();
    Btn("Continue", complete.transform, complete.OnClickContinue);
    Btn("Back To Menu", complete.transform, complete.OnClickBackToMenu);
    Btn("Zoom In", t, ui.OnClickZoomToggle);
    // Zoom In and Zoom Out both call the same toggle handler.
    Btn("Zoom Out", t, ui.OnClickZoomToggle);
    Btn("Pause", t, ui.OnClickPauseGame);
    Btn("Restart", t, ui.OnClickRestartLevel);
    var unlock = Obj("Unlock Effect", t).AddComponent<UnlockAnimation>().transform;
    Obj("Dog", unlock).AddComponent<Animator>();
    Obj("Toy", unlock).AddComponent<Animator>();
    var pause = Obj("Pause Menu", t).AddComponent<PauseMenu>();
    Btn("Continue", pause.transform, pause.OnClickContinue);
    Btn("Restart", pause.transform, pause.OnClickRestart);
    Btn("Back To Menu", pause.transform, pause.OnClickBackToMenu);
    // Engine ignores activation changes while building, and on load it awakens only active roots
    // and their active children, so the pause menu's scripts get Awake and OnEnable only when it
    // is shown.
    pause.gameObject.SetActive(false);
  }

  static void CreditsScene() {
    Common();
    var credits = Obj("Credits").AddComponent<Credits>();
    var t = credits.transform;
    // Each toggle button gets a Text child.
    Obj("Text", Btn("Sfx Toggle", t, credits.OnClickSfxToggle).transform).AddComponent<Text>();
    Obj("Text", Btn("Music Toggle", t, credits.OnClickMusicToggle).transform).AddComponent<Text>();
    Btn("Back", t, credits.OnClickBack);
  }

  static void EndScene() {
    Common();
    var end = Obj("End").AddComponent<EndScreen>();
    Btn("Back", end.transform, end.OnClickBack);
    // These backgrounds carry the same names as the Sky blanks of the Game scene.
    foreach (var background in new[] { "night", "rain", "sunset" }) {
      Obj(background).AddComponent<SpriteRenderer>();
    }
    for (var i = 0; i < 7; i++) {
      // Placed the same way as the title dogs, from x = -3 to 3, but in endDogs order.
      MakeDog("dog" + (i + 1), i - 3, -1.75f, endDogs[i]);
    }
  }

}
