/*
 * Shows a diagram sprite for the current event on this object's Image, loaded from Resources under
 * Sprites/Event_Feynmans. SetImage loads a single texture through SetTexture for most names. Names
 * containing "Events-4" instead start LoopTexture, repeating every CycleTime seconds, which cycles
 * four textures suffixed _I to _IV. Start must run first, since it fetches the Image and allocates
 * the four-slot sprite cache.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

#pragma warning disable 0168

public class CurrentEventFeynmanController : MonoBehaviour {
	private Image _image; 
	private string _textureName;
	private int _textureIndex;
	private Sprite[] _sprites;
	
	public float CycleTime = 2.5f;
	public string Replace = "Dummy-Events";
	public string ReplaceWith = "BelleII-image";

	
	void Start() {
		_image = GetComponent<Image>();
		_sprites = new Sprite[4];
	}
	
	
	public void SetImage(string imageName){
		_textureIndex = 0;
		// CancelInvoke stops every pending invoke on this behaviour, so a single-texture request
		// also ends a running cycle.
		if (IsInvoking("LoopTexture")) {	// might be called again before image has been set
			CancelInvoke();
		}
		if (!imageName.Contains ("Events-4")) {
			SetTexture(imageName);
		} else {
			_textureName = imageName;
			InvokeRepeating("LoopTexture", 0f, CycleTime);
		}
	}
	
	
	public void SetTexture(string imageName){
		// Only an exact match of Replace is swapped for ReplaceWith before loading.
		if(imageName == Replace){
			imageName = ReplaceWith;
		}
		Texture texture = Resources.Load ("Sprites/Event_Feynmans/" + imageName) as Texture;
		if (!texture){
			Debug.Log("Feynman graph Sprites/Event_Feynmans/"+imageName+" could not be found");
			return;
		}
		_image.sprite = Sprite.Create ((Texture2D) texture, new Rect(0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
	}
	
	
	public void LoopTexture(){
		// The first four calls load and cache one texture each. Later calls skip loading and reuse
		// the cache through the modulo, e.g. index 5 shows slot 1. A failed load leaves its slot
		// as it was, which may be null or a sprite from an earlier cycle.
		if (_textureIndex < 4) {
			string newTextureName = "Sprites/Event_Feynmans/" + _textureName;
			if (_textureIndex == 0){
				newTextureName += "_I";
			} 
			if (_textureIndex == 1){
				newTextureName += "_II";
			} 
			if (_textureIndex == 2){
				newTextureName += "_III";
			} 
			if (_textureIndex == 3){
				newTextureName += "_IV";
			} 	
			Texture texture = Resources.Load (newTextureName) as Texture;
			if (!texture){
				Debug.Log("Feynman graph Sprites/Event_Feynmans/"+newTextureName+" could not be found in ");
			} else {
				_sprites[_textureIndex] = Sprite.Create((Texture2D)texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
       }
		_image.sprite = _sprites[_textureIndex % 4];
		_textureIndex ++;
	}
}
