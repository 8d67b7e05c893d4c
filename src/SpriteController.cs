/*
 * Swaps the sprite on this object's UI Image, keeping the chosen index as a SpriteName.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteController : MonoBehaviour
{
  public enum SpriteName {SpriteA, SpriteB, SpriteC}
  public Sprite[] Sprites;

  private SpriteName _currentSpriteName;
  private Image _image;

  public SpriteName CurrentSprite() {
    return _currentSpriteName;
  }

  private void Start() {
    // SetSprite and ToggleSprites rely on this cached Image.
    _image = GetComponent<Image>();
  }

  public void SetSprite(SpriteName mode) {
    _currentSpriteName = mode;
    _image.sprite = Sprites[(int) _currentSpriteName];
  }

  public void SetOriginalSprite() {
    // _currentSpriteName keeps its old value, so the next toggle continues from it.
    _image.sprite = Sprites[0];
  }


  public void ToggleSprites() {
    // Wraps by array length: with three sprites, SpriteC (2) + 1 gives 0, back to SpriteA.
    _currentSpriteName = (SpriteName) (((int) _currentSpriteName + 1) % Sprites.Length);
    _image.sprite = Sprites[((int) _currentSpriteName) % Sprites.Length];
  }
}
