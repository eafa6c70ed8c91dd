/*
 * Switches the sampling filter of the sprite atlas textures between point and bilinear, depending
 * on how large one world cell is drawn on screen, and maps each dog type to its animator
 * controller. Start caches the textures once. LateUpdate re-evaluates the filter every frame but
 * only writes the textures when the choice changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;

using Object = UnityEngine.Object;

public class DoghouseSprites : MonoBehaviour {

  public SpriteAtlas tiles;
  public SpriteAtlas alphabet;
  public SpriteAtlas active;
  public SpriteAtlas menu;

  public RuntimeAnimatorController animsOriginalDog;
  public RuntimeAnimatorController animsDobermann;
  public RuntimeAnimatorController animsChihuahua;
  public RuntimeAnimatorController animsPoodle;
  public RuntimeAnimatorController animsPug;
  public RuntimeAnimatorController animsSaintBernard;
  public RuntimeAnimatorController animsDoggo;

  public Material fontMaterial;
  public GameObject clickCrossPrefab;

  public GameObject tutorialBone;
  public GameObject tutorialTileFree;
  public GameObject tutorialTileHorz;
  public GameObject tutorialPowerline;

  Texture[] textures;
  Texture menuTexture;

  FilterMode? lastFilterMode;
  FilterMode? lastMenuFilterMode;

  void Start() {
    var tex = new List<Texture>();

    var atlases = new SpriteAtlas[] {
      tiles,
      active,
      alphabet,
    };

    foreach (var atlas in atlases) {
      // A one-element array makes GetSprites fill in a single sprite, and that sprite's texture is
      // the one whose filter is switched.
      Sprite[] sprites = new Sprite[1];
      atlas.GetSprites(sprites);

      tex.Add(sprites[0].texture);
    }

    textures = tex.ToArray();

    var menuSprites = new Sprite[1];
    menu.GetSprites(menuSprites);

    menuTexture = menuSprites[0].texture;
  }

  public RuntimeAnimatorController AnimatorControllerForDogType(Dog.Type dogType) {
    switch (dogType) {
      case Dog.Type.Dobermann:
        return animsDobermann;
      case Dog.Type.Chihuahua:
        return animsChihuahua;
      case Dog.Type.Poodle:
        return animsPoodle;
      case Dog.Type.Pug:
        return animsPug;
      case Dog.Type.SaintBernard:
        return animsSaintBernard;
      case Dog.Type.Doggo: 
        return animsDoggo;
      default:
        return animsOriginalDog;
    }
  }
  
  void LateUpdate() {
    // Cell size in texture pixels; the three menu scenes halve it to 180.
    var pixelsPerCell = 360;
    
    if (SceneManager.GetActiveScene().name == "Title Screen") {
      pixelsPerCell /= 2;
    }
    if (SceneManager.GetActiveScene().name == "Level Select") {
      pixelsPerCell /= 2;
    }
    if (SceneManager.GetActiveScene().name == "End") {
      pixelsPerCell /= 2;
    }

    var cam = Camera.main;
    
    // Bilinear when a cell covers fewer screen pixels than its texels, point otherwise. For
    // example, orthographicSize 3 gives 1080, so a 720-pixel-tall view filters bilinearly and a
    // 1440-pixel view uses point.
    var filterMode = (cam.pixelHeight < (cam.orthographicSize * pixelsPerCell)) ? FilterMode.Bilinear : FilterMode.Point;
    var menuFilterMode = (cam.pixelHeight < 360) ? FilterMode.Bilinear : FilterMode.Point;
        
    // Both fields start null, so the first frame always applies the modes.
    if (filterMode == lastFilterMode && menuFilterMode == lastMenuFilterMode) {
      return; // already done
    }

    lastFilterMode = filterMode;
    lastMenuFilterMode = menuFilterMode;
    
    foreach (var texture in textures) {
      texture.filterMode = filterMode;
    }
    
    menuTexture.filterMode = menuFilterMode;
  }

}
